/*
 * Wraps one shared ConexionSQLite, held in conexionBBDD, in static operations on the app's local
 * SQLite store; AbreConexion must run first, and CreaTablas drops and recreates the schema.
 * Inserta methods bulk-load caller lists, while Devuelve methods build SQL text, run it and leave
 * the rows in Variables fields rather than returning them. UpdateItems writes answered items to
 * Cls_Item or, for staged PAUS_INCICENTS entries, to Cls_ItemStandBy, and adjusts the plan and
 * chapter counters; PasarStandByAValoresMulti and BorraItemStandBy later move and retire staged
 * rows. Most methods catch exceptions and report a negative RESP_Status instead of throwing.
 */
using APP_MivaRia.Clases.ConexionSqlite;
using static APP_MivaRia.Clases.ConexionSqlite.ElementosSQLite;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace APP_MivaRia.Clases.ConexionSqlite
{
    /// <summary>
    /// Holds no state apart from conexionBBDD, but its methods share that connection and the
    /// Variables fields they fill, so two calls that target the same field overwrite each other in
    /// call order.
    /// </summary>
    public static class UtilsSQLite
    {
        /// <summary>
        /// Set by AbreConexion and cleared by CierraConexion. Only CreaTablas checks it for null;
        /// the other methods dereference it directly, so with no open connection their call fails
        /// with a NullReferenceException, which most of them turn into their negative error status.
        /// </summary>
        public static ConexionSQLite conexionBBDD;

        /// <summary>
        /// Doubles every occurrence of the chosen quote so a value can sit inside a literal
        /// delimited by that quote: with the default double quote, 5"x becomes 5""x; callers that
        /// wrap values in single quotes pass the single quote instead. Null stays null, and
        /// concatenating null into the SQL text yields an empty literal.
        /// </summary>
        private static string EscapaSQL(string sValor, string sComilla = "\"")
        {
            return sValor == null ? null : sValor.Replace(sComilla, sComilla + sComilla);
        }

        /// <summary>
        /// Replaces any existing connection with a new ConexionSQLite. The method contains no
        /// await, so it completes synchronously; a constructor exception yields status -700 with
        /// the creation-error message and leaves conexionBBDD as it was, since the assignment never
        /// happens.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> AbreConexion()
        {
            Cls_RetornoString_SQLite  cRet = new Cls_RetornoString_SQLite();
            try
            {
                conexionBBDD = new ConexionSQLite();
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -700;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorCrearSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Only drops the shared reference and calls nothing on the connection itself. Every later
        /// database method needs AbreConexion to run again before it can reach the store.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> CierraConexion()
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                conexionBBDD = null;
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -700;
                cRet.RESP_Desc = e.Message;
            }
            return cRet;
        }

        /// <summary>
        /// Rebuilds the local schema from scratch. With no open connection it does nothing at all
        /// and returns the default result untouched.
        /// </summary>
        public static async Task<Cls_RetornoString_SQLite> CreaTablas()
        {
            bool bRet = true;
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            if (conexionBBDD != null)
            {
                // All existing tables, and so all local data, are dropped first; if DropALLTables
                // reports false, no table is created and the -701 branch below runs.
                bRet = await conexionBBDD.DropALLTables();
                if (bRet)
                {
                    try
                    {
                        // Tables are created one statement at a time in this order; an exception
                        // stops the sequence, so every table listed after the failing one is
                        // missing until CreaTablas runs again.
                        await conexionBBDD.ExecutaQuerrySinRetorno(ElementosSQLite.CreaTablaPlanes());
                        await conexionBBDD.ExecutaQuerrySinRetorno(ElementosSQLite.CreaTablaCapitulos());
                        await conexionBBDD.ExecutaQuerrySinRetorno(ElementosSQLite.CreaTablaItems());
                        await conexionBBDD.ExecutaQuerrySinRetorno(ElementosSQLite.CreaTablaStandBy());
                        await conexionBBDD.ExecutaQuerrySinRetorno(ElementosSQLite.CreaTablaTipoIncidencia());
                        await conexionBBDD.ExecutaQuerrySinRetorno(ElementosSQLite.CreaTablaAccionesCorrectoras());
                        await conexionBBDD.ExecutaQuerrySinRetorno(ElementosSQLite.CreaTablaAyudaItems());
                        await conexionBBDD.ExecutaQuerrySinRetorno(ElementosSQLite.CreaTablaMensajesIdioma());
                        await conexionBBDD.ExecutaQuerrySinRetorno(ElementosSQLite.CreaTablaUsuario());
                        await conexionBBDD.ExecutaQuerrySinRetorno(ElementosSQLite.CreaTablaInfogen());
                        await conexionBBDD.ExecutaQuerrySinRetorno(ElementosSQLite.CreaTablaLista());
                        await conexionBBDD.ExecutaQuerrySinRetorno(ElementosSQLite.CreaTablaStandByUltimasFases());
                        await conexionBBDD.ExecutaQuerrySinRetorno(ElementosSQLite.CreaTablaIncidencias());
                        await conexionBBDD.ExecutaQuerrySinRetorno(ElementosSQLite.CreaTablaDocumentacionPla());
                        await conexionBBDD.ExecutaQuerrySinRetorno(ElementosSQLite.CreaTablaDocumentacionCap());
                        await conexionBBDD.ExecutaQuerrySinRetorno(ElementosSQLite.CreaDocumentacionCabeceras());
                        await conexionBBDD.ExecutaQuerrySinRetorno(ElementosSQLite.CreaDocumentacionValores());
                        await conexionBBDD.ExecutaQuerrySinRetorno(ElementosSQLite.CreaAyudaGeneral());
                        await conexionBBDD.ExecutaQuerrySinRetorno(ElementosSQLite.CreaTablaValorCapituloTCS());
                        }
                    catch (Exception e)
                    {
                        bRet = false;
                        cRet.RESP_Desc = e.Message;
                    }
                }
                // Reached on either failure, a false drop or an exception; RESP_Desc ends as the
                // creation-error message even when the catch stored the exception text first.
                if (!bRet)
                {
                    cRet.RESP_Status = -701;
                    cRet.RESP_Desc = Utils.Mensaje("E_ErrorCrearSQLITE");
                }
            }
            return cRet;
        }

        /// <summary>
        /// Bulk-inserts downloaded plans and then zeroes their incident counters. A null list is
        /// skipped and reported as success; any exception gives -702 with the internal-error
        /// message.
        /// </summary>
        public static async Task<Cls_RetornoString_SQLite> InsertaPlanes(IList<Cls_TareasPlanes> ListaPlanes)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                if (ListaPlanes != null)
                {
                    await conexionBBDD.InsertaTodosPlanes(ListaPlanes);
                    // WHERE 1=1 matches every row, so incident counters of plans already in the
                    // table are reset too, not just the rows inserted above; UpdateItems raises
                    // them again as incidents are recorded.
                    await conexionBBDD.ExecutaQuerrySinRetorno("UPDATE Cls_TareasPlanes SET NumIncidencias = '0' WHERE 1=1");
                }
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -702;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Bulk-inserts stand-by rows without any counter reset, unlike InsertaPlanes and
        /// InsertaCapitulos; a null list is skipped and reported as success.
        /// </summary>
        public static async Task<Cls_RetornoString_SQLite> InsertaStandBy(List<Cls_ItemStandBy> cStandBy)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                if (cStandBy != null)
                {
                    await conexionBBDD.InsertaTodosStandBy(cStandBy);

                }
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -702;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Loads into Variables.lTareasPlanes the plans of one task type, ordered by Pla_Ordre.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> DevuelvePlanes(string sTipoTarea)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                string sCapitulosConsulta = "";
                string sCondicionExtra = "";
                string sConsulta;

                // Only HOY and ESPORADICAS add a filter on chapter Stc_Cod codes, and only HOY
                // also requires pending items or incidents; any other type leaves both strings
                // empty and lists every plan of that type.
                switch (sTipoTarea)
                {
                    case "HOY":
                        sCapitulosConsulta= "30, 31, 32, 35, 36";
                        sCondicionExtra = " AND (pl.NumItems > 0 OR pl.NumIncidencias > 0)";
                        break;
                    case "ESPORADICAS":
                        sCapitulosConsulta = "33, 34, 37";
                        break;
                }
                
                // DISTINCT is needed because the join yields one row per chapter. For HOY the text
                // ends as WHERE pl.TipoTarea = "HOY" AND (pl.NumItems > 0 OR pl.NumIncidencias >
                // 0) AND cp.Stc_Cod IN(30, 31, 32, 35, 36) ORDER BY pl.Pla_Ordre.
                sConsulta = " SELECT DISTINCT pl.*  FROM Cls_TareasPlanes pl " +                   
                " LEFT JOIN Cls_TareasCapitulos cp ON cp.Pla_Cod = pl.Pla_Cod " +
                " WHERE pl.TipoTarea = \"" + EscapaSQL(sTipoTarea) + "\" " + sCondicionExtra;
                // With a chapter filter the condition on cp removes plans that have no matching
                // chapter, so the LEFT JOIN keeps chapterless plans only when no filter is added.
                if (sCapitulosConsulta != "")
                {
                    sConsulta+= " AND cp.Stc_Cod IN(" + sCapitulosConsulta + ") ";
                }                                
                sConsulta+= " ORDER BY pl.Pla_Ordre ";

                Variables.lTareasPlanes = await conexionBBDD.DevuelvePlanesConsulta(sConsulta);
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -704;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Fills Variables.lConsultaIncidencias with incident counts per plan when sCodPlan is
        /// null, or per chapter of that plan otherwise.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> CargaConsultaIncidenciasSQLIte(string sCodPlan = null)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                if (sCodPlan == null) //Cargamos los planes
                {
                    // Plans are read in descending Pla_Ordre, and Variables.lTareasPlanes is
                    // replaced by these rows as a side effect.
                    string sConsulta = " SELECT pl.Pla_Cod, pl.Pla_Desc , pl.NumIncidencias  FROM Cls_TareasPlanes pl ";
                    sConsulta += " ORDER BY pl.Pla_Ordre DESC";
                    Variables.lTareasPlanes = await conexionBBDD.DevuelvePlanesConsulta(sConsulta);

                    if (Variables.lTareasPlanes != null)
                    {
                        Variables.lConsultaIncidencias = new List<Cls_ConsultaIncidencias>();
                        bool bEncontrado;
                        // A plan code can appear in more than one row, since plans are also split
                        // by TipoTarea, so rows with the same Pla_Cod are merged into one entry
                        // holding the sum: two P1 rows with counts 2 and 3 give one P1 entry with
                        // 5.
                        foreach (Cls_TareasPlanes cInc in Variables.lTareasPlanes)
                        {
                            bEncontrado = false;
                            foreach (Cls_ConsultaIncidencias cIncOn in Variables.lConsultaIncidencias)
                            {
                                if (cIncOn.PlaCap_Cod == cInc.Pla_Cod)
                                {
                                    try
                                    {
                                        // Counts are stored as text; if either value does not
                                        // parse as an int, the existing entry keeps its count and
                                        // the row is still treated as merged.
                                        cIncOn.NumIncidencias = (int.Parse(cIncOn.NumIncidencias) + int.Parse(cInc.NumIncidencias)).ToString();
                                    }
                                    catch (Exception e)
                                    {

                                    }
                                    bEncontrado = true;
                                    break;
                                }
                            }
                            // The first row for a plan supplies its description; later rows for
                            // the same plan only add their counts.
                            if (!bEncontrado)
                            {
                                Variables.lConsultaIncidencias.Add(new Cls_ConsultaIncidencias()
                                {
                                    PlaCap_Cod = cInc.Pla_Cod,
                                    PlaCap_Desc = cInc.Pla_Desc,
                                    NumIncidencias = cInc.NumIncidencias
                                });
                            }
                        }
                    }
                }
                else//Cargamos los capítulos de un plan
                {
                    // Chapter mode lists each chapter of the plan once, and Tipo_Cap carries the
                    // chapter's Stc_Cod as text for the caller.
                    string sConsulta = " SELECT DISTINCT cp.*  FROM Cls_TareasPlanes pl " +
                    " INNER JOIN Cls_TareasCapitulos cp ON cp.Pla_Cod = pl.Pla_Cod " +
                    " WHERE  pl.Pla_Cod = \"" + EscapaSQL(sCodPlan) + "\"  ";
                    sConsulta+= " ORDER BY pl.Pla_Ordre ";
                    
                    // The result replaces Variables.lTareasCapitulos as well as feeding the
                    // summary list below.
                    Variables.lTareasCapitulos = await conexionBBDD.DevuelveCapitulosConsulta(sConsulta);

                    // If the query returns null, the summary list is not rebuilt and keeps its
                    // previous contents; the plan branch behaves the same way.
                    if (Variables.lTareasCapitulos != null)
                    {
                        Variables.lConsultaIncidencias = new List<Cls_ConsultaIncidencias>();
                        foreach (Cls_TareasCapitulos cInc in Variables.lTareasCapitulos)
                        {
                            Variables.lConsultaIncidencias.Add(new Cls_ConsultaIncidencias()
                            {
                                PlaCap_Cod = cInc.Cap_Cod, PlaCap_Desc = cInc.Cap_Desc, NumIncidencias = cInc.NumIncidencias, Tipo_Cap= cInc.Stc_Cod.ToString()
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -704;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Loads every plan without filters into Variables.lTareasPlanes; failures give -703.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> DevuelveTodosPlanes()
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                Variables.lTareasPlanes = await conexionBBDD.DevuelveTodosPlanes();
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -703;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Same pattern as InsertaPlanes for chapters: bulk insert, then NumIncidencias reset to 0
        /// on every chapter of the whole table.
        /// </summary>
        public static async Task<Cls_RetornoString_SQLite> InsertaCapitulos(IList<Cls_TareasCapitulos> ListaCapitulos)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                if (ListaCapitulos != null)
                {
                    await conexionBBDD.InsertaTodosCapitulos(ListaCapitulos);
                    await conexionBBDD.ExecutaQuerrySinRetorno("UPDATE Cls_TareasCapitulos SET NumIncidencias = '0' WHERE 1=1");
                }
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -702;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Loads into Variables.lTareasCapitulos the chapters of one plan for one task type,
        /// ordered by Cap_Ordre.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> DevuelveCapitulos(string sTipoTarea, string sCodPlan)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                string sCapitulosConsulta = "";
                string sCondicionExtra = "";
                string sConsulta;

                // Same task-type rules as DevuelvePlanes, but the pending-work test reads the
                // chapter's own counters, so a HOY chapter with NumItems 0 and NumIncidencias 0 is
                // hidden even when its plan is listed.
                switch (sTipoTarea)
                {
                    case "HOY":
                        sCapitulosConsulta = "30, 31, 32, 35, 36";
                        sCondicionExtra = " AND (cp.NumItems > 0 OR cp.NumIncidencias > 0) ";
                        break;
                    case "ESPORADICAS":
                        sCapitulosConsulta = "33, 34, 37";
                        break;
                }
                
                // The plan is matched on both TipoTarea and Pla_Cod; with the INNER JOIN a plan
                // that has no chapters yields an empty list.
                sConsulta = " SELECT cp.*  FROM Cls_TareasPlanes pl "+
                " INNER JOIN Cls_TareasCapitulos cp ON cp.Pla_Cod = pl.Pla_Cod "+
                " WHERE pl.TipoTarea = \"" + EscapaSQL(sTipoTarea) + "\" AND pl.Pla_Cod = \"" + EscapaSQL(sCodPlan) + "\" " + sCondicionExtra;
                if (sCapitulosConsulta != "")
                {
                    sConsulta += " AND cp.Stc_Cod IN(" + sCapitulosConsulta + ") ";
                }
                sConsulta += " ORDER BY cp.Cap_Ordre ";
                Variables.lTareasCapitulos = await conexionBBDD.DevuelveCapitulosConsulta(sConsulta);
            }
            catch (Exception e) { 
                cRet.RESP_Status = -704;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Loads every chapter into Variables.lTareasCapitulos without filters; failures give -703.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> DevuelveTodosCapitulos()
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                Variables.lTareasCapitulos = await conexionBBDD.DevuelveTodosCapitulos();
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -703;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Bulk-inserts item rows; a null list is skipped, exceptions give -702, and no counters
        /// are touched here.
        /// </summary>
        public static async Task<Cls_RetornoString_SQLite> InsertaItems(IList<Cls_Item> ListaItems)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                if (ListaItems != null)
                {
                    await conexionBBDD.InsertaTodosItem(ListaItems);
                }
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -702;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Elimina un item de Cls_Item.
        /// </summary>
        /// <param name="item">Item a eliminar</param>
        /// <param name="tipoCap">Tipo de capítulo del Item</param>
        public static async Task<Cls_RetornoString_SQLite> EliminaItem(Cls_Item_OFFON item, int tipoCap)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                // Chapter types outside both groups match no case, so nothing is deleted and
                // success is returned.
                switch (tipoCap)
                {
                    //Sin multi: 
                    case (int)E_TipoCapitulo.MASTERPLANNING:
                    case (int)E_TipoCapitulo.MASTERPLANNING_INSPECCIONSENSORIAL:
                    case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALREFRIGERADOS:
                        // Single-instance types: every item on that plan, chapter and line is
                        // deleted whatever its Multi_Id. Values are bound through the ?
                        // placeholders rather than concatenated into the text.
                        await conexionBBDD.ExecutaQuerrySinRetorno("DELETE FROM Cls_Item WHERE Pla_Cod = ? AND Cap_Cod = ? AND Linea = ?", new object[] { item.Pla_Cod, item.Cap_Cod, item.Linea });
                        break;
                    //Con multi: 
                    case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALCONGELADOS:
                    case (int)E_TipoCapitulo.MASTERPLANNING_CONTROLTEMPERATURAS2HORAS:
                    case (int)E_TipoCapitulo.PERIODICOS:
                    case (int)E_TipoCapitulo.PERIODICOS_MULTIVALOR:
                    case (int)E_TipoCapitulo.PAUS_INCICENTS:
                        // Multi types: Multi_Id narrows the delete to one recorded instance, so
                        // the base rows with Multi_Id -1 and other instances on the same line
                        // stay.
                        await conexionBBDD.ExecutaQuerrySinRetorno("DELETE FROM Cls_Item WHERE Pla_Cod = ? AND Cap_Cod = ? AND Linea = ? AND Multi_Id = ?", new object[] { item.Pla_Cod, item.Cap_Cod, item.Linea, item.Multi_Id });
                        break;
                }

            }
            catch (Exception e)
            {
                cRet.RESP_Status = -702;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Loads into Variables.lRegistrosCapitulo the unanswered items of a chapter, ordered by
        /// line and then item code.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> DevuelveItems(string sCodPlan, string sCodCap)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                // Only rows whose ValorContingut equals the empty string are returned; under SQL
                // comparison rules a NULL ValorContingut does not match this test, so such rows
                // never appear here.
                string sConsulta = " SELECT *  FROM Cls_Item " +                   
                "  WHERE Pla_Cod = \"" + EscapaSQL(sCodPlan) + "\" AND Cap_Cod = \"" + EscapaSQL(sCodCap) + "\" AND ValorContingut = \"\"" +
                "  ORDER BY Linea, Item_Cod";

                Variables.lRegistrosCapitulo = await conexionBBDD.DevuelveItemSQL(sConsulta);
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -704;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Devuelve los items de los capítulos de multivalor que no cumplen los criterios de multiitem(OFF excel) y agrupaciones(30 excel)
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> DevuelveItems_MultiValor(string sCodPlan, string sCodCap, int Linea, int iTipoCap, bool bEsAgrupacion)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                // The join limits rows to chapters whose Stc_Cod equals iTipoCap, and Multi_Id -1
                // keeps only base rows, because instances that UpdateItems inserts receive a
                // Multi_Id of at least 1.
                string sConsulta = " SELECT * FROM Cls_Item AS CI " +
                " LEFT JOIN Cls_TareasCapitulos AS CT ON " +
                " CI.Pla_Cod = CT.Pla_Cod AND CI.Cap_Cod = CT.Cap_Cod " +
                " WHERE CI.Pla_Cod = \"" + EscapaSQL(sCodPlan) + "\" AND CI.Cap_Cod = \"" + EscapaSQL(sCodCap) + "\"" +
                " AND CT.Stc_Cod = " + iTipoCap.ToString() +
                " AND  CI.Multi_Id = -1";
                // Grouping mode reads the header rows with Item_Cod -1 across all lines and
                // ignores Linea; item mode reads the real items of the given line only.
                if (bEsAgrupacion) {
                    sConsulta += " AND CI.Item_Cod = -1 ";
                }
                else
                {
                    sConsulta += " AND CI.Item_Cod <> -1 AND CI.Linea = "+Linea.ToString()+" ";
                }
                sConsulta += " ORDER BY CI.Linea, CI.Item_Cod ";
                // The two modes fill different Variables fields, so a grouping call leaves
                // lRegistrosCapitulo untouched and an item call leaves lSelectorMultiPeriodico
                // untouched.
                if (bEsAgrupacion)//son capitulos de multivalor y no MultiItem pero en el OFFON deben verse diferentes
                {
                    Variables.lSelectorMultiPeriodico = await conexionBBDD.DevuelveItemSQL(sConsulta);
                }
                else
                {
                    Variables.lRegistrosCapitulo = await conexionBBDD.DevuelveItemSQL(sConsulta);
                }
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -704;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Loads into Variables.lRegistrosCapitulo the base items of one line, with ValorContingut
        /// taken from stand-by staging instead of from Cls_Item.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> DevuelveItems37(string sCodPlan, string sCodCap, int iMultiId, int iLinea, int iFase)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                // The correlated subquery looks up the Cls_ItemStandBy row with the same plan,
                // chapter, section, line, item and step plus the given iMultiId; with no such row
                // ValorContingut comes back NULL, and with several SQLite uses the first it finds.
                // Only iFase 1 limits the list to step 1; any other value returns every step.
                string consulta =
                        " SELECT C1.Pla_Cod, C1.Cap_Cod, C1.Apartat_Cod, C1.Linea, C1.Item_Cod, C1.Valor, C1.Ordre, "+
                        " (SELECT Valor FROM Cls_ItemStandBy AS C2 WHERE C1.Pla_Cod = C2.Pla_Cod AND C1.Cap_Cod = C2.Cap_Cod AND " +
                        "  C1.Apartat_Cod = C2.Apartat_Cod AND C1.Linea = C2.Linea AND C1.Item_Cod = C2.Item_Cod AND "+
                        "  C2.iMultiId = " + iMultiId.ToString() + " AND C1.iNumPaso = C2.iNumPaso) AS ValorContingut, "+
                        "  C1.ProximaFecha, C1.IO, C1.Tipo, C1.MinValue, C1.MaxValue, C1.UserValue, C1.Incidencia_Tipo, C1.Incidencia_Tipo, C1.Incidencia_Accion, " +
                        " C1.Incidencia_Comentario, C1.Key, C1.Sgc_Cod, C1.AcCorrectoras, C1.Cap_Consulta, C1.Lin_Consulta, C1.Multi_Id, C1.sImagen, C1.sOperacion, " +
                        " C1.iNumPaso, C1.TituloItem, C1.Colaborador FROM Cls_Item AS C1 " +
                        " WHERE C1.Pla_Cod = \"" + EscapaSQL(sCodPlan) + "\" AND C1.Cap_Cod = \"" + EscapaSQL(sCodCap) + "\" AND C1.Linea = "+iLinea.ToString()+" AND C1.Item_Cod <> -1  AND C1.Multi_Id = -1" +
                        (iFase == 1 ? " AND C1.iNumPaso = "+iFase.ToString() : "")+
                        " ORDER BY C1.Linea, C1.Item_Cod ";
                Variables.lRegistrosCapitulo = await conexionBBDD.DevuelveItemSQL(consulta);
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -704;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Builds Variables.lRegistrosStandBby as a header list plus a flat value list describing
        /// the staged entries of a chapter, or sets it to null when there are none.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> DevuelveItemsStandBy(string sCodPlan, string sCodCap)
        {
            List<string> lCabeceras = new List<string>();
            List<string> lValores = new List<string>();            
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();

            try
            {
                // Item_Cod 1 picks one row per staged entry, and rows flagged B by
                // BorraItemStandBy are excluded; the remaining rows come in Data order.
                string sConsulta = " SELECT Data, TituloItem, iMultiId, iNumPaso, Linea, Valor FROM Cls_ItemStandBy " +
                "  WHERE Pla_Cod = \"" + EscapaSQL(sCodPlan) + "\" AND Cap_Cod = \"" + EscapaSQL(sCodCap) + "\" AND Item_Cod = 1 AND TipoModificacion <> 'B'" +
                "  ORDER BY Data";
                
                List<Cls_ItemStandBy> lStandBy = await conexionBBDD.DevuelveItemStandBySQL(sConsulta);
                if (lStandBy.Count > 0)
                {
                    // Each entry adds exactly six values in a fixed order, so the value list is
                    // read in strides of six: two entries give twelve values beside six headers.
                    foreach (Cls_ItemStandBy cStandBy in lStandBy) {
                        lValores.Add(cStandBy.Data.ToString());
                        lValores.Add(cStandBy.TituloItem);
                        lValores.Add(cStandBy.Valor);
                        lValores.Add(cStandBy.iMultiId.ToString());
                        lValores.Add(cStandBy.iNumPaso.ToString());
                        lValores.Add(cStandBy.Linea.ToString());
                    }
                    // Headers are added in the same order as the six values: the date label for
                    // Data, the title of the Apartat_Cod 1 item for TituloItem, the Valor of the
                    // Apartat_Cod 2 item for Valor, then fixed keys for iMultiId, iNumPaso and
                    // Linea.
                    lCabeceras.Add(Utils.Mensaje("T_fecha"));
                    // Cls_Item rows are read here with the stand-by reader and only their
                    // TituloItem and Valor are used; ordering by Apartat_Cod puts section 1 at
                    // index 0 and section 2 at index 1.
                    sConsulta = "SELECT TituloItem, Valor FROM Cls_Item " +
                        " WHERE Pla_Cod = '" + EscapaSQL(sCodPlan, "'") + "' AND Cap_Cod = '" + EscapaSQL(sCodCap, "'") + "'" + 
                        " AND (Apartat_Cod = 1 OR Apartat_Cod = 2) " +
                        " ORDER BY Apartat_Cod";
                    lStandBy = await conexionBBDD.DevuelveItemStandBySQL(sConsulta);
                    // At least two rows are required: with fewer, the indexing throws, the catch
                    // returns -704 and lRegistrosStandBby keeps whatever it held before.
                    lCabeceras.Add(lStandBy[0].TituloItem);
                    lCabeceras.Add(lStandBy[1].Valor);
                    lCabeceras.Add("multiid");
                    lCabeceras.Add("num_paso");
                    lCabeceras.Add("sppi_lin");
                    Variables.lRegistrosStandBby = new Cls_Cabeceras_Valores();
                    Variables.lRegistrosStandBby.ListaCabeceras = lCabeceras;
                    Variables.lRegistrosStandBby.ListaValores = lValores;
                }
                else
                {
                    Variables.lRegistrosStandBby = null;
                }
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -704;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Loads every item row into Variables.lRegistrosCapitulo without filters; failures give
        /// -703.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> DevuelveTodosItems()
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                Variables.lRegistrosCapitulo = await conexionBBDD.DevuelveTodosItem();
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -703;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Replaces Variables.lElementosAyudaItem with the help entries of one item as title/value
        /// pairs ordered by Apartat_Cod.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> DevuelveAyudaItem(string sCodPlan, int iCodCap, int iTipoCap, int SppiLin, int ItemCod)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            List<Cls_Ayuda> lAyudaItem = new List<Cls_Ayuda>();
            try
            {
                // For the multi types listed, and for type code 38, SppiLin matches Linea and
                // ItemCod matches Item_Cod; for every other type the two are swapped. With SppiLin
                // 4 and ItemCod 2, a PERIODICOS_MULTIVALOR chapter queries Linea = 4 AND Item_Cod
                // = 2, while a MASTERPLANNING chapter queries Item_Cod = 4 AND Linea = 2.
                string sConsulta = " SELECT Titulo, Valor " +                   
                " FROM Cls_Ayuda " +                   
                " WHERE Pla_Cod = \"" + EscapaSQL(sCodPlan) + "\" AND Cap_Cod = \"" + iCodCap.ToString() + "\""+
                    (iTipoCap == (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALCONGELADOS || iTipoCap == (int)E_TipoCapitulo.MASTERPLANNING_CONTROLTEMPERATURAS2HORAS || iTipoCap == (int)E_TipoCapitulo.PERIODICOS_MULTIVALOR || iTipoCap == (int)E_TipoCapitulo.PAUS_INCICENTS || iTipoCap == 38
                        ? " AND Linea = " + SppiLin.ToString() + " AND Item_Cod = " + ItemCod.ToString()+" "
                        : " AND Item_Cod = " + SppiLin.ToString() + " AND Linea = " + ItemCod.ToString()+" "
                     )+
                " ORDER BY Apartat_Cod ";

                lAyudaItem = await conexionBBDD.DevuelveAyudaItem(sConsulta);
                // The list is recreated only after the query succeeds, so if the query throws the
                // previous help entries stay in place.
                Variables.lElementosAyudaItem = new List<Cls_StrCodigo_Descripcion>();
                foreach(Cls_Ayuda aItem in lAyudaItem)
                {
                    Variables.lElementosAyudaItem.Add(new Cls_StrCodigo_Descripcion
                    {
                        Codigo = aItem.Titulo, Descripcion = aItem.Valor
                    });
                }

            }
            catch (Exception e)
            {
                cRet.RESP_Status = -704;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Bulk-inserts item help rows; a null list is skipped and reported as success, exceptions
        /// give -702.
        /// </summary>
        public static async Task<Cls_RetornoString_SQLite> InsertaAyudaItems(IList<Cls_Ayuda> lAyudaItems)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                if (lAyudaItems != null)
                {
                    await conexionBBDD.InsertaTodosAyudaItem(lAyudaItems);
                }
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -702;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Stores incident parameters; for a non-null argument the connection's own result object
        /// is returned as is, while null gives the default result.
        /// </summary>
        public static async Task<Cls_RetornoString_SQLite> InsertaParametrosIncidencia(Cls_Datos_Incidencia parametros)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                if (parametros != null)
                {
                    cRet = await conexionBBDD.InsertaParametrosIncidencia(parametros);
                }
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -702;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Passes the filter text straight to the connection and stores the single result in
        /// Variables.cDatosInciencia; failures give -705.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> DevuelveParamIncidenciaFiltro(string Filtro)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                Variables.cDatosInciencia = await conexionBBDD.DevuelveParamIncidenciaFiltro(Filtro);
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -705;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Bulk-inserts language messages; a null list is skipped and reported as success.
        /// </summary>
        public static async Task<Cls_RetornoString_SQLite> InsertaMensajesIdioma(IList<Cls_MensajesIdioma> lMensajes)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                if (lMensajes != null)
                {
                    await conexionBBDD.InsertaMensajesIdioma(lMensajes);
                }
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -702;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Has no try block, so a missing connection or a query error reaches the caller as an
        /// exception instead of a status.
        /// </summary>
        public static async Task<IList<Cls_MensajesIdioma>> DevuelveMensajesIdioma()
        {            
            return await conexionBBDD.DevuelveMensajesIdioma();
        }
        /// <summary>
        /// Stamps dataConexio on the caller's object with the current local time in
        /// Variables.formatofechahora before inserting, so the object carries the new stamp even if
        /// the insert fails.
        /// </summary>
        public static async Task<Cls_RetornoString_SQLite> InsertaUsuario(APP_MivaRia.Clases.Cls_Usuario Usuario)
        {
            Usuario.dataConexio = DateTime.Now.ToString(Variables.formatofechahora);
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                await conexionBBDD.InsertaUsuarioLogin(Usuario);
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -702;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Drops and recreates Cls_Usuario before inserting, so after success the table holds just
        /// this user; DevuelveUsuario reads row 0 and UpdateUsuario rewrites all rows, both relying
        /// on that single row.
        /// </summary>
        public static async Task<Cls_RetornoString_SQLite> InsertaUsuarioLogin(APP_MivaRia.Clases.Cls_Usuario Usuario)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                await conexionBBDD.ExecutaQuerrySinRetorno("DROP TABLE IF EXISTS Cls_Usuario ; ");
                await conexionBBDD.ExecutaQuerrySinRetorno(ElementosSQLite.CreaTablaUsuario());
                // The result of InsertaUsuario is returned directly, so its -702 on an insert
                // failure reaches the caller unchanged.
                return await InsertaUsuario(Usuario);
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -702;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Loads the stored user into Variables.cUsuario, which CargaIncidenciasPeriodo and
        /// UpdateItems read. The first query runs outside the try, so its exceptions propagate; an
        /// empty table makes the indexing inside the try throw and gives -702.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> DevuelveUsuario()
        {
            IList<APP_MivaRia.Clases.Cls_Usuario> lUsuario = await conexionBBDD.DevuelveUsuario();
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                Variables.cUsuario = (await conexionBBDD.DevuelveUsuario())[0];
            }
            catch (Exception e) { 
                cRet.RESP_Status = -702;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }
        /// <summary>
        /// Builds Variables.ConIncRetorno.ListaIncidencias with one entry per item of a chapter
        /// that has an incident, optionally limited to a period, and fills in descriptions from the
        /// lookup tables.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> CargaIncidenciasPeriodo(string sCodPlan, string sCodCap, string fechaIni, string fechaFin)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            
            IList<Cls_Item> lItems;

            Cls_ConsultaIncidencia inciTmp;

            try
            {
                // The bounds are widened to the first and last second of their days; the combined
                // text must match Variables.formatofechahora for the period to take effect.
                fechaIni += " 00:00:00";
                fechaFin += " 23:59:59";
                // The container is created once and then reused; only its ListaIncidencias is
                // replaced on each call.
                if (Variables.ConIncRetorno == null){ Variables.ConIncRetorno = new Cls_ConIncRetorno(); }
                // Incidencia_Tipo -1 marks an item with no incident, so only items with an
                // incident are read. The LEFT JOINs add no condition, and DISTINCT it.* returns
                // each item once.
                string sConsulta = " SELECT DISTINCT it.* FROM Cls_Item it " +
                    " LEFT JOIN Cls_TareasCapitulos cp ON cp.Pla_Cod = it.Pla_Cod and cp.Cap_Cod = it.Cap_Cod " +
                    " LEFT JOIN Cls_TareasPlanes pl " +
                    " ON cp.Pla_Cod = pl.Pla_Cod " +
                    " WHERE it.Incidencia_Tipo <> -1 " +
                    " AND it.Pla_Cod = \"" + EscapaSQL(sCodPlan) + "\"" +
                    " AND it.Cap_Cod = \"" + EscapaSQL(sCodCap) + "\"";
                lItems = await conexionBBDD.DevuelveItemSQL(sConsulta);

                Variables.ConIncRetorno.ListaIncidencias = new List<Cls_ConsultaIncidencia>();

                // Con fechas, solo las incidencias del periodo; sin ellas (vacías), todas
                DateTime dIni, dFin, dItem;
                // The non-short-circuit & runs both parses, so dIni and dFin are both assigned
                // before the loop compares them. Empty dates become bare times, fail to parse and
                // set bPeriodo false.
                bool bPeriodo = DateTime.TryParseExact(fechaIni, Variables.formatofechahora, null, System.Globalization.DateTimeStyles.None, out dIni) &
                    DateTime.TryParseExact(fechaFin, Variables.formatofechahora, null, System.Globalization.DateTimeStyles.None, out dFin);

                foreach (Cls_Item item in lItems)
                {
                    // An item is skipped only when a period applies and its FechaAlta parses and
                    // falls outside it; an item whose FechaAlta does not parse is kept.
                    if (bPeriodo && DateTime.TryParseExact(item.FechaAlta, Variables.formatofechahora, null, System.Globalization.DateTimeStyles.None, out dItem) && (dItem < dIni || dItem > dFin))
                    {
                        continue;
                    }
                    // Linea and Apartat_Cod are copied into sppi_cod and stc_cod, which
                    // GuardaIncidencia later uses to find the row. TCS_Desc and Usu_Desc come from
                    // Variables.cUsuario, so DevuelveUsuario must have run, or the
                    // NullReferenceException ends the loop with -702.
                    inciTmp = new Cls_ConsultaIncidencia
                    {
                        Pla_Cod = item.Pla_Cod,
                        Cap_Cod = item.Cap_Cod,
                        Inc_Fecha = item.FechaAlta,
                        Item_Cod = item.Item_Cod,
                        Ac_Cod = item.Incidencia_Accion,
                        Inc_Obs = item.Incidencia_Comentario,
                        Inc_Obs2 = item.Incidencia_ObsFinales,
                        Inc_ImgPath = item.sImagen,
                        TipoInc_Cod = item.Incidencia_Tipo,
                        
                        multiId = item.Multi_Id,
                        maxRang =item.MaxValue,
                        minRang = item.MinValue,
                        sii_estat = item.Incidencia_Estado,
                        Inc_FechaCierre = item.Incidencia_FechaCierre,
                        TCS_Desc = Variables.cUsuario.TCSDesc,
                        Usu_Desc = Variables.cUsuario.UsuarioDesc,
                        Usu_Cod = item.UserValue,
                        sppi_cod = item.Linea,
                        stc_cod = item.Apartat_Cod
                    };
                    // Four lookups per item fill the descriptions; a lookup that returns no row
                    // leaves its field unset, and a failing lookup aborts the loop through the
                    // catch, leaving the entries added so far.
                    IList<Cls_TipoIncidencia> lTipos = await conexionBBDD.DevuelveTipoIncidencia("SELECT * FROM Cls_TipoIncidencia WHERE Codigo =  " + item.Incidencia_Tipo.ToString());
                    if (lTipos.Count > 0) { inciTmp.TipoInc_Desc = lTipos[0].Descripcion; }
                    IList<Cls_AccionCorrectora> lAccCorr = await conexionBBDD.DevuelveTipoAccionCorrectora("SELECT * FROM Cls_AccionCorrectora WHERE Codigo =  " + item.Incidencia_Accion.ToString());
                    if (lAccCorr.Count > 0) { inciTmp.Ac_Desc = lAccCorr[0].Descripcion; }
                    IList<Cls_TareasCapitulos> lCaps = await conexionBBDD.DevuelveCapitulosConsulta("SELECT * FROM Cls_TareasCapitulos WHERE Cap_Cod =  '" + EscapaSQL(item.Cap_Cod, "'") + "' AND Pla_Cod = '" + EscapaSQL(item.Pla_Cod, "'") + "'");
                    if (lCaps.Count > 0) { inciTmp.Cap_Desc = lCaps[0].Cap_Desc; }
                    IList<Cls_TareasPlanes> lPlanes = await conexionBBDD.DevuelvePlanesConsulta("SELECT * FROM Cls_TareasPlanes WHERE Pla_Cod =  '" + EscapaSQL(item.Pla_Cod, "'") + "'");
                    if (lPlanes.Count > 0) { inciTmp.Pla_Desc = lPlanes[0].Pla_Desc; }
                    // Procedencia reads as chapter (plan); with neither description found it is
                    // just a space and empty parentheses.
                    inciTmp.Inc_Procedencia = inciTmp.Cap_Desc + " (" + inciTmp.Pla_Desc + ")";
                    Variables.ConIncRetorno.ListaIncidencias.Add(inciTmp);
                }
            }
            catch (Exception e) { 
                cRet.RESP_Status = -702;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Updates the incident fields of Cls_Item rows identified by plan, chapter, item code,
        /// Apartat_Cod taken from stc_cod and Linea taken from sppi_cod.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> GuardaIncidencia(Cls_ConsultaIncidencia oIncidencia, string sAccion)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                string sConsulta = "UPDATE Cls_Item SET " +
                "  Incidencia_ObsFinales = \"" + EscapaSQL(oIncidencia.Inc_Obs2) + "\"";
                // Only action C closes the incident by stamping Incidencia_FechaCierre and setting
                // Incidencia_Estado to T; any other action only rewrites the final notes and the
                // image path.
                if (sAccion == "C")
                {
                    // strftime with "now" takes the database clock in UTC and writes
                    // day/month/year hour:minute:second, so this stamp comes from SQLite rather
                    // than from Variables.formatofechahora.
                    sConsulta += " , Incidencia_FechaCierre = strftime(\"%d/%m/%Y %H:%M:%S\", \"now\") " +
                        " , Incidencia_Estado = \"T\"";
                }
                // There is no Multi_Id condition, so all recorded instances sharing these five
                // keys receive the same update.
                sConsulta += " , sImagen = \"" + EscapaSQL(oIncidencia.Inc_ImgPath) + "\" " +
                " WHERE Pla_cod = \"" + EscapaSQL(oIncidencia.Pla_Cod) + "\"" +
                " AND Cap_Cod = \"" + EscapaSQL(oIncidencia.Cap_Cod) + "\"" +
                " AND Item_Cod = " + oIncidencia.Item_Cod.ToString() +
                " AND Apartat_Cod = " + oIncidencia.stc_cod.ToString() +
                " AND Linea = " + oIncidencia.sppi_cod.ToString();

                await conexionBBDD.ExecutaQuerrySinRetorno(sConsulta);
            }
            catch (Exception e) { 
                cRet.RESP_Status = -702;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Rewrites the user fields of every row of Cls_Usuario, since the UPDATE has no WHERE
        /// clause; dataConexio is left unchanged.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> UpdateUsuario(APP_MivaRia.Clases.Cls_Usuario Usuario)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                string sConsulta = "UPDATE Cls_Usuario SET Token = \"" + EscapaSQL(Usuario.Token) + "\", " +
                "  UsuarioCod = \"" + EscapaSQL(Usuario.UsuarioCod) + "\", " +
                "  UsuarioDesc = \"" + EscapaSQL(Usuario.UsuarioDesc) + "\", " +
                "  UCS = \"" + EscapaSQL(Usuario.UCS) + "\", " +
                "  TCSDesc =  \"" + EscapaSQL(Usuario.TCSDesc) + "\", " +
                "  Idioma = \"" + EscapaSQL(Usuario.Idioma) + "\", " +
                "  EstadoConexion = \"" + Usuario.EstadoConexion.ToString() + "\"";
                await conexionBBDD.ExecutaQuerrySinRetorno(sConsulta);
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -702;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }


        /// <summary>
        /// Saves a batch of answered items of one chapter and adjusts the pending and incident
        /// counters. Direct types update Cls_Item rows in place, multi types insert new instances
        /// into Cls_Item, and PAUS_INCICENTS without bCierreStandBy stages rows in Cls_ItemStandBy.
        /// Wherever the first item is read the list must not be empty, and every item is assumed to
        /// share its plan and chapter.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> UpdateItems(IList<Cls_Item> lListaItems, int iTipoCap, string colaborador, int iFase, string sDescLin, bool bCierreStandBy)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            string sConsulta = "";
            int numliniesmodificades = 0;
            int numitemsIncidencia = 0;
            int numItemsModificats = 0;
            List<Cls_ItemStandBy> lMultiId = null;
            List<Cls_Item> lItemsMulti = null;
            int iMultiId = 0;
            int iCountSeg = 0;
            DateTime dTimeItem;
            string sTipoTarea = "";

            try
            {

                // A new instance number is needed only when rows will be inserted into Cls_Item:
                // for the two multi masterplanning types and for PAUS_INCICENTS when closing a
                // stand-by.
                if (iTipoCap == (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALCONGELADOS || iTipoCap == (int)E_TipoCapitulo.MASTERPLANNING_CONTROLTEMPERATURAS2HORAS || (iTipoCap == (int)E_TipoCapitulo.PAUS_INCICENTS && bCierreStandBy))
                {
                    // Reads the highest Multi_Id on the first item's plan, chapter and line;
                    // IFNULL turns an empty match into 0.
                    sConsulta = "SELECT IFNULL(MAX(Multi_Id),0) AS Multi_Id FROM Cls_Item " +
                        "WHERE Pla_Cod = '" + EscapaSQL(lListaItems[0].Pla_Cod, "'") + "' AND " +
                        " Cap_Cod = '" + EscapaSQL(lListaItems[0].Cap_Cod, "'") + "' AND " +
                        " Linea = " + lListaItems[0].Linea;
                    lItemsMulti = await conexionBBDD.DevuelveNumeroSQLItem(sConsulta);
                    iMultiId = lItemsMulti[0].Multi_Id;
                    // Base rows carry Multi_Id -1, so a line with only base rows gives 1, a line
                    // with no rows gives 0 + 1 = 1, and a line whose highest instance is 3 gives
                    // 4.
                    if (iMultiId == -1)
                    {
                        iMultiId = 1;
                    }
                    else
                    {
                        iMultiId = iMultiId + 1;
                    }
                }

                foreach (Cls_Item item in lListaItems)
                {
                    // iCountSeg gives each row of the batch its own timestamp: with three items
                    // the rows are stamped now+1s, now+2s and now+3s.
                    iCountSeg = iCountSeg + 1;
                    // Direct path for every type except PAUS_INCICENTS, which takes it only when
                    // closing a stand-by; otherwise the row is staged in Cls_ItemStandBy below.
                    if (iTipoCap != (int)E_TipoCapitulo.PAUS_INCICENTS || bCierreStandBy)
                    {
                        // Any item carrying an incident is marked open, O, before it is written.
                        if (item.Incidencia_Tipo != -1)
                        {
                            item.Incidencia_Estado = "O";
                        }
                        // A non-empty Colaborador on an item replaces the colaborador parameter
                        // for this item and for every later item of the batch, because the
                        // parameter variable itself is reassigned.
                        if (item.Colaborador != "")
                        {
                            colaborador = item.Colaborador;
                        }
                        // Multi types append a full new row; the values are positional, so their
                        // order must follow the column order of Cls_Item. The iMultiId computed
                        // above replaces the item's own Multi_Id, and the offset timestamp goes in
                        // the third position.
                        if (iTipoCap == (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALCONGELADOS || iTipoCap == (int)E_TipoCapitulo.MASTERPLANNING_CONTROLTEMPERATURAS2HORAS || iTipoCap == (int)E_TipoCapitulo.PAUS_INCICENTS)
                        {
                            dTimeItem = DateTime.Now.AddSeconds(iCountSeg);
                            sConsulta =
                            "INSERT INTO Cls_Item VALUES(\"" + EscapaSQL(item.Pla_Cod) + "\",\"" +
                                EscapaSQL(item.Cap_Cod) + "\" , \"" +
                                dTimeItem.ToString(Variables.formatofechahora) + "\" ,\"" +
                                item.Apartat_Cod.ToString() + "\",\"" +
                                item.Linea.ToString() + "\",\"" +
                                item.Item_Cod.ToString() + "\",\"" +
                                EscapaSQL(item.Valor) + "\",\"" +
                                item.Ordre.ToString() + "\",\"" +
                                EscapaSQL(item.ValorContingut) + "\",\"" +
                                EscapaSQL(item.ProximaFecha) + "\",\"" +
                                EscapaSQL(item.IO) + "\",\"" +
                                EscapaSQL(item.Tipo) + "\",\"" +
                                item.MinValue.ToString() + "\",\"" +
                                item.MaxValue.ToString() + "\",\"" +
                                EscapaSQL(item.UserValue) + "\",\"" +
                                item.Key.ToString() + "\",\"" +
                                item.Sgc_Cod.ToString() + "\",\"" +
                                EscapaSQL(item.AcCorrectoras) + "\",\"" +
                                item.Cap_Consulta.ToString() + "\",\"" +
                                item.Lin_Consulta.ToString() + "\",\"" +
                                iMultiId.ToString() + "\",\"" +
                                EscapaSQL(item.sImagen) + "\",\"" +
                                EscapaSQL(item.sOperacion) + "\",\"" +
                                item.iNumPaso.ToString() + "\",\"" +
                                EscapaSQL(item.TituloItem) + "\",\"" +
                                EscapaSQL(colaborador) + "\",\"" +
                                item.Incidencia_Tipo.ToString() + "\",\"" +
                                item.Incidencia_Accion.ToString() + "\",\"" +
                                EscapaSQL(item.Incidencia_Comentario) + "\",\"" +
                                EscapaSQL(item.Incidencia_ObsFinales) + "\",\"" +
                                EscapaSQL(item.Incidencia_FechaCierre) + "\",\"" +
                                EscapaSQL(item.Incidencia_Estado) + "\")";
                        }
                        else
                        {
                            // Other types overwrite the answer and incident fields of the existing
                            // row matched by its five keys, restamp FechaAlta with the offset time
                            // and record the current user as UserValue.
                            dTimeItem = DateTime.Now.AddSeconds(iCountSeg);
                            sConsulta =
                                "UPDATE Cls_Item SET " +
                                "ValorContingut = \"" + EscapaSQL(item.ValorContingut) + "\" " +
                                ", Incidencia_Tipo = " + item.Incidencia_Tipo.ToString() + " " +
                                ", Incidencia_Accion = " + item.Incidencia_Accion.ToString() + " " +
                                ", Incidencia_Comentario = \"" + EscapaSQL(item.Incidencia_Comentario) + "\" " +
                                ", Incidencia_Estado = \"" + EscapaSQL(item.Incidencia_Estado) + "\" " +
                                ", FechaAlta = \"" + dTimeItem.ToString(Variables.formatofechahora) + "\" " +
                                " , sImagen = \"" + EscapaSQL(item.sImagen) + "\" " +
                                ", Colaborador = \"" + EscapaSQL(colaborador) + "\" " +
                                ", UserValue = \"" + EscapaSQL(Variables.cUsuario.UsuarioCod) + "\" " +
                                "WHERE Pla_cod = \"" + EscapaSQL(item.Pla_Cod) + "\"" +
                                " AND Cap_Cod = \"" + EscapaSQL(item.Cap_Cod) + "\"" +
                                " AND Apartat_Cod = " + item.Apartat_Cod.ToString() +
                                " AND Linea = " + item.Linea.ToString() +
                                " AND Item_Cod = " + item.Item_Cod.ToString();
                        }
                    }
                    else
                    {                        
                        // Staging keeps an item's existing Multi_Id; otherwise the next number is
                        // taken once per call from the highest iMultiId in the whole
                        // Cls_ItemStandBy table and reused by later items.
                        if (item.Multi_Id != -1)
                        {
                            iMultiId = item.Multi_Id;
                        }
                        else
                        {
                            if (lMultiId == null)
                            {
                                sConsulta = "SELECT IFNULL(MAX(iMultiId),0) AS iMultiId FROM Cls_ItemStandBy ";
                                lMultiId = await conexionBBDD.DevuelveNumeroSQL(sConsulta);
                                iMultiId = lMultiId[0].iMultiId + 1;
                            }
                        }
                        dTimeItem = DateTime.Now.AddSeconds(iCountSeg);
                        // Staged rows record iFase as the step, the line description, the current
                        // user and colaborador, and end with TipoModificacion A, which
                        // BorraItemStandBy later switches to B.
                        sConsulta = "INSERT INTO Cls_ItemStandBy VALUES(\"" + EscapaSQL(item.Pla_Cod) + "\",\"" +
                            EscapaSQL(item.Cap_Cod) + "\" , \"" +
                            dTimeItem.ToString(Variables.formatofechahora) + "\" ,\"" +
                            item.Apartat_Cod.ToString() + "\",\"" +
                            item.Linea.ToString() + "\",\"" +
                            item.Item_Cod.ToString() + "\",\"" +
                            iMultiId.ToString() + "\",\"" +
                            iFase.ToString() + "\" , \"" +
                            dTimeItem.ToString(Variables.formatofechahora) + "\" ,\"" +
                            EscapaSQL(item.ValorContingut) + "\",\"" +
                            EscapaSQL(Variables.cUsuario.UsuarioCod) + "\"";
                
                        if (item.Incidencia_Tipo != -1)
                        {
                            sConsulta += ",\"" + item.Incidencia_Tipo.ToString() + "\"";
                        }
                        else
                        {
                            sConsulta += ",\"-1\"";
                        }
                        // This later timestamp is taken again without the per-row offset.
                        dTimeItem = DateTime.Now;
                        sConsulta += ",\"" +
                            item.Key.ToString() + "\",\"" +
                            EscapaSQL(item.ValorContingut) + "\",\"" +
                            EscapaSQL(item.Tipo) + "\",\"" +
                            item.Incidencia_Tipo.ToString() + "\",\"" +
                            item.Incidencia_Accion.ToString() + "\",\"" +
                            EscapaSQL(item.Incidencia_Comentario) + "\",\"" +
                            EscapaSQL(item.sImagen) + "\",\"" +
                            EscapaSQL(sDescLin) + "\" , \"" +
                            dTimeItem.ToString(Variables.formatofechahora) + "\" ,\"" +
                            EscapaSQL(colaborador) + "\",'A')";
                    }

                    // ExecutaQuerrySinRetorno's return is summed as the count of affected rows,
                    // which the check after the loop compares with the batch size.
                    numliniesmodificades = numliniesmodificades + await conexionBBDD.ExecutaQuerrySinRetorno(sConsulta);

                    // Every item with an incident adds one to the incident counters, whichever
                    // path stored it.
                    if (item.Incidencia_Tipo != -1)
                    {
                        numitemsIncidencia = numitemsIncidencia +1;
                    }
                }

                // Decides how many pending items to subtract from NumItems and which task type's
                // plan row to update. MASTERPLANNING keeps 0, so only its incidents are counted;
                // types outside the switch keep 0 and an empty task type.
                switch (iTipoCap)
                {
                    case (int)E_TipoCapitulo.MASTERPLANNING:
                        sTipoTarea = "HOY";
                        break;
                    case (int)E_TipoCapitulo.MASTERPLANNING_INSPECCIONSENSORIAL:
                    case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALREFRIGERADOS:
                        numItemsModificats = numliniesmodificades;
                        sTipoTarea = "HOY";
                        break;
                    case (int)E_TipoCapitulo.PERIODICOS:
                        // Updated rows are halved by integer division: four updated rows subtract
                        // two pending items, and five also subtract two.
                        numItemsModificats = numliniesmodificades / 2;
                        sTipoTarea = "HOY";
                        break;
                    case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALCONGELADOS:
                    case (int)E_TipoCapitulo.MASTERPLANNING_CONTROLTEMPERATURAS2HORAS:
                        numItemsModificats = 0;
                        sTipoTarea = "ESPORADICAS";
                        break;
                    case (int)E_TipoCapitulo.PERIODICOS_MULTIVALOR:
                        // A multivalue save subtracts exactly one pending item whatever the row
                        // count.
                        numItemsModificats = 1;
                        sTipoTarea = "HOY";
                        break;
                    case (int)E_TipoCapitulo.PAUS_INCICENTS:
                        // A first-step stand-by sets -1, so NumItems - (-1) adds one pending
                        // entry, which BorraItemStandBy subtracts when the entry is retired;
                        // closing or a later step changes nothing.
                        if (bCierreStandBy || iFase > 1)
                        {
                            numItemsModificats = 0;
                        }
                        else
                        {
                            numItemsModificats = -1;
                        }
                        sTipoTarea = "ESPORADICAS";
                        break;
                }
                
                // The counters are touched only when there is something to add or subtract.
                if (numItemsModificats != 0 || numitemsIncidencia != 0)
                {
                    // The parentheses keep the expression valid when numItemsModificats is
                    // negative; the chapter row is matched by the first item's plan and chapter.
                    sConsulta = "UPDATE Cls_TareasCapitulos " +
                    "SET NumItems = NumItems - (" + numItemsModificats.ToString() + ") , " +
                    " NumIncidencias = NumIncidencias +" + numitemsIncidencia.ToString() +
                    " WHERE Pla_cod = \"" + EscapaSQL(lListaItems[0].Pla_Cod) + "\" AND Cap_Cod = \"" + EscapaSQL(lListaItems[0].Cap_Cod) + "\"";
                    
                    await conexionBBDD.ExecutaQuerrySinRetorno(sConsulta);
                    // The plan row is matched by plan and sTipoTarea, so with an empty task type
                    // no plan row changes.
                    sConsulta = "UPDATE Cls_TareasPlanes " +
                    "SET NumItems = NumItems - (" + numItemsModificats.ToString() + ") , " +
                    " NumIncidencias = NumIncidencias+" + numitemsIncidencia.ToString()+
                    " WHERE Pla_cod = \"" + EscapaSQL(lListaItems[0].Pla_Cod) + "\"" +
                    " AND TipoTarea = \"" + sTipoTarea + "\"";
                    await conexionBBDD.ExecutaQuerrySinRetorno(sConsulta);
                }
                // Any shortfall in affected rows gives -706 with a fixed description; the counters
                // above have already been updated by then.
                if (numliniesmodificades != lListaItems.Count)
                {
                    cRet.RESP_Status = -706;
                    cRet.RESP_Desc = "No se han podido guardar todos los registros";
                }
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -705;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Bulk-inserts Infogen rows: a false result from the connection gives -702 with a fixed
        /// description, and an exception gives -702 with the internal-error message.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> InsertaTablaInfogen(IList<Cls_Tabla_Infogen> listaTablaInfogen)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                if (listaTablaInfogen != null)
                {
                    if (!await conexionBBDD.InsertaTablaInfogen(listaTablaInfogen))
                    {
                        cRet.RESP_Status = -702;
                        cRet.RESP_Desc = "Error al insertar la tabla Infogen";
                    }
                }
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -702;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }


        /// <summary>
        /// Returns the Valor of the first Infogen row for the code. With no row the indexing
        /// throws, so an empty string comes back with the exception text in Variables.RESP_Desc;
        /// any other failure gives the same empty string.
        /// </summary>
        public async static Task<string> DevuelveValorInfogen(string sCodigo)
        {
            string sRet = "";
            try
            {
                List<Cls_Tabla_Infogen> lInfogen = await conexionBBDD.DevuelveValorInfogen(sCodigo);
                sRet = lInfogen[0].Valor;
            }
            catch (Exception e)
            {
                Variables.RESP_Desc = e.Message;
            }
            return sRet;
        }


        /// <summary>
        /// Bulk-inserts chapter parameters, reporting a false result and an exception both as -702.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> InsertaTablaValorCapituloTCS(IList<Cls_Parametro_Capitulo_TCS> listaTablaCAPTCS)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                if (listaTablaCAPTCS != null)
                {
                    if (!await conexionBBDD.InsertaValorCapituloParametroTCS(listaTablaCAPTCS))
                    {
                        cRet.RESP_Status = -702;
                        cRet.RESP_Desc = "Error al insertar la tabla ValorCapituloParametroTCS";
                    }
                }
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -702;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Returns the value of one parameter of a plan chapter, or an empty string when no row
        /// matches or the query fails, in which case the exception text goes to
        /// Variables.RESP_Desc.
        /// </summary>
        public async static Task<string> DevuelveValorParametroCapituloTCS(string Plan, string Capitulo, string Parametro)
        {
            string sRet = "";
            try
            {
                IList<Cls_Parametro_Capitulo_TCS> parametrosCapitulo = await conexionBBDD.DevuelveValorCapituloParametroTCS("SELECT * FROM Cls_Parametro_Capitulo_TCS WHERE Pla_Cod =\"" + EscapaSQL(Plan) + "\" AND Cap_Cod = \"" + EscapaSQL(Capitulo) + "\" AND Param_Cod = \"" + EscapaSQL(Parametro) + "\"");
                if(parametrosCapitulo.Count > 0)
                {
                    sRet = parametrosCapitulo[0].Param_Valor;
                }
                
            }
            catch (Exception e)
            {
                Variables.RESP_Desc = e.Message;
            }
            return sRet;
        }


        /// <summary>
        /// Bulk-inserts general help entries with the same -702 reporting as InsertaTablaInfogen.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> InsertaAyudaGeneral(IList<Cls_StrCodigo_Descripcion> listaAyudaGen)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                if (listaAyudaGen != null)
                {
                    if (!await conexionBBDD.InsertaAyudaGeneral(listaAyudaGen))
                    {
                        cRet.RESP_Status = -702;
                        cRet.RESP_Desc = "Error al insertar la tabla Ayuda General";
                    }
                }
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -702;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Loads every general help entry into Variables.lAyudaGeneral; failures give -702.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> DevuelveAyudaGen()
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                Variables.lAyudaGeneral = await conexionBBDD.DevuelveAyudaGeneral();
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -702;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }
        /// <summary>
        /// Bulk-inserts selector lists; a false result or an exception gives -702.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> InsertaListas(IList<Cls_Listas_SQLite> listaListas)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                if (listaListas != null)
                {
                    if (!await conexionBBDD.InsertaListas(listaListas))
                    {
                        cRet.RESP_Status = -702;
                        cRet.RESP_Desc = "Error al insertar Listas";
                    }
                }
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -702;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Bulk-inserts the last-step rows that DevuelveUltimaFaseStandBy reads; a false result or
        /// an exception gives -702.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> InsertaStandByUltimasFases(IList<Cls_StandByUltimasFases> listaStandByUltimasFases)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                if (listaStandByUltimasFases != null)
                {
                    if (!await conexionBBDD.InsertaStandByUltimasFases(listaStandByUltimasFases))
                    {
                        cRet.RESP_Status = -702;
                        cRet.RESP_Desc = "Error al insertar StandBy - Últimas Fases";
                    }
                }
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -702;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Fills Variables.lListaSel with the Valor of every list row of one sgc_cod.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> DevuelveLista(string sgc_cod)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                string sConsulta = "SELECT * FROM Cls_Listas_SQLite WHERE sgc_cod =\"" + EscapaSQL(sgc_cod) + "\"";
                IList<Cls_Listas_SQLite> lListaSelector = await conexionBBDD.DevuelveLista(sConsulta);
                // An existing list is cleared and refilled rather than replaced, so any code
                // already holding that list object sees the new contents; if the query throws, the
                // list is left as it was.
                if (Variables.lListaSel == null)
                {
                    Variables.lListaSel = new List<string>();
                }else
                {
                    Variables.lListaSel.Clear();
                }
                foreach(Cls_Listas_SQLite cListaSel in lListaSelector)
                {
                    Variables.lListaSel.Add(cListaSel.Valor);
                }
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -703;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }
        /// <summary>
        /// Returns Valor2 of the first list row whose Valor matches the product, an empty string
        /// when none matches, and also an empty string on error with the message in
        /// Variables.RESP_Desc.
        /// </summary>
        public async static Task<string> DevuelveProveedor(string sValorProducto)
        {
            string sRet = "";
            try
            {
                string sConsulta = "SELECT * FROM Cls_Listas_SQLite WHERE Valor =\"" + EscapaSQL(sValorProducto) + "\"";
                IList<Cls_Listas_SQLite> lListaSelector = await conexionBBDD.DevuelveLista(sConsulta);
                if(lListaSelector.Count == 0)
                {
                    return "";
                }
                return lListaSelector[0].Valor2;
            }            
            catch (Exception e){
                Variables.RESP_Desc = e.Message;
            }
            return sRet ;
        }

        /// <summary>
        /// Loads every documentation plan into Variables.lDocumentacionPlanes; failures give -703.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> DevuelvePlanesDoc()
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                string sConsulta = "SELECT * FROM Cls_Planes_Doc ";
                Variables.lDocumentacionPlanes = await conexionBBDD.DevuelvePlanesDoc(sConsulta);
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -703;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Bulk-inserts documentation plans; a false result gives -702 and an exception -703.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> InsertaPlanesDoc(IList<Cls_Planes_Doc> listaPlanes)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                if (listaPlanes != null)
                {
                    if (!await conexionBBDD.InsertaPlanesDoc(listaPlanes))
                    {
                        cRet.RESP_Status = -702;
                        cRet.RESP_Desc = "Error al insertar Planes";
                    }
                }
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -703;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Bulk-inserts documentation chapters with the same status codes as InsertaPlanesDoc.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> InsertaCapitulosDoc(IList<Cls_Capitulo_Documentacion> listaCapitulos)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                if (listaCapitulos != null)
                {
                    if (!await conexionBBDD.InsertaCapitulosDoc(listaCapitulos))
                    {
                        cRet.RESP_Status = -702;
                        cRet.RESP_Desc = "Error al insertar Planes";
                    }
                }
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -703;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Loads the documentation chapters of one plan into Variables.lDocumentacionCapitulos.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> DevuelveCapsDoc(string sPlan)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                string sConsulta = "SELECT * FROM Cls_Capitulo_Documentacion WHERE Pla_Cod = \"" + EscapaSQL(sPlan) +"\"";
                Variables.lDocumentacionCapitulos = await conexionBBDD.DevuelveCapitulosDoc(sConsulta);
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -703;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Inserts documentation headers and then values; a null argument is skipped and reported
        /// as success.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> InsertaItemsDocumentacion(Cls_Cabeceras_Valores_Documentacion oDocumentacion)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            bool bCorrecto = true;
            try
            {
                if (oDocumentacion != null)
                {
                    if (oDocumentacion.ListaCabeceras != null)
                    {
                        bCorrecto = await conexionBBDD.InsertaCabecerasDocumentacin(oDocumentacion.ListaCabeceras);
                    }
                    // Values are inserted only when the header insert succeeded or there were no
                    // headers, so a failed header insert leaves the values out and gives -702.
                    if (bCorrecto && oDocumentacion.ListaValores != null)
                    {
                        bCorrecto = await conexionBBDD.InsertaValoresDocumentacin(oDocumentacion.ListaValores);
                    }
                    if (!bCorrecto)
                    {
                        cRet.RESP_Status = -702;
                        cRet.RESP_Desc = "Error al insertar Documentacion";
                    }
                }
            }
            catch (Exception e)
            {
                bCorrecto = false;
                cRet.RESP_Status = -703;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Replaces both lists of Variables.ItemsDocumentacion for one plan chapter, creating the
        /// container on first use.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> DevuelveItemsDocumentacion(string sPlan, string sCap)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                if (Variables.ItemsDocumentacion == null)
                {
                    Variables.ItemsDocumentacion = new Cls_Cabeceras_Valores_Documentacion();
                }
                string sConsulta = "SELECT * FROM Cls_Cabeceras_Documentacion WHERE Pla_Cod = \"" + EscapaSQL(sPlan) + "\"" + 
                    " AND Cap_Cod = \"" + EscapaSQL(sCap) + "\""+
                    " ORDER BY Apartat_Cod ASC";
                // Headers come ordered by Apartat_Cod while values come in whatever order the
                // database returns; if the second query throws, the new headers stay beside the
                // previous values.
                Variables.ItemsDocumentacion.ListaCabeceras = await conexionBBDD.DevuelveCabecerasDocumentacion(sConsulta);
                sConsulta = "SELECT * FROM Cls_Valores_Documentacion WHERE Pla_Cod = \"" + EscapaSQL(sPlan) + "\"" +
                    " AND Cap_Cod = \"" + EscapaSQL(sCap) + "\"";
                Variables.ItemsDocumentacion.ListaValores = await conexionBBDD.DevuelveValoresDocumentacion(sConsulta);
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -703;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Collects every answered item (non-empty ValorContingut, or an incident only, as the
        /// hidden I/Y items carry) of a chapter type for upload.
        /// Rows are sorted by plan, chapter and line. Multi types add Multi_Id so each recorded
        /// instance stays together, and Item_Cod comes last.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> DevuelveItemsAGuardar(int iTipoCap)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                // The base text ends inside its ORDER BY list, so the code below appends further
                // sort keys: for PAUS_INCICENTS the tail becomes ORDER BY it.Pla_Cod, it.Cap_Cod,
                // it.Linea,it.Multi_Id, it.Item_Cod.
                string consulta = " SELECT DISTINCT it.*" +
                        " FROM Cls_Item  it JOIN Cls_TareasCapitulos tc on it.Cap_Cod = tc.Cap_Cod AND it.Pla_Cod = tc.Pla_Cod" +
                        " WHERE tc.Stc_Cod = " + iTipoCap.ToString() +
                        " AND (NOT ValorContingut = \"\" OR it.Incidencia_Tipo <> -1)  ORDER BY it.Pla_Cod, it.Cap_Cod, it.Linea";
                switch (iTipoCap)
                {
                    case (int)E_TipoCapitulo.MASTERPLANNING:
                    case (int)E_TipoCapitulo.MASTERPLANNING_INSPECCIONSENSORIAL:
                    case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALREFRIGERADOS:
                    case (int)E_TipoCapitulo.PERIODICOS:
                        break;
                    case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALCONGELADOS:
                    case (int)E_TipoCapitulo.MASTERPLANNING_CONTROLTEMPERATURAS2HORAS:
                    case (int)E_TipoCapitulo.PERIODICOS_MULTIVALOR:
                    case (int)E_TipoCapitulo.PAUS_INCICENTS:
                        consulta += ",it.Multi_Id";
                        break;
                }
                consulta += ", it.Item_Cod";
                // Clearing the old list empties any object still referring to it before the field
                // is pointed at the new query result.
                if(Variables.lItemsAGuardar == null) { Variables.lItemsAGuardar = new List<Cls_Item>(); }
                else { Variables.lItemsAGuardar.Clear(); }
                Variables.lItemsAGuardar = await conexionBBDD.DevuelveItemSQL(consulta);

            }
            catch (Exception e)
            {
                cRet.RESP_Status = -703;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Loads every Cls_ItemStandBy row, including rows flagged B by BorraItemStandBy, into
        /// Variables.lItemsStandByAGuardar, grouped by plan, chapter, line and instance with items
        /// and steps in order. Failures report the raw exception text with -704.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> DevuelveItemsStandByAGuardar()
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                string consulta = " SELECT * FROM Cls_ItemStandBy " +
                        " ORDER BY Pla_Cod, Cap_Cod, Linea, iMultiId, Item_Cod, iNumPaso ";
                if (Variables.lItemsStandByAGuardar == null) { Variables.lItemsStandByAGuardar = new List<Cls_ItemStandBy>(); }
                else { Variables.lItemsStandByAGuardar.Clear(); }
                Variables.lItemsStandByAGuardar = await conexionBBDD.DevuelveItemStandBySQL(consulta);

            }
            catch (Exception e)
            {
                cRet.RESP_Status = -704;
                cRet.RESP_Desc = e.Message;
            }
            return cRet;
        }

        /// <summary>
        /// Retires one staged entry: its rows are flagged B rather than deleted, so
        /// DevuelveItemsStandBy stops showing them while DevuelveItemsStandByAGuardar still returns
        /// them.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> BorraItemStandBy(string sPlan, string sCapitulo, int iMultiId, int iLinea)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            try
            {
                string sConsulta = " UPDATE Cls_ItemStandby " +
                    " SET TipoModificacion = 'B' "+
                    " WHERE Pla_Cod = \"" + EscapaSQL(sPlan) + "\" "+
                    " AND Cap_Cod = \"" + EscapaSQL(sCapitulo) + "\" and iMultiId = "+iMultiId.ToString() +
                    " AND Linea = " + iLinea.ToString();
                // Only a successful flag update lowers the pending counters by one, undoing the +1
                // that UpdateItems added for a first step; a false result gives -999.
                if (await conexionBBDD.BorraItemStandBy(sConsulta))
                {
                    //Actualizamos los contadores de los planes y capitulos de esporadìcas
                    sConsulta = "UPDATE Cls_TareasPlanes SET " +
                    "  NumItems = NumItems - 1 " +
                    " WHERE Pla_cod = \"" + EscapaSQL(sPlan) + "\" " +
                    "AND TipoTarea = \"ESPORADICAS\"";
                    await conexionBBDD.ExecutaQuerrySinRetorno(sConsulta);
                    sConsulta = "UPDATE Cls_TareasCapitulos SET " +
                    "  NumItems = NumItems - 1 " +
                    " WHERE Pla_cod = \"" + EscapaSQL(sPlan) + "\" AND Cap_Cod = \"" + EscapaSQL(sCapitulo) + "\"";
                    await conexionBBDD.ExecutaQuerrySinRetorno(sConsulta);
                }
                else
                {
                    cRet.RESP_Status = -999;
                    cRet.RESP_Desc = "Error al borrar ítem StandBy";
                }
            }
            catch (Exception e)
            {
                cRet.RESP_Status = -703;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }

        /// <summary>
        /// Returns the last step stored for a plan chapter, or -1 when no row exists or the query
        /// fails; a failure is not reported anywhere.
        /// </summary>
        public async static Task<int> DevuelveUltimaFaseStandBy(string Plan, string Capitulo)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            List<Cls_StandByUltimasFases> lUltFases = new List<Cls_StandByUltimasFases>();

            int iUltFase = -1;
            try
            {
                string consulta = " select Ult_Fase from Cls_StandByUltimasFases where Pla_Cod = '" + EscapaSQL(Plan, "'") + "' and Cap_Cod = '" + EscapaSQL(Capitulo, "'") + "'";
                lUltFases = await conexionBBDD.DevuelveUltimaFaseStandBySQL(consulta);
                if (lUltFases.Count > 0)
                {
                    iUltFase = lUltFases[0].Ult_Fase;
                }

            }
            catch (Exception e)
            {
                cRet.RESP_Status = -703;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return iUltFase;
        }

        /// <summary>
        /// Closes a staged entry: copies its stand-by rows into Cls_Item as a new instance through
        /// UpdateItems, then retires the staged rows through BorraItemStandBy.
        /// </summary>
        public async static Task<Cls_RetornoString_SQLite> PasarStandByAValoresMulti(string Plan, string Capitulo, int Multi_Id, int Sppi_lin, string DescLin)
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            List<Cls_ItemStandBy> lSBItems = new List<Cls_ItemStandBy>();
            List<Cls_Item> lItemsAGuardar = new List<Cls_Item>();
            try
            {
                //Se obtienen los multivalor para un plan, capitulo, multi_id, linea
                string consulta = " SELECT * FROM Cls_ItemStandBy " +
                    " WHERE Pla_Cod = '" + EscapaSQL(Plan, "'") + "'" +
                    " AND Cap_Cod = '" + EscapaSQL(Capitulo, "'") + "'" +
                    " AND iMultiId = "+Multi_Id.ToString()+
                    " AND Linea = "+Sppi_lin.ToString()+
                    " ORDER BY Data DESC ";
                // The query has no TipoModificacion condition, so rows already flagged B are
                // copied too; rows come newest first.
                lSBItems = await conexionBBDD.DevuelveItemStandBySQL(consulta);
                if (lSBItems.Count > 0) {
                    Cls_Item item;
                    foreach (Cls_ItemStandBy sbItem in lSBItems) {
                        // Valor and ValorContingut are taken crosswise from the stand-by row, and
                        // every copied item is marked open, O.
                        item = new Cls_Item
                        {
                            Pla_Cod = sbItem.Pla_Cod,
                            Cap_Cod = sbItem.Cap_Cod,
                            FechaAlta = sbItem.FechaAlta,
                            Apartat_Cod = sbItem.Apartat_Cod,
                            Linea = sbItem.Linea,
                            Item_Cod = sbItem.Item_Cod,
                            Valor = sbItem.ValorContingut,
                            ValorContingut = sbItem.Valor,
                            Tipo = sbItem.Tipo,
                            UserValue = sbItem.UserValue,
                            Key = sbItem.Key,
                            Multi_Id = sbItem.iMultiId,
                            iNumPaso = sbItem.iNumPaso,
                            TituloItem = sbItem.TituloItem,
                            Colaborador = sbItem.Colaborador,
                            Incidencia_Tipo = sbItem.Incidencia_Tipo,
                            Incidencia_Accion = sbItem.Incidencia_Accion,
                            Incidencia_Comentario = sbItem.Incidencia_Comentario,
                            Incidencia_Estado = "O",
                            sImagen = sbItem.sImagen
                        };
                        lItemsAGuardar.Add(item);item = null;
                    }
                }
                if (lItemsAGuardar.Count > 0) { 
                    // bCierreStandBy true sends every item down the Cls_Item insert path with a
                    // fresh Multi_Id from Cls_Item and makes the NumItems change zero; iFase -1 is
                    // not read on that path, and the empty colaborador lets each item's own
                    // Colaborador apply.
                    cRet = await UpdateItems(lItemsAGuardar, (int)E_TipoCapitulo.PAUS_INCICENTS, "", -1, DescLin, true);
                    if (cRet.RESP_Status == 0) {
                        // Staged rows are retired only when UpdateItems reports status 0, so a
                        // partial save with -706 keeps them staged; with no staged rows neither
                        // call runs and the default result is returned.
                        cRet = await BorraItemStandBy(Plan, Capitulo, Multi_Id, Sppi_lin);
                    }
                }

            }
            catch (Exception e)
            {
                cRet.RESP_Status = -703;
                cRet.RESP_Desc = Utils.Mensaje("E_ErrorInternoSQLITE");
            }
            return cRet;
        }
    }
}
