/*
 * Wraps a single SQLite connection, opened lazily and shared by every instance, at the path given
 * by ConstantsSqlite, and offers insert and query methods for the app's local tables. Each table
 * is named after its mapped class. Queries come in three forms: a fixed statement, a caller
 * fragment appended after "WHERE 1=1", or a complete SQL text from the caller. Insert methods
 * return true when sqlite-net reports more than zero rows added, so an empty input list yields
 * false. DropALLTables reads sqlite_master and removes each table it lists.
 */
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using SQLite;
using APP_MivaRia.Clases.ConexionSqlite;
using static APP_MivaRia.Clases.ConexionSqlite.ElementosSQLite;

namespace APP_MivaRia.Clases
{

    public class ConexionSQLite
    {
        /// <summary>
        /// Static, so every ConexionSQLite instance uses the same connection. The default Lazy mode
        /// runs the factory once even if the first accesses race, and the file is opened on the
        /// first use of Database, not when the class loads.
        /// </summary>
        private static readonly Lazy<SQLiteAsyncConnection> lazyInitializer = new Lazy<SQLiteAsyncConnection>(() =>
        {
            // The third argument is sqlite-net's storeDateTimeAsTicks. The Create flag makes the
            // database file if it does not exist.
            SQLiteAsyncConnection con = new SQLiteAsyncConnection(ConstantsSqlite.DatabasePath, ConstantsSqlite.Flags, true);
            // The bundled SQLite is built with SQLITE_DQS=0, and the queries here write their
            // string literals in double quotes: turn that legacy form back on.
            SQLitePCL.raw.sqlite3_db_config(con.GetConnection().Handle, SQLitePCL.raw.SQLITE_DBCONFIG_DQS_DML, 1, out int _);
            return con;
        });

        public int iError = 0;
        /// <summary>
        /// Every access goes through the Lazy, so the first method call on any instance pays the
        /// cost of opening the file.
        /// </summary>
        private static SQLiteAsyncConnection Database => lazyInitializer.Value;
         /// <summary>
         /// Static, so it is set once for the whole process by the first construction.
         /// </summary>
         static bool initialized = false;
        public string sError = "";

        /// <summary>
        /// InitializeAsync contains no await, so it runs to completion synchronously here, and the
        /// flag is already set when the constructor returns.
        /// </summary>
        public ConexionSQLite()
        {
            InitializeAsync().SafeFireAndForget(false);
        }
        /// <summary>
        /// Only flips the static flag; it does not touch the connection.
        /// </summary>
        async Task InitializeAsync()
        {
            if (!initialized)
            {
                initialized = true;
            }
        }
        /// <summary>
        /// Returns the number of rows changed by the statement.
        /// </summary>
        public Task<int> ExecutaQuerrySinRetorno(string querry)
        {
            return Database.ExecuteAsync(querry);
        }
        /// <summary>
        /// Values in parametres fill the ? placeholders in order.
        /// </summary>
        public Task<int> ExecutaQuerrySinRetorno(string querry, params object[] parametres)
        {
            return Database.ExecuteAsync(querry, parametres);
        }

        /// <summary>
        /// Returns false when the table list is null, and true for an empty list. The first
        /// negative count or exception stops the loop and returns false; tables dropped before that
        /// stay dropped.
        /// </summary>
        public async Task<Boolean> DropALLTables()
        {
            Boolean bRet = true;
            List<MasterSQLite> llistaNomTaules = await GetTableInfo();
            if (llistaNomTaules is
                null)
            {
                bRet = false;
            }
            else
            {
                foreach (var taula in llistaNomTaules)
                {
                    try
                    {
                        int iRetorno = -2;
                        // SQLite forbids dropping its internal sqlite_sequence table, so its
                        // AUTOINCREMENT counters are reset to 1 instead.
                        if (taula.name.Equals("sqlite_sequence"))
                        {
                            iRetorno = await ExecutaQuerrySinRetorno("UPDATE sqlite_sequence SET seq = 1");
                        }
                        else
                        {
                            iRetorno = await ExecutaQuerrySinRetorno("DROP TABLE " + taula.name);
                        }
                        if (iRetorno < 0)
                        {
                            bRet = false;
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        bRet = false;
                        break;
                    }
                }
            }
            return bRet;
        }
        /// <summary>
        /// Each returned MasterSQLite row describes one table. ConfigureAwait(true) resumes on the
        /// caller's captured context.
        /// </summary>
        public async Task<List<MasterSQLite>> GetTableInfo()
        {
            string Querry = "SELECT * FROM sqlite_master WHERE type = 'table'";
            return await Database.QueryAsync<MasterSQLite>(Querry).ConfigureAwait(true);

        }
        /// <summary>
        /// sqlite-net creates the table for the mapped type if it is absent and adds any missing
        /// columns if it exists. Any exception is reported only as false, and its message is
        /// discarded.
        /// </summary>
        public async Task<Boolean> CreaTablaTipo(Type tipo)
        {
            Boolean bRet = true;
            try
            {
                await Database.CreateTablesAsync(CreateFlags.None, tipo).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                bRet = false;
            }
            return bRet;
        }


        /// <summary>
        /// Table&lt;T&gt;() reads the table named after the class, so these names must match those
        /// used in the raw SQL below.
        /// </summary>
        public async Task<List<Cls_TareasPlanes>> DevuelveTodosPlanes()
        {
            return await Database.Table<Cls_TareasPlanes>().ToListAsync();
        }
        /// <summary>
        /// Filtro must begin with a connective. For example, " AND Pla_Cod = 'P1'" yields "SELECT *
        /// FROM Cls_TareasPlanes WHERE 1=1  AND Pla_Cod = 'P1'", and an empty Filtro returns every
        /// row.
        /// </summary>
        public async Task<List<Cls_TareasPlanes>> DevuelvePlanesFiltro(string Filtro)
        {
            return await Database.QueryAsync<Cls_TareasPlanes>("SELECT * FROM Cls_TareasPlanes WHERE 1=1 " + Filtro);
        }
        /// <summary>
        /// Result columns map to properties by name; columns with no matching property are ignored.
        /// </summary>
        public async Task<List<Cls_TareasPlanes>> DevuelvePlanesConsulta(string sSql)
        {
            return await Database.QueryAsync<Cls_TareasPlanes>(sSql);
        }
        /// <summary>
        /// InsertAsync returns rows added, so one inserted plan gives 1 and true.
        /// </summary>
        public async Task<Boolean> InsertaPlan(Cls_TareasPlanes plan)
        {
            int iRetorno = await Database.InsertAsync(plan);
            return (0 < iRetorno);
        }

        /// <summary>
        /// Inserts one row at a time outside a transaction. The first insert returning zero stops
        /// the loop with false, leaving earlier rows in place. An empty list returns true, unlike
        /// the InsertAll-based methods.
        /// </summary>
        public async Task<Boolean> InsertaTodosPlanes(IList<Cls_TareasPlanes> listaPlanes)
        {
            int iRetorno = 0;
            foreach (Cls_TareasPlanes plan in listaPlanes)
            {
                iRetorno = await Database.InsertAsync(plan);
                if (!(0 < iRetorno))
                {
                    return false;
                }
            }
            return true;
        }
        public async Task<Boolean> InsertaTodosStandBy(IList<Cls_ItemStandBy> listaStandBy)
        {
            // InsertAllAsync wraps the batch in a transaction by default and returns the total row
            // count.
            int iRetorno = await Database.InsertAllAsync(listaStandBy);
            return (0 < iRetorno);
        }
        public async Task<List<Cls_TareasCapitulos>> DevuelveTodosCapitulos()
        {
            return await Database.Table<Cls_TareasCapitulos>().ToListAsync();
        }
        public async Task<List<Cls_TareasCapitulos>> DevuelveCapitulosFiltro(string Filtro)
        {
            return await Database.QueryAsync<Cls_TareasCapitulos>("SELECT * FROM Cls_TareasCapitulos WHERE 1=1 " + Filtro);
        }
        /// <summary>
        /// Overload of InsertaPlan; the argument type decides whether a plan, chapter or item row
        /// is written.
        /// </summary>
        public async Task<Boolean> InsertaPlan(Cls_TareasCapitulos capitulo)
        {
            int iRetorno = await Database.InsertAsync(capitulo);
            return (0 < iRetorno);
        }

        public async Task<Boolean> InsertaTodosCapitulos(IList<Cls_TareasCapitulos> listaCapitulos)
        {
            int iRetorno = await Database.InsertAllAsync(listaCapitulos);
            return (0 < iRetorno);
        }
        public async Task<List<Cls_TareasCapitulos>> DevuelveCapitulosConsulta(string sSql)
        {
            return await Database.QueryAsync<Cls_TareasCapitulos>(sSql);
        }
        public async Task<List<Cls_Item>> DevuelveTodosItem()
        {
            return await Database.Table<Cls_Item>().ToListAsync();
        }

        public async Task<List<Cls_Item>> DevuelveItemSQL(string SQL)
        {

            // Caller supplies the full SELECT; columns map onto Cls_Item properties by name.
            return await Database.QueryAsync<Cls_Item>(SQL);
        }
        public async Task<List<Cls_ItemStandBy>> DevuelveItemStandBySQL(string SQL)
        {

            return await Database.QueryAsync<Cls_ItemStandBy>(SQL);
        }

        public async Task<List<Cls_StandByUltimasFases>> DevuelveUltimaFaseStandBySQL(string SQL)
        {

            return await Database.QueryAsync<Cls_StandByUltimasFases>(SQL);
        }

        public async Task<List<Cls_ItemStandBy>> DevuelveNumeroSQL(string SQL)
        {

            return await Database.QueryAsync<Cls_ItemStandBy>(SQL);
        }

        public async Task<List<Cls_Item>> DevuelveNumeroSQLItem(string SQL)
        {

            return await Database.QueryAsync<Cls_Item>(SQL);
        }
        public async Task<List<Cls_Ayuda>> DevuelveAyudaItem(string SQL)
        {
            return await Database.QueryAsync<Cls_Ayuda>(SQL);
        }

        /// <summary>
        /// Same overload family as the other InsertaPlan methods, here for items.
        /// </summary>
        public async Task<Boolean> InsertaPlan(Cls_Item item)
        {
            int iRetorno = await Database.InsertAsync(item);
            return (0 < iRetorno);
        }

        public async Task<bool> InsertaTodosItem(IList<Cls_Item> listaItem)
        {
            int iRetorno = await Database.InsertAllAsync(listaItem);
            return (0 < iRetorno);
        }
        public async Task<bool> InsertaTodosAyudaItem(IList<Cls_Ayuda> listaAyuda)
        {
            int iRetorno = await Database.InsertAllAsync(listaAyuda);
            return (0 < iRetorno);
        }
        /// <summary>
        /// Runs two queries in sequence: incidence types unfiltered, and corrective actions
        /// narrowed by Filtro, which is appended after "WHERE 1=1" as in DevuelvePlanesFiltro.
        /// </summary>
        public async Task<Cls_Datos_Incidencia> DevuelveParamIncidenciaFiltro(string Filtro)
        {
            Cls_Datos_Incidencia cRetorno = new Cls_Datos_Incidencia();
            cRetorno.TipoIncidencia = await Database.QueryAsync<Cls_TipoIncidencia>("SELECT * FROM Cls_TipoIncidencia");
            cRetorno.AccionCorrectora = await Database.QueryAsync<Cls_AccionCorrectora>("SELECT * FROM Cls_AccionCorrectora WHERE 1=1 " + Filtro);
            return cRetorno;
        }

        public async Task<IList<Cls_TipoIncidencia>> DevuelveTipoIncidencia(string sSql)
        {
            return await Database.QueryAsync<Cls_TipoIncidencia>(sSql);
        }

        public async Task<IList<Cls_AccionCorrectora>> DevuelveTipoAccionCorrectora(string sSql)
        {
            return await Database.QueryAsync<Cls_AccionCorrectora>(sSql);
        }

        /// <summary>
        /// Null lists are skipped. Actions are inserted only if the type step added rows or was
        /// skipped. An exception is reported as RESP_Status -702 with its message; otherwise the
        /// returned object keeps the defaults of Cls_RetornoString_SQLite.
        /// </summary>
        public async Task<Cls_RetornoString_SQLite> InsertaParametrosIncidencia(Cls_Datos_Incidencia Parametros)
        {
            Boolean bRet = true;
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                int iRetorno;
                if(Parametros.TipoIncidencia != null)
                {
                    iRetorno = await Database.InsertAllAsync(Parametros.TipoIncidencia);
                    bRet = (0 < iRetorno);
                }

                if (bRet && Parametros.AccionCorrectora!= null)
                {
                    iRetorno = await Database.InsertAllAsync(Parametros.AccionCorrectora);
                    bRet = (0 < iRetorno);
                }
            }
            catch (Exception e)
            {
                bRet = false;
                cRet.RESP_Desc = e.Message;
                cRet.RESP_Status = -702;
            }
            return cRet;
        }

        /// <summary>
        /// Any exception is swallowed, and an empty list is returned instead.
        /// </summary>
        public async Task<IList<Cls_MensajesIdioma>> DevuelveMensajesIdioma()
        {
            IList<Cls_MensajesIdioma> lRetorno = new List<Cls_MensajesIdioma>();
            try
            {
                lRetorno = await Database.QueryAsync<Cls_MensajesIdioma>("SELECT * FROM Cls_MensajesIdioma");
            }
            catch (Exception ex) { }
            return lRetorno;
        }
        public async Task<Boolean> InsertaMensajesIdioma(IList<Cls_MensajesIdioma> lMensajes)
        {
            int iRetorno = await Database.InsertAllAsync(lMensajes);
            return (0 < iRetorno);
        }

        /// <summary>
        /// Any exception is swallowed, and an empty list is returned instead.
        /// </summary>
        public async Task<IList<Cls_Usuario>> DevuelveUsuario()
        {
            IList<Cls_Usuario> lRetorno = new List<Cls_Usuario>();
            try
            {
                lRetorno = await Database.QueryAsync<Cls_Usuario>("SELECT * FROM Cls_Usuario");
            }
            catch (Exception ex) { }
            return lRetorno;
        }

        /// <summary>
        /// Clears every stored user before inserting, so after a successful login the table holds
        /// only this user. The delete and the insert are not in one transaction, so a failed insert
        /// leaves the table empty and returns false.
        /// </summary>
        public async Task<Boolean> InsertaUsuarioLogin(Cls_Usuario usu)
        {
            Boolean bRet = true;
            try
            {
                await Database.DeleteAllAsync<Cls_Usuario>();
                bRet = await InsertaUsuario(usu);
            }
            catch (Exception ex)
            {
                bRet = false;
            }
            return bRet;
        }
        private async Task<Boolean> InsertaUsuario(Cls_Usuario usuario)
        {
            int iRetorno = await Database.InsertAsync(usuario);
            return (0 < iRetorno);
        }


        public async Task<List<Cls_Tabla_Infogen>> DevuelveValorInfogen(string sCodigo)
        {
            // Uses a ? parameter, so sCodigo is passed as a value rather than spliced into the SQL
            // text.
            return await Database.QueryAsync<Cls_Tabla_Infogen>("SELECT * FROM Cls_Tabla_Infogen WHERE Codigo = ?", sCodigo);
        }
        public async Task<bool> InsertaTablaInfogen(IList<Cls_Tabla_Infogen> listaTablaInfogen)
        {
            int iRetorno = await Database.InsertAllAsync(listaTablaInfogen);
            return (0 < iRetorno);
        }
        public async Task<IList<Cls_Listas_SQLite>> DevuelveLista(string sSql)
        {
            return await Database.QueryAsync<Cls_Listas_SQLite>(sSql);
        }
        public async Task<bool> InsertaListas(IList<Cls_Listas_SQLite> listaListas)
        {
            // The false argument turns off sqlite-net's wrapping transaction, so rows inserted
            // before a failure remain.
            int iRetorno = await Database.InsertAllAsync(listaListas, false);
            return (0 < iRetorno);
        }

        public async Task<bool> InsertaStandByUltimasFases(IList<Cls_StandByUltimasFases> listaStandByUltimasFases)
        {
            int iRetorno = await Database.InsertAllAsync(listaStandByUltimasFases);
            return (0 < iRetorno);
        }

        /// <summary>
        /// Returns true only when the statement changes at least one row; a delete that matches
        /// nothing gives false.
        /// </summary>
        public async Task<bool> BorraItemStandBy(string SQL)
        {
            int iRetorno = await Database.ExecuteAsync(SQL);
            return (0 < iRetorno);
        }

        /// <summary>
        /// Runs the caller's full SELECT and maps the columns onto Cls_ConsultaIncidencia by name.
        /// </summary>
        public async Task<IList<Cls_ConsultaIncidencia>> DevuelveIncidencias(string sSql)
        {

                return await Database.QueryAsync<Cls_ConsultaIncidencia>(sSql);
        }

        public async Task<IList<Cls_ConsultaIncidencias>> DevuelveIncidenciasPlaCap(string sSql)
        {

            return await Database.QueryAsync<Cls_ConsultaIncidencias>(sSql);
        }
        public async Task<IList<Cls_Cabeceras_Documentacion>> DevuelveCabecerasDocumentacion(string sSql)
        {
            return await Database.QueryAsync<Cls_Cabeceras_Documentacion>(sSql);
        }
        public async Task<IList<Cls_Valores_Documentacion>> DevuelveValoresDocumentacion(string sSql)
        {
            return await Database.QueryAsync<Cls_Valores_Documentacion>(sSql);
        }
        public async Task<bool> InsertaCabecerasDocumentacin(IList<Cls_Cabeceras_Documentacion> listaCabeceras)
        {
            int iRetorno = await Database.InsertAllAsync(listaCabeceras);
            return (0 < iRetorno);
        }
        public async Task<bool> InsertaValoresDocumentacin(IList<Cls_Valores_Documentacion> listaValores)
        {
            int iRetorno = await Database.InsertAllAsync(listaValores);
            return (0 < iRetorno);
        }

        public async Task<bool> InsertaPlanesDoc(IList<Cls_Planes_Doc> listaPlanes)
        {
            int iRetorno = await Database.InsertAllAsync(listaPlanes);
            return (0 < iRetorno);
        }
        public async Task<bool> InsertaCapitulosDoc(IList<Cls_Capitulo_Documentacion> listaCapitulos)
        {
            int iRetorno = await Database.InsertAllAsync(listaCapitulos);
            return (0 < iRetorno);
        }

        public async Task<IList<Cls_Planes_Doc>> DevuelvePlanesDoc(string sSql)
        {
            return await Database.QueryAsync<Cls_Planes_Doc>(sSql);
        }

        public async Task<IList<Cls_Capitulo_Documentacion>> DevuelveCapitulosDoc(string sSql)
        {
            return await Database.QueryAsync<Cls_Capitulo_Documentacion>(sSql);
        }

        public async Task<List<Cls_StrCodigo_Descripcion>> DevuelveAyudaGeneral()
        {
            // Reads every row, with no filter.
            return await Database.QueryAsync<Cls_StrCodigo_Descripcion>("SELECT * FROM Cls_StrCodigo_Descripcion ");
        }

        public async Task<bool> InsertaAyudaGeneral(IList<Cls_StrCodigo_Descripcion> listaAyudaGen)
        {
            int iRetorno = await Database.InsertAllAsync(listaAyudaGen);
            return (0 < iRetorno);
        }
        public async Task<List<Cls_Parametro_Capitulo_TCS>> DevuelveValorCapituloParametroTCS(string sSql)
        {
            return await Database.QueryAsync<Cls_Parametro_Capitulo_TCS>(sSql);
        }
        public async Task<bool> InsertaValorCapituloParametroTCS(IList<Cls_Parametro_Capitulo_TCS> listaParametros)
        {
            int iRetorno = await Database.InsertAllAsync(listaParametros);
            return (0 < iRetorno);
        }

        
    }
}
