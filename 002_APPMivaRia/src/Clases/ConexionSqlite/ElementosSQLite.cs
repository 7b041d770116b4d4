/*
 * Builds the SQLite schema for the app's local store as CREATE TABLE strings, and adds two
 * row-mapping classes and a fire-and-forget helper for tasks. Each Crea* method only returns SQL
 * text, and running it is left to the caller. No statement uses IF NOT EXISTS, so running one
 * where that table already exists makes SQLite raise an error. Tables with a primary key reject a
 * second row with the same key values, while tables declared without one accept duplicates.
 */
namespace APP_MivaRia.Clases.ConexionSqlite
{
    using System;
    using System.Threading.Tasks;

    public static class ElementosSQLite
    {
        /// <summary>
        /// The key is Pla_Cod, Cap_Cod, Apartat_Cod, Linea, Item_Cod and Multi_Id, so one item can
        /// hold several rows that differ only by Multi_Id. Date-like columns are varchar, so they
        /// are stored and compared as text.
        /// </summary>
        public static string CreaTablaItems()
        {
                        return @"CREATE TABLE Cls_Item (""Pla_Cod"" varchar , ""Cap_Cod"" varchar , ""FechaAlta"" varchar , ""Apartat_Cod"" integer , ""Linea"" integer , ""Item_Cod"" integer , ""Valor"" varchar , ""Ordre"" integer , ""ValorContingut"" varchar , ""ProximaFecha"" varchar , ""IO"" varchar , ""Tipo"" varchar , ""MinValue"" float , ""MaxValue"" float , ""UserValue"" varchar , ""Key"" integer , ""Sgc_Cod"" integer , ""AcCorrectoras"" varchar , ""Cap_Consulta"" integer , ""Lin_Consulta"" integer , ""Multi_Id"" integer , ""sImagen"" varchar , ""sOperacion"" varchar , ""iNumPaso"" integer , ""TituloItem"" varchar , ""Colaborador"" varchar , ""Incidencia_Tipo"" integer , ""Incidencia_Accion"" integer , ""Incidencia_Comentario"" varchar , ""Incidencia_ObsFinales"" varchar , ""Incidencia_FechaCierre"" varchar , ""Incidencia_Estado"" varchar ,  PRIMARY KEY (Pla_Cod,Cap_Cod,Apartat_Cod,Linea,Item_Cod,Multi_Id) );";
        }
        /// <summary>
        /// The key is the Cls_Item key with iMultiId in place of Multi_Id, plus iNumPaso, so one
        /// row per step is possible. A second insert with the same seven values fails.
        /// </summary>
        public static string CreaTablaStandBy()
        {
            return @"CREATE TABLE Cls_ItemStandBy (""Pla_Cod"" varchar , ""Cap_Cod"" varchar , ""FechaAlta"" varchar , ""Apartat_Cod"" integer , ""Linea"" integer , ""Item_Cod"" integer , ""iMultiId"" integer , ""iNumPaso"" integer , ""Data"" varchar , ""Valor"" varchar , ""UserValue"" varchar , ""OK"" varchar , ""Key"" integer , ""ValorContingut"" varchar , ""Tipo"" varchar , ""Incidencia_Tipo"" integer , ""Incidencia_Accion"" integer , ""Incidencia_Comentario"" varchar , ""sImagen"" varchar , ""TituloItem"" varchar , ""DataReal"" varchar , ""Colaborador"" varchar , ""TipoModificacion"" varchar ,  PRIMARY KEY (Pla_Cod,Cap_Cod,Apartat_Cod,Linea,Item_Cod,iMultiId,iNumPaso) );";
        }
        /// <summary>
        /// TipoTarea is in the key, so the same Pla_Cod can appear once per TipoTarea. NumItems and
        /// NumIncidencias are varchar, so counts are kept as text.
        /// </summary>
        public static string CreaTablaPlanes()
        {
            return @"CREATE TABLE Cls_TareasPlanes ( ""Pla_Cod"" varchar  , ""Pla_Desc"" varchar , ""Pla_Ordre"" int , ""NumItems"" varchar , ""NumIncidencias"" varchar , ""TipoTarea"" varchar,  PRIMARY KEY (Pla_Cod, TipoTarea) );";
        }
        public static string CreaTablaCapitulos()
        {
            return @"CREATE TABLE Cls_TareasCapitulos ( ""Pla_Cod"" varchar , ""Cap_Cod"" varchar , ""Cap_Desc"" varchar , ""Cap_Ordre"" int , ""Stc_Cod"" int , ""NumItems"" varchar , ""NumIncidencias"" varchar ,  PRIMARY KEY(Pla_Cod, Cap_Cod) );";
        }
        public static string CreaTablaStandByUltimasFases()
        {
            return @"CREATE TABLE Cls_StandByUltimasFases ( ""Pla_Cod"" varchar , ""Cap_Cod"" varchar , ""Ult_Fase"" int ,  PRIMARY KEY(Pla_Cod, Cap_Cod) );";
        }
        public static string CreaTablaTipoIncidencia()
        {
            // This table declares no key, and neither do Cls_AccionCorrectora and
            // Cls_MensajesIdioma, so inserting the same Codigo twice keeps both rows.
            return @"CREATE TABLE Cls_TipoIncidencia ( ""Codigo"" int , ""Descripcion"" varchar  );";
        }
        public static string CreaTablaAccionesCorrectoras()
        {
            return @"CREATE TABLE Cls_AccionCorrectora ( ""Codigo"" int , ""Descripcion"" varchar  );";
        }
        public static string CreaTablaAyudaItems()
        {
            return @"CREATE TABLE Cls_Ayuda ( ""Pla_Cod"" varchar , ""Cap_Cod"" varchar , ""Apartat_Cod"" int , ""Linea"" int , ""Item_Cod"" int , ""Titulo"" varchar , ""Valor"" varchar ,  PRIMARY KEY (Pla_Cod,Cap_Cod,Apartat_Cod,Linea,Item_Cod)  ); ";
        }
        public static string CreaTablaMensajesIdioma()
        {
            return @"CREATE TABLE Cls_MensajesIdioma ( ""Codigo"" varchar , ""Descripcion"" varchar  );";
        }
        public static string CreaTablaUsuario()
        {
            // UsuarioCod is the only key and is NOT NULL, so there is at most one row per user
            // code, and an insert without it fails.
            return @"CREATE TABLE Cls_Usuario ( ""Token"" varchar , ""UsuarioCod"" varchar PRIMARY KEY not null, ""UsuarioDesc"" varchar , ""UCS"" varchar , ""TCSDesc"" varchar , ""Idioma"" varchar , ""EstadoConexion"" int , ""UCSTCS"" varchar , ""dataConexio"" varchar  );";
        }
        public static string CreaTablaInfogen()
        {
            return @"CREATE TABLE Cls_Tabla_Infogen ( ""Codigo"" varchar PRIMARY KEY not null, ""Descripcion"" varchar , ""Valor"" varchar  );";
        }
        public static string CreaTablaLista()
        {
            // SQLite assigns ID on insert and, with AUTOINCREMENT, never reuses a deleted value.
            // Cls_Valores_Documentacion uses the same kind of ID.
            return @"CREATE TABLE Cls_Listas_SQLite ( ""ID"" integer PRIMARY KEY AUTOINCREMENT , ""sgc_cod"" varchar , ""Valor"" varchar , ""Valor2"" varchar  );";
        }
        public static string CreaTablaIncidencias()
        {
            // Two rows for the same Pla_Cod, Cap_Cod and Item_Cod are distinct only when their
            // Inc_Fecha text differs. maxRang and minRang get REAL affinity, while valor stays
            // text.
            return @"CREATE TABLE Cls_ConsultaIncidencia ( ""Pla_Cod"" varchar , ""Cap_Cod"" varchar , ""Item_Cod"" integer , ""Inc_Fecha"" varchar , ""Inc_FechaCierre"" varchar , ""Inc_Procedencia"" varchar , ""Usu_Cod"" varchar , ""Usu_Desc"" varchar , ""TipoInc_Cod"" integer , ""TipoInc_Desc"" varchar , ""Ac_Cod"" integer , ""Ac_Desc"" varchar , ""Inc_Obs"" varchar , ""Inc_ImgPath"" varchar , ""Inc_Obs2"" varchar , ""sppi_cod"" varchar , ""stc_cod"" varchar , ""multiId"" varchar , ""TCS_Desc"" varchar , ""Pla_Desc"" varchar , ""Cap_Desc"" varchar , ""sii_estat"" varchar , ""maxRang"" double , ""minRang"" double , ""valor"" varchar ,  PRIMARY KEY (Pla_Cod,Cap_Cod,Item_Cod,Inc_Fecha) );";
        }
        public static string CreaTablaDocumentacionPla()
        {
            return @"CREATE TABLE Cls_Planes_Doc ( ""Codigo"" int , ""Descripcion"" varchar ,  PRIMARY KEY (Codigo) );";
        }
        public static string CreaTablaDocumentacionCap()
        {
            return @"CREATE TABLE Cls_Capitulo_Documentacion ( ""Pla_Cod"" varchar , ""Cap_Cod"" varchar , ""Cap_Desc"" varchar  , PRIMARY KEY (Cap_Cod,Pla_Cod) );";
        }
        public static string CreaDocumentacionCabeceras()
        {
            // Valor is part of the key, so a Pla_Cod and Cap_Cod pair can hold several rows with
            // different Valor. Apartat_Cod is varchar here, unlike in Cls_Item.
            return @"CREATE TABLE Cls_Cabeceras_Documentacion ( ""Pla_Cod"" varchar , ""Cap_Cod"" varchar , ""Valor"" varchar , ""Apartat_Cod"" varchar ,  PRIMARY KEY (Pla_Cod,Cap_Cod,Valor) );";
        }
        public static string CreaDocumentacionValores()
        {
            return @"CREATE TABLE Cls_Valores_Documentacion ( ""ID"" integer PRIMARY KEY AUTOINCREMENT , ""Pla_Cod"" varchar , ""Cap_Cod"" varchar , ""Apartat_Cod"" varchar , ""Valor"" varchar  );";
        }
        public static string CreaAyudaGeneral()
        {
            // Both columns form the key, so one Codigo may carry several different Descripcion
            // values.
            return @"CREATE TABLE Cls_StrCodigo_Descripcion ( ""Codigo"" varchar , ""Descripcion"" varchar ,  PRIMARY KEY (Codigo,Descripcion) );";
        }
        public static string CreaTablaValorCapituloTCS()
        {
            return @"CREATE TABLE Cls_Parametro_Capitulo_TCS ( ""Pla_Cod"" varchar , ""Cap_Cod"" varchar , ""Param_Cod"" varchar , ""Param_Valor"" varchar ,  PRIMARY KEY (Pla_Cod,Cap_Cod,Param_Cod,Param_Valor) );";
        }
        /// <summary>
        /// The property names match the columns of SQLite's sqlite_master catalog, so rows read
        /// from it map straight onto this class.
        /// </summary>
        public class MasterSQLite
        {
            public String type { get; set; }
            public String name { get; set; }
            public String tbl_name { get; set; }
            public int rootpage { get; set; }
            public String sql { get; set; }
        }
        /// <summary>
        /// RESP_Desc and Valor start as empty strings, so they read as empty rather than null
        /// unless something sets them to null.
        /// </summary>
        public class Cls_RetornoString_SQLite
        {
            public int RESP_Status { get; set; }
            public string RESP_Desc { get; set; } = "";
            public string Valor { get; set; } = "";

        }
    }

    public static class TaskExtensions
    {
        /// <summary>
        /// Callers can start a task without awaiting it. returnToCallingContext goes to
        /// ConfigureAwait, so false lets the continuation run off the caller's synchronization
        /// context.
        /// </summary>
        public static async void SafeFireAndForget(this Task task,
                       bool returnToCallingContext,
                       Action<Exception> onException = null)
        {
            try
            {
                // A faulted task rethrows its exception here. The catch filter takes it only when
                // onException is non-null, and otherwise the exception leaves this async void
                // method uncaught.
                await task.ConfigureAwait(returnToCallingContext);
            }
            catch (Exception ex) when (!(onException is null))
            {
                onException(ex);
            }
        }
    }

}
