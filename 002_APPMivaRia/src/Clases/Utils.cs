/*
 * Static helpers for the rest of the app, grouped into a few jobs.
 * LlamarWS_Cls_Retorno_CAMPO_STRING posts a form body to the web service and reads RESP_Status,
 * RESP_Desc and Valor out of the XML reply. About fifty wrappers build that body with the session
 * token and pick, by Variables.Conexion, between the service and the local SQLite store. Service
 * data travels as gzip-compressed JSON in Base64 (Comprime_JSON / Descomprime_JSON), is unpacked
 * into static fields of Variables, and each call also leaves its status and description in
 * Variables.RESP_Status / RESP_Desc, which GestionaError and the SQLITE* steps read afterwards.
 * PassarOffline chains downloads into SQLite over one open connection, and PassarOnline uploads
 * the stored items back; the rest covers popups awaited through a TaskCompletionSource, the text
 * dictionary behind Mensaje, item checks before saving, and builders for the form controls.
 */
using System;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net.Http;
using Rg.Plugins.Popup.Services;
using APP_MivaRia.Clases.ConexionSqlite;
using ElementosSQLite = APP_MivaRia.Clases.ConexionSqlite.ElementosSQLite;


namespace APP_MivaRia.Clases
{
    /// <summary>
    /// Every member is static and the class keeps no fields of its own; all state it reads or
    /// writes lives in Variables, so calls affect one another only through those shared fields.
    /// </summary>
    public class Utils
    {
        #region Comunicacion Web Service
        /// <summary>
        /// Never returns null: the result object carries RESP_Status, RESP_Desc and Valor. Status
        /// is whatever the service reports when HTTP succeeds, -998 when the HTTP status is not a
        /// success, and -999 when anything inside the try throws, which covers a failed connection
        /// and also a RESP_Status text that Convert.ToInt32 cannot read. Nothing in Variables is
        /// written here; each caller copies RESP_* itself, which is why some callers can choose to
        /// keep or append earlier messages.
        /// </summary>
        public static async Task<Cls_Retorno_CAMPO_STRING> LlamarWS_Cls_Retorno_CAMPO_STRING(string metodo, string parametros)
        {
            // Starts empty and is filled field by field, so on the -998 and -999 paths Valor keeps
            // the object's initial value.
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING(); //Variable que tendra el retorno de la funcion.

            try
            {

                var client = new HttpClient(); //Objeto HttpClient.
                // A new client per call. PostAsync resolves the relative method name against this
                // base with normal URI rules, so with a base address ending in a slash, a method
                // such as WS_LOGIN becomes the last path segment after it.
                client.BaseAddress = new Uri(Variables.URLWS); // Establecemos la dirección del cliente.

                // The body is sent exactly as passed. Callers build 'key=value&key=value'
                // themselves, so any value that may hold '&', '=', '+' or '%' has to be
                // URL-encoded by the caller, as IniciaSesion and the ListaItems parameters do.
                StringContent queryString = new StringContent(parametros, Encoding.UTF8, "application/x-www-form-urlencoded"); //Creamos el Content enviando los parametros.
                // The method name is both the path segment and the only thing that tells the
                // service which operation to run; the same client sends every wrapper's request.
                HttpResponseMessage response = await client.PostAsync(metodo, queryString);// Realizamos la llamada metodo (Mediante POST) llamada async.
                
                // IsSuccessStatusCode is true only for 2xx answers; a 500 or 404 skips body
                // parsing entirely and goes to the -998 branch.
                if (response.IsSuccessStatusCode)
                {
                    // The whole body is read as text and searched with plain string matching by
                    // DevuelveValorXML, so element order in the reply does not matter, but each
                    // tag is expected at most once.
                    string xmlResponseString = await response.Content.ReadAsStringAsync(); // Recogemos la respuesta del servidor como un string.

                    // Miramos el codigo 
                    cRet.RESP_Status = Convert.ToInt32(DevuelveValorXML(xmlResponseString, "RESP_Status"));

                    // Miramos la descripcion
                    cRet.RESP_Desc = DevuelveValorXML(xmlResponseString, "RESP_Desc"); 

                    // An empty Valor can arrive as a self-closing '<Valor />'. That form has no
                    // '</Valor>' closing tag for DevuelveValorXML to locate, so it is mapped to an
                    // empty string here before the generic lookup is tried.
                    if (xmlResponseString.Contains("<Valor />"))
                    {
                        cRet.Valor = "";
                    }
                    else
                    {
                        // Miramos el retorno del Metodo
                        cRet.Valor = DevuelveValorXML(xmlResponseString, "Valor");
                    }
                }
                else
                {
                    // -998 tells a reachable service that answered with an HTTP error apart from
                    // -999, where no usable answer came back. The description ends with 'INFO:'
                    // and the HTTP reason phrase, for example 'INFO:Not Found' for a 404.
                    cRet.RESP_Status = -998; // La respuesta del Web Service no es correcta.
                    cRet.RESP_Desc = Mensaje("E_ErrorWebService") + "INFO:" + response.ReasonPhrase;
                }
                // Disposed only after the body has been read, because ReadAsStringAsync needs the
                // response content still open.
                response.Dispose();
                client.Dispose();
            }
            catch(Exception e)
            {
                // -999 is the code SQLITEONLINEGuardaitems treats as a lost connection: on it the
                // upload stops and the remaining chapter types are not sent.
                cRet.RESP_Status = -999; // No se ha podido conectar con el Web Service.
                cRet.RESP_Desc = Mensaje("E_ErrorConexion");
            }

            // Reached on every path, since both failure branches only set fields on cRet instead
            // of returning early.
            return cRet;
        }
        #endregion
        #region Funciones Varias
        /// <summary>
        /// Plain text search, not an XML parser: it returns what lies between the first
        /// '&lt;Tag&gt;' and the first '&lt;/Tag&gt;'. Example with
        /// '&lt;a&gt;&lt;RESP_Status&gt;0&lt;/RESP_Status&gt;&lt;/a&gt;' and tag RESP_Status: the
        /// start tag is found at index 3 and is 13 characters long, so the value starts at 16; the
        /// end tag begins at 17, giving a length of 1 and the result '0'. A start tag written with
        /// attributes does not match the bare '&lt;Tag&gt;' form.
        /// </summary>
        public static string DevuelveValorXML(string XML, string NombreEtiqueta)
        {
            //variables auxiliares para los textos
            try
            {
                // Both markers are built from the name alone, so the match is case-sensitive and
                // exact.
                string ValorIni = "<" + NombreEtiqueta + ">";
                string ValorFin = "</" + NombreEtiqueta + ">";
                //Buscamos los textos auxiliares en el XML Final 
                XML = XML.Substring(XML.IndexOf(ValorIni) + ValorIni.Length, XML.IndexOf(ValorFin) - (XML.IndexOf(ValorIni) + ValorIni.Length));
            }
            catch(Exception e) { XML = e.Message; }
            // When Substring throws, XML has been replaced by the exception's message, so the
            // caller gets that text in place of a value. In LlamarWS_Cls_Retorno_CAMPO_STRING a
            // message in place of RESP_Status then fails Convert.ToInt32 and the whole call ends
            // as -999.
            return XML;
        }
        #endregion
        #region ZIP - UNZIP - JSON
        /// <summary>
        /// Copy an input stream to an output stream.
        /// </summary>
        /// <param name="src">The input stream to read from.</param>
        /// <param name="dest">The output stream to write to.</param>
        public static void CopyTo(System.IO.Stream src, System.IO.Stream dest)
        {
            // Fixed 4096-byte buffer reused for every block, so memory use does not grow with the
            // stream length.
            byte[] bytes = new byte[4096];

            int cnt;

            // Read returns 0 only at the end of src. Each pass writes exactly the count just read,
            // so a 10000-byte source held in memory is copied as 4096, 4096 and 1808 bytes.
            // Neither stream is rewound, flushed or closed here; that is left to the callers'
            // using blocks.
            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        /// <summary>
        /// Turns text into gzip bytes: UTF-8 encoding first, then compression. Used only through
        /// Comprime_JSON in this class.
        /// </summary>
        public static byte[] Zip(string str)
        {
            var bytes = Encoding.UTF8.GetBytes(str);

            using (var msi = new System.IO.MemoryStream(bytes))
            using (var mso = new System.IO.MemoryStream())
            {
                // The gzip stream has to be disposed before ToArray is called, because disposing
                // it writes the final compressed block and the gzip trailer into mso. Disposing it
                // also closes mso, and MemoryStream.ToArray still returns the written bytes after
                // the stream is closed.
                using (var gs = new System.IO.Compression.GZipStream(mso, System.IO.Compression.CompressionMode.Compress))
                {
                    CopyTo(msi, gs);
                }

                // Called after the inner using has closed, so the returned array holds the
                // complete gzip stream including its trailer.
                return mso.ToArray();
            }
        }

        /// <summary>
        /// Reverse of Zip: bytes must be one complete gzip stream whose content is UTF-8 text.
        /// Invalid data raises an exception from GZipStream, which is not caught here.
        /// </summary>
        public static string Unzip(byte[] bytes)
        {
            using (var msi = new System.IO.MemoryStream(bytes))
            using (var mso = new System.IO.MemoryStream())
            {
                // Decompression reads from msi and CopyTo pulls data until the gzip stream reports
                // its end.
                using (var gs = new System.IO.Compression.GZipStream(msi, System.IO.Compression.CompressionMode.Decompress))
                {
                    CopyTo(gs, mso);
                }

                // Decoded as UTF-8 to match Zip; text packed with another encoding would come back
                // altered.
                return Encoding.UTF8.GetString(mso.ToArray());
            }
        }

        /// <summary>
        /// Packs a JSON string as Base64 of its gzip bytes, the format every ListaItems and
        /// Incidencia parameter in this file is sent in and that Descomprime_JSON reverses. Because
        /// Base64 may contain '+', '/' and '=', callers URL-encode the result before putting it in
        /// a form body.
        /// </summary>
        public static string Comprime_JSON(string sJSON)
        {
            string sRet = "";
            byte[] CompressedBytes = null;
            try
            {
                CompressedBytes = Utils.Zip(sJSON);
                sRet = Convert.ToBase64String(CompressedBytes);
            }
            catch (Exception e)
            {
                // Any failure yields an empty string rather than an exception, so a caller would
                // post an empty ListaItems instead of stopping.
                sRet = "";
            }
            return sRet;
        }

        /// <summary>
        /// Inverse of Comprime_JSON, applied to the Valor of nearly every successful Carga* call.
        /// There is no catch here: text that is not Base64 makes Convert.FromBase64String throw
        /// FormatException, and bad gzip data throws from Unzip, both reaching the caller.
        /// </summary>
        public static string Descomprime_JSON (string sJSON)
        {
            byte[] CompressedBytes = Convert.FromBase64String(sJSON);
            return Utils.Unzip(CompressedBytes);
        }
        #endregion
        #region Funciones generales 
        /// <summary>
        /// Shows the outcome of the most recent service call. It reads Variables.RESP_Status and
        /// RESP_Desc rather than taking them as arguments, so it has to run right after the call
        /// that set them. Being async void, the caller cannot await it and carries on while the
        /// alert is still on screen.
        /// </summary>
        public static async void GestionaError (string stringError)
        {
            // An expired token ends the session: after the user acknowledges the alert, the shared
            // navigation stack is popped back to its root page.
            if (Variables.RESP_Status == Variables.ErrorTokenCaducado)
            {
                await Application.Current.MainPage.DisplayAlert(Mensaje("E_SesionCaducada"), Mensaje("T_ContinuaTrabajando"), Mensaje("T_OK"));
                await Variables.Navegacion.PopToRootAsync();
            }
            else
            {
                // stringError becomes the alert title and RESP_Desc the message body; an empty
                // title falls back to the generic E_ErrorDatosWs text.
                if (stringError == "") { stringError = Mensaje("E_ErrorDatosWs"); }
                await Application.Current.MainPage.DisplayAlert(stringError, Variables.RESP_Desc, Mensaje("T_OK"));
            }
        }
        #endregion
       
        #region llamadas a metodos del WS para carga de formularios (planes/capitulos)
        /// <summary>
        /// Logs in with the service credentials held in Variables plus the three values the user
        /// typed. On status 0 it replaces Variables.cUsuario with the user sent back as plain
        /// (uncompressed) JSON in Valor and then fills in the code, UCS and UCSTCS fields locally.
        /// Every later Token-based call depends on the token stored here, and Variables.RESP_* hold
        /// the outcome for GestionaError either way.
        /// </summary>
        public static async Task<bool> IniciaSesion(string UcsTcsAPP, string UserAPP, string PassAPP)
        {
            bool bRet = false;
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

            string metodo = "WS_LOGIN"; // La llamada 
            // The service credentials go first, then the values the user typed, URL-encoded so
            // that '&', '+', '=' or '%' reach the service as typed.
            string strParam = "UserWS=" + Variables.UserWS;
            strParam = strParam + "&PassWS=" + Variables.PassWS;
            strParam = strParam + "&UcsTcsAPP=" + System.Web.HttpUtility.UrlEncode(UcsTcsAPP);
            strParam = strParam + "&UserAPP=" + System.Web.HttpUtility.UrlEncode(UserAPP);
            strParam = strParam + "&PassAPP=" + System.Web.HttpUtility.UrlEncode(PassAPP);
            cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);

            // Copied before the status check so a failed login leaves its reason where
            // GestionaError reads it.
            Variables.RESP_Status = cRet.RESP_Status;
            Variables.RESP_Desc = cRet.RESP_Desc;
            if (cRet.RESP_Status == 0)
            {
                bRet = true;
                // Valor here is plain JSON, unlike most other calls in this file, which go through
                // Descomprime_JSON first.
                Variables.cUsuario = Newtonsoft.Json.JsonConvert.DeserializeObject<Cls_Usuario>(cRet.Valor);
                Variables.cUsuario.UsuarioCod = UserAPP;
                // UCS is the text before the first '-': '12-3' gives '12', and a value without any
                // '-' is kept whole because Split then returns a single element.
                Variables.cUsuario.UCS = UcsTcsAPP.Split('-')[0];
                Variables.cUsuario.UCSTCS = UcsTcsAPP;

                // Encoded once here because every later call appends 'Token=' + Token to its form
                // body without encoding it again; a token holding '+' or '=' would otherwise
                // arrive altered.
                Variables.cUsuario.Token = System.Web.HttpUtility.UrlEncode(Variables.cUsuario.Token);

            }
            
            

            return bRet;
        }
        /// <summary>
        /// Loads the language texts. Online, the service returns them compressed: with
        /// bCargaOFFLINE set they are written to SQLite for later offline use and the in-memory
        /// dictionary is left as it was; otherwise the dictionary is rebuilt. Offline, they are
        /// read back from SQLite. Any Variables.Conexion other than ONLINE or OFFLINE returns false
        /// without touching anything.
        /// </summary>
        public static async Task<bool> CargaTextosIdioma(string Idioma, bool bCargaOFFLINE = false)
        {
            bool bRet = false;
            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

                string metodo = "DEVUELVE_MENSAJES_IDIOMA"; // La llamada 
                string strParam = "Idioma=" + Idioma;
                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;

                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    // The same Idioma parameter is sent to the service and later passed to
                    // CargaDictIdiomas, which first reloads the login texts for that language.
                    IList<Cls_MensajesIdioma> lMensajesIdioma = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<Cls_MensajesIdioma>>(Utils.Descomprime_JSON(cRet.Valor));
                    if (bCargaOFFLINE)
                    {
                        // The insert's own result is not read, so bRet reports only the download.
                        await UtilsSQLite.InsertaMensajesIdioma(lMensajesIdioma);
                    }
                    else
                    {
                        CargaDictIdiomas(lMensajesIdioma, Idioma);
                    }
                }
            }
            else if (Variables.Conexion == E_Conexion.OFFLINE)
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                // Opens the SQLite connection; as in the other offline branches below, the query
                // runs only when it opened with status 0, and CierraConexion runs in every case.
                cRetSQLite = await UtilsSQLite.AbreConexion();

                bRet = (cRetSQLite.RESP_Status == 0);
                if (bRet)
                {
                    try
                    {
                        // The offline path uses the language stored on Variables.cUsuario, not the
                        // Idioma argument. An exception from the query or from a duplicate key in
                        // CargaDictIdiomas is turned into false; the connection is still closed
                        // afterwards.
                        CargaDictIdiomas(await UtilsSQLite.DevuelveMensajesIdioma(), Variables.cUsuario.Idioma);
                    }
                    catch (Exception ex)
                    {
                        bRet = false;
                    }
                }

                await UtilsSQLite.CierraConexion();
            }

            return bRet;
        }
        /// <summary>
        /// Fills Variables.lTareasPlanes from the service when online. Offline, the SQLite query
        /// decides the result and no service call is made. Only TipoTarea values HOY and
        /// ESPORADICAS, in any casing, select a service method.
        /// </summary>
        public static async Task<bool> CargaPlanes(string TipoTarea, bool bCargaOFFLINE = false)
        {
            bool bRet = false;
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

            string metodo = "";

            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                // ToUpper makes 'hoy' and 'HOY' equivalent; values matching neither case leave
                // metodo empty.
                switch (TipoTarea.ToUpper())
                {
                    case "HOY":
                        metodo = "CARGA_TAREAS_DIARIAS_PLANES"; // La llamada 
                        break;

                    case "ESPORADICAS":
                        metodo = "CARGA_TAREAS_ESPORADICAS_PLANES"; // La llamada 
                        break;
                }

                // The token was URL-encoded at login, so it is appended as is.
                string strParam = "Token=" + Variables.cUsuario.Token;

                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    // Replaces the whole list; BuscaDescPlan looks plan descriptions up in it
                    // afterwards.
                    Variables.lTareasPlanes = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<Cls_TareasPlanes>>(Utils.Descomprime_JSON(cRet.Valor));
                }
            }
            else if (Variables.Conexion == E_Conexion.OFFLINE)
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                // Same open, query, close sequence as CargaTextosIdioma's offline branch.
                cRetSQLite = await UtilsSQLite.AbreConexion();

                bRet = (cRetSQLite.RESP_Status == 0);
                if (bRet)
                {
                    cRetSQLite = await UtilsSQLite.DevuelvePlanes(TipoTarea);
                    bRet = (cRetSQLite.RESP_Status == 0);
                }

                await UtilsSQLite.CierraConexion();
            }
            return bRet;
        }
        /// <summary>
        /// Loads the chapters of one plan into Variables.lTareasCapitulos, the list BuscaDescCap
        /// and BuscaTipoCap search. Unlike CargaPlanes, the TipoTarea check is case-sensitive and
        /// any value other than 'HOY' selects the sporadic method.
        /// </summary>
        public static async Task<bool> CargaCapitulos(string TipoTarea, string sPlan)
        {
            bool bRet = false;

            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

                string metodo;
                if (TipoTarea.Equals("HOY"))
                {
                    metodo = "CARGA_TAREAS_DIARIAS_CAPITULOS"; // La llamada 
                }
                else
                {
                    metodo = "CARGA_TAREAS_ESPORADICAS_CAPITULOS"; // La llamada 
                }

                string strParam = "Token=" + Variables.cUsuario.Token;
                // sPlan goes into the body without encoding, so plan codes are expected to hold no
                // '&', '=' or '+'.
                strParam = strParam + "&Plan=" + sPlan;

                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    Variables.lTareasCapitulos = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<Cls_TareasCapitulos>>(Utils.Descomprime_JSON(cRet.Valor));

                }
            }
            else if (Variables.Conexion == E_Conexion.OFFLINE)
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSQLite = await UtilsSQLite.AbreConexion();

                bRet = (cRetSQLite.RESP_Status == 0);
                if (bRet)
                {
                    // Offline, TipoTarea is passed to SQLite as given, with no HOY/other mapping.
                    cRetSQLite = await UtilsSQLite.DevuelveCapitulos(TipoTarea, sPlan);
                    bRet = (cRetSQLite.RESP_Status == 0);
                }

                await UtilsSQLite.CierraConexion();
            }

            return bRet;
        }

        /// <summary>
        /// Always asks the service, whatever Variables.Conexion says, because it feeds the switch
        /// to offline mode. sPlanes is the comma list built by SQLITEOFFLINECargaPlanes, such as
        /// 'P1,P2'; the chapters of all those plans land together in Variables.lTareasCapitulos.
        /// </summary>
        public static async Task<bool> CargaCapitulosOFFLINEWS(string sPlanes, string TipoTarea)
        {
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
            bool bRet = false;

            string metodo = "";
            // Same case-sensitive HOY test as CargaCapitulos.
            if (TipoTarea.Equals("HOY"))
            {
                metodo = "OFFLINE_CARGA_TAREAS_DIARIAS_CAPITULOS"; // La llamada 
            }
            else
            {
                metodo = "OFFLINE_CARGA_TAREAS_ESPORADICAS_CAPITULOS"; // La llamada 
            }

            string strParam = "Token=" + Variables.cUsuario.Token;
            strParam = strParam + "&Planes=" + sPlanes;

            cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
            Variables.RESP_Status = cRet.RESP_Status;
            Variables.RESP_Desc = cRet.RESP_Desc;
            if (cRet.RESP_Status == 0)
            {
                bRet = true;
                Variables.lTareasCapitulos = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<Cls_TareasCapitulos>>(Utils.Descomprime_JSON(cRet.Valor));
            }
            return bRet;
        }

        /// <summary>
        /// Loads the items of one plan and chapter into Variables.lRegistrosCapitulo, the list the
        /// form builders below index by position. Any Conexion other than ONLINE takes the SQLite
        /// path.
        /// </summary>
        public static async Task<bool> CargaItemsEntradaValores(string sPlan, string sCapitulo)
        {
            bool bRet = false;
            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

                string metodo = "CARGA_ITEMS_ENTRADA_VALORES"; // La llamada 

                string strParam = "Token=" + Variables.cUsuario.Token;
                strParam = strParam + "&Plan=" + sPlan;
                strParam = strParam + "&Capitulo=" + sCapitulo;

                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                // Only a status of 0 replaces the list; on any other status the previous items
                // stay in place.
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    Variables.lRegistrosCapitulo = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<Cls_Item>>(Utils.Descomprime_JSON(cRet.Valor));
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSQLite = await UtilsSQLite.AbreConexion();

                bRet = (cRetSQLite.RESP_Status == 0);
                if (bRet)
                {
                    cRetSQLite = await UtilsSQLite.DevuelveItems(sPlan, sCapitulo);
                    bRet = (cRetSQLite.RESP_Status == 0);
                }

                await UtilsSQLite.CierraConexion();
            }

            return bRet;
        }

        /// <summary>
        /// Service-only download of the items for many chapters at once. sPlanesCapitulosTiposCap
        /// is the list built in SQLITEOFFLINECargaCapitulos, one 'plan.chapter.type' entry per
        /// chapter, for example 'P1.C2.35,P1.C3.36'.
        /// </summary>
        public static async Task<bool> CargaItemsOffline(string sPlanesCapitulosTiposCap, string TipoTarea)
        {
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
            bool bRet = false;

            string metodo = "OFFLINE_CARGA_TAREAS_ITEMS"; // La llamada 

            string strParam = "Token=" + Variables.cUsuario.Token;
            // Sent unencoded, so codes are expected to hold no characters with meaning in a form
            // body.
            strParam = strParam + "&PlanesCapsTipoCap=" + sPlanesCapitulosTiposCap;

            cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
            Variables.RESP_Status = cRet.RESP_Status;
            Variables.RESP_Desc = cRet.RESP_Desc;
            if (cRet.RESP_Status == 0)
            {
                bRet = true;
                // Replaces lRegistrosCapitulo with the items of every chapter listed, which
                // SQLITEOFFLINECargaItems then inserts.
                Variables.lRegistrosCapitulo = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<Cls_Item>>(Utils.Descomprime_JSON(cRet.Valor));
            }
            return bRet;
        }

        /// <summary>
        /// Same shape as CargaItemsEntradaValores with a different service method; offline both
        /// read through the same DevuelveItems query.
        /// </summary>
        public static async Task<bool> CargaItems35(string sPlan, string sCapitulo)
        {
            bool bRet = false;
            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

                string metodo = "CARGA_ITEMS_35"; // La llamada 

                string strParam = "Token=" + Variables.cUsuario.Token;
                strParam = strParam + "&Plan=" + sPlan;
                strParam = strParam + "&Capitulo=" + sCapitulo;

                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    Variables.lRegistrosCapitulo = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<Cls_Item>>(Utils.Descomprime_JSON(cRet.Valor));
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSQLite = await UtilsSQLite.AbreConexion();

                bRet = (cRetSQLite.RESP_Status == 0);
                if (bRet)
                {
                    cRetSQLite = await UtilsSQLite.DevuelveItems(sPlan, sCapitulo);
                    bRet = (cRetSQLite.RESP_Status == 0);
                }

                await UtilsSQLite.CierraConexion();
            }

            return bRet;
        }

        /// <summary>
        /// Loads the list of entries for a multi-value periodic chapter into
        /// Variables.lSelectorMultiPeriodico, the list CreaRegistroSelectorAgrupado fills its
        /// selector from. Offline it asks SQLite with line -1 and the flag true, passing iTipoCap,
        /// which the online request does not send.
        /// </summary>
        public static async Task<bool> CargaItemsPeriodicosMultiValor(string sPlan, string sCapitulo, int iTipoCap)
        {
            bool bRet = false;
            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

                string metodo = "CARGA_ITEMS_PERIODICOS_MULTI_VALOR"; // La llamada 

                string strParam = "Token=" + Variables.cUsuario.Token;
                strParam = strParam + "&Plan=" + sPlan;
                strParam = strParam + "&Capitulo=" + sCapitulo;

                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    // Goes to the selector list, not lRegistrosCapitulo, so the item form
                    // currently loaded is left untouched.
                    Variables.lSelectorMultiPeriodico = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<Cls_Item>>(Utils.Descomprime_JSON(cRet.Valor));
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSQLite = await UtilsSQLite.AbreConexion();

                bRet = (cRetSQLite.RESP_Status == 0);
                if (bRet)
                {
                    // -1 in the line position and true as the last argument distinguish this list
                    // query from the per-line query in the next method.
                    cRetSQLite = await UtilsSQLite.DevuelveItems_MultiValor(sPlan, sCapitulo, -1, iTipoCap, true);
                    bRet = (cRetSQLite.RESP_Status == 0);
                }

                await UtilsSQLite.CierraConexion();
            }

            return bRet;
        }

        /// <summary>
        /// Loads the items of one line (iLinea) of a multi-value periodic chapter into
        /// Variables.lRegistrosCapitulo. Offline the chapter type is fixed to PERIODICOS_MULTIVALOR
        /// and the last flag is false.
        /// </summary>
        public static async Task<bool> CargaItemsValorPeriodicosMultiValor(string sPlan, string sCapitulo, int iLinea)
        {
            bool bRet = false;
            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

                string metodo = "CARGA_ITEMS_VALOR_PERIODICOS_MULTI_VALOR"; // La llamada 

                string strParam = "Token=" + Variables.cUsuario.Token;
                strParam = strParam + "&Plan=" + sPlan;
                strParam = strParam + "&Capitulo=" + sCapitulo;
                // int.ToString gives plain digits, for example 3 becomes '3'.
                strParam = strParam + "&Linea=" + iLinea.ToString();

                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    Variables.lRegistrosCapitulo = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<Cls_Item>>(Utils.Descomprime_JSON(cRet.Valor));
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSQLite = await UtilsSQLite.AbreConexion();

                bRet = (cRetSQLite.RESP_Status == 0);
                if (bRet)
                {
                    cRetSQLite = await UtilsSQLite.DevuelveItems_MultiValor(sPlan, sCapitulo, iLinea, (int)E_TipoCapitulo.PERIODICOS_MULTIVALOR, false);
                    bRet = (cRetSQLite.RESP_Status == 0);
                }

                await UtilsSQLite.CierraConexion();
            }

            return bRet;
        }

        /// <summary>
        /// Sporadic counterpart of CargaItemsPeriodicosMultiValor, filling the same
        /// Variables.lSelectorMultiPeriodico. The chapter type travels as Tipo here, and
        /// bAdminConfig is sent as bool.ToString(), that is 'True' or 'False'.
        /// </summary>
        public static async Task<bool> CargaItemsEsporadicas(string sPlan, string sCapitulo, int Tipo, bool bAdminConfig)
        {
            bool bRet = false;
            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

                string metodo = "CARGA_ITEMS_ESPORADICAS"; // La llamada 

                string strParam = "Token=" + Variables.cUsuario.Token;
                strParam = strParam + "&Plan=" + sPlan;
                strParam = strParam + "&Capitulo=" + sCapitulo;
                strParam = strParam + "&Tipo=" + Tipo.ToString();
                strParam = strParam + "&EsAdminConfig=" + bAdminConfig.ToString();
                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    Variables.lSelectorMultiPeriodico = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<Cls_Item>>(Utils.Descomprime_JSON(cRet.Valor));
                }

            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSQLite = await UtilsSQLite.AbreConexion();

                bRet = (cRetSQLite.RESP_Status == 0);
                if (bRet)
                {
                    // Same SQLite query as the periodic list, with the caller's Tipo instead of a
                    // fixed chapter type.
                    cRetSQLite = await UtilsSQLite.DevuelveItems_MultiValor(sPlan, sCapitulo, -1, Tipo, true);
                    bRet = (cRetSQLite.RESP_Status == 0);
                }

                await UtilsSQLite.CierraConexion();
            }

            return bRet;
        }

        /// <summary>
        /// Loads the items of one line of a sporadic chapter into Variables.lRegistrosCapitulo;
        /// offline it is the per-line SQLite query with the caller's Tipo.
        /// </summary>
        public static async Task<bool> CargaItemsValorEsporadicas(string sPlan, string sCapitulo, int Linea, int Tipo)
        {
            bool bRet = false;
            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

                string metodo = "CARGA_ITEMS_VALOR_ESPORADICAS"; // La llamada 

                string strParam = "Token=" + Variables.cUsuario.Token;
                strParam = strParam + "&Plan=" + sPlan;
                strParam = strParam + "&Capitulo=" + sCapitulo;
                strParam = strParam + "&Linea=" + Linea.ToString();
                strParam = strParam + "&Tipo=" + Tipo.ToString();

                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    Variables.lRegistrosCapitulo = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<Cls_Item>>(Utils.Descomprime_JSON(cRet.Valor));
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSQLite = await UtilsSQLite.AbreConexion();

                bRet = (cRetSQLite.RESP_Status == 0);
                if (bRet)
                {
                    cRetSQLite = await UtilsSQLite.DevuelveItems_MultiValor(sPlan, sCapitulo, Linea, Tipo, false);
                    bRet = (cRetSQLite.RESP_Status == 0);
                }

                await UtilsSQLite.CierraConexion();
            }

            return bRet;
        }

        /// <summary>
        /// Loads the values of a pending (stand-by) entry, identified by MultiId, Linea and Fase,
        /// into Variables.lRegistrosCapitulo. Offline it has its own SQLite query taking the same
        /// three numbers in the same order.
        /// </summary>
        public static async Task<bool> CargaItemsValorStandBy(string sPlan, string sCapitulo, int MultiId, int Linea, int Fase)
        {
            bool bRet = false;
            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

                string metodo = "CARGA_ITEMS_VALOR_STANDBY"; // La llamada 

                string strParam = "Token=" + Variables.cUsuario.Token;
                strParam = strParam + "&Plan=" + sPlan;
                strParam = strParam + "&Capitulo=" + sCapitulo;
                strParam = strParam + "&MultiId=" + MultiId.ToString();
                strParam = strParam + "&Linea=" + Linea.ToString();
                strParam = strParam + "&Fase=" + Fase.ToString();

                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    Variables.lRegistrosCapitulo = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<Cls_Item>>(Utils.Descomprime_JSON(cRet.Valor));
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSQLite = await UtilsSQLite.AbreConexion();

                bRet = (cRetSQLite.RESP_Status == 0);
                if (bRet)
                {
                    cRetSQLite = await UtilsSQLite.DevuelveItems37(sPlan, sCapitulo, MultiId, Linea, Fase);
                    bRet = (cRetSQLite.RESP_Status == 0);
                }

                await UtilsSQLite.CierraConexion();
            }

            return bRet;
        }

        /// <summary>
        /// Loads help entries for one item into Variables.lElementosAyudaItem. Offline the SQLite
        /// helper takes Tipo third, before SppiLin and ItemCod, so the argument order differs from
        /// this method's own.
        /// </summary>
        public static async Task<bool> CargaAyudaItem(string sPlan, int iCapitulo, int SppiLin, int ItemCod, int Tipo)
        {
            bool bRet = false;

            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

                string metodo = "CARGA_AYUDA"; // La llamada 

                string strParam = "Token=" + Variables.cUsuario.Token;
                strParam = strParam + "&Plan=" + sPlan;
                // The chapter arrives as an int here and is sent as its decimal digits.
                strParam = strParam + "&Capitulo=" + iCapitulo.ToString();
                strParam = strParam + "&sppi_linEnt=" + SppiLin.ToString();
                strParam = strParam + "&Item_CodEnt=" + ItemCod.ToString();
                strParam = strParam + "&tipo=" + Tipo.ToString();

                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    Variables.lElementosAyudaItem = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<Cls_StrCodigo_Descripcion>>(Utils.Descomprime_JSON(cRet.Valor));
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSQLite = await UtilsSQLite.AbreConexion();

                bRet = (cRetSQLite.RESP_Status == 0);
                if (bRet)
                {
                    cRetSQLite = await UtilsSQLite.DevuelveAyudaItem(sPlan, iCapitulo, Tipo, SppiLin, ItemCod);
                    bRet = (cRetSQLite.RESP_Status == 0);
                }

                await UtilsSQLite.CierraConexion();
            }

            return bRet;
        }
        /// <summary>
        /// Loads the data for recording an incident on one item. Online the request sends the
        /// item's Linea and Apartat_Cod and the result goes to Variables.cDatosInciencia. Offline
        /// it filters the stored incident parameters instead.
        /// </summary>
        public static async Task<bool> CargaDatosIncidencia(string sPlan, string sCapitulo, Cls_Item item, int Tipo)
        {
            bool bRet = false;

            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

                string metodo = "CARGA_DATOS_INCIDENCIA"; // La llamada 

                string strParam = "Token=" + Variables.cUsuario.Token;
                strParam = strParam + "&Plan=" + sPlan;
                strParam = strParam + "&Capitulo=" + sCapitulo;
                strParam = strParam + "&SppiLin=" + item.Linea.ToString();
                strParam = strParam + "&SgaCod=" + item.Apartat_Cod.ToString();
                strParam = strParam + "&TipoCapitulo=" + Tipo.ToString();

                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    Variables.cDatosInciencia = Newtonsoft.Json.JsonConvert.DeserializeObject<Cls_Datos_Incidencia>(Utils.Descomprime_JSON(cRet.Valor));
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSQLite = await UtilsSQLite.AbreConexion();

                bRet = (cRetSQLite.RESP_Status == 0);
                if (bRet)
                {
                    // item.AcCorrectoras is inserted into the filter as is, so it has to be a
                    // comma list that fits inside IN(...): '1,4' gives ' AND Codigo IN(1,4)'.
                    cRetSQLite = await UtilsSQLite.DevuelveParamIncidenciaFiltro(" AND Codigo IN(" + item.AcCorrectoras + ")");
                    bRet = (cRetSQLite.RESP_Status == 0);
                }

                await UtilsSQLite.CierraConexion();
            }

            return bRet;
        }
        /// <summary>
        /// Service-only download of all incident parameters for the offline store; the token is the
        /// only argument and the result replaces Variables.cDatosInciencia, which
        /// SQLITEOFFLINEDatosIncidencia inserts.
        /// </summary>
        public static async Task<bool> OFFLINECargaDatosIncidencia()
        {
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
            bool bRet = false;

            string metodo = "OFFLINE_CARGA_DATOS_INCIDENCIA"; // La llamada 

            string strParam = "Token=" + Variables.cUsuario.Token;

            cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
            Variables.RESP_Status = cRet.RESP_Status;
            Variables.RESP_Desc = cRet.RESP_Desc;
            if (cRet.RESP_Status == 0)
            {
                bRet = true;
                Variables.cDatosInciencia = Newtonsoft.Json.JsonConvert.DeserializeObject<Cls_Datos_Incidencia>(Utils.Descomprime_JSON(cRet.Valor));
            }

            return bRet;
        }
        /// <summary>
        /// Runs a SQLite query first and, only when it succeeds, sends the current
        /// Variables.lRegistrosCapitulo, compressed, to get the help texts for those items. It
        /// neither opens nor closes the connection, so it relies on the one PassarOffline keeps
        /// open.
        /// </summary>
        public static async Task<bool> OFFLINECargaAyudaItem()
        {
            ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
            bool bRet = false;

            cRetSQLite = await UtilsSQLite.DevuelveTodosItems();
            bRet = (cRetSQLite.RESP_Status == 0);

            if (bRet)
            {
                string metodo = "OFFLINE_CARGA_AYUDA"; // La llamada 

                string strParam = "Token=" + Variables.cUsuario.Token;

                // Serialises the shared item list as it stands after the query above.
                string sListaItems = Newtonsoft.Json.JsonConvert.SerializeObject(Variables.lRegistrosCapitulo);
                sListaItems = Utils.Comprime_JSON(sListaItems);

                // The Base64 text may contain '+', '/' and '=', hence the extra URL encoding.
                strParam = strParam + "&ListaItems=" + System.Web.HttpUtility.UrlEncode(sListaItems);

                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    sListaItems = Utils.Descomprime_JSON(cRet.Valor);
                    // Stored in Variables.lAyudaItems for SQLITEOFFLINECargaAyuda to insert.
                    Variables.lAyudaItems = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Cls_Ayuda>>(sListaItems);
                }
            }

            return bRet;
        }
        /// <summary>
        /// Service-only download of the pending (stand-by) entries for the 'plan.chapter.type' list
        /// built during the offline switch, into Variables.lOFFLINERegistrosStandBy.
        /// </summary>
        public static async Task<bool> OFFLINECargaTareasPendientes(string PlanesCaps)
        {
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
            bool bRet = false;

            string metodo = "OFFLINE_CARGA_TAREAS_PENDIENTES"; // La llamada 

            string strParam = "Token=" + Variables.cUsuario.Token;
            strParam = strParam + "&PlanesCaps=" + PlanesCaps;

            cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
            Variables.RESP_Status = cRet.RESP_Status;
            Variables.RESP_Desc = cRet.RESP_Desc;
            if (cRet.RESP_Status == 0)
            {
                bRet = true;
                Variables.lOFFLINERegistrosStandBy = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Cls_ItemStandBy>>(Utils.Descomprime_JSON(cRet.Valor));
            }

            return bRet;
        }
        /// <summary>
        /// Saves a filled form online. The items are sent compressed and URL-encoded; the other
        /// values follow unencoded, with the chapter type under the name 'tipus' and the user's
        /// language and UCS taken from Variables.cUsuario. Only the status is returned; Valor is
        /// not read.
        /// </summary>
        public static async Task<bool> GuardarValoresItems(IList<Cls_Item> ListaItems, string sPlan, string sCapitulo, int Tipo, string Colab)
        {
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
            bool bRet = false;

            string metodo = "GUARDA_VALORES_ITEMS";

            string strParam = "Token=" + Variables.cUsuario.Token;

            // The caller normally passes Variables.lItemsAGuardar as prepared by CompruebaItems,
            // since the service receives the list exactly as serialised here.
            string sListaItems = Newtonsoft.Json.JsonConvert.SerializeObject(ListaItems);
            sListaItems = Utils.Comprime_JSON(sListaItems);

            strParam = strParam + "&ListaItems=" + System.Web.HttpUtility.UrlEncode(sListaItems);
            strParam = strParam + "&Plan=" + sPlan;
            strParam = strParam + "&Capitulo=" + sCapitulo;
            strParam = strParam + "&tipus=" + Tipo.ToString();
            strParam = strParam + "&Colab=" + Colab;
            strParam = strParam + "&Idioma=" + Variables.cUsuario.Idioma;
            strParam = strParam + "&UCS=" + Variables.cUsuario.UCS;

            cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
            Variables.RESP_Status = cRet.RESP_Status;
            Variables.RESP_Desc = cRet.RESP_Desc;
            if (cRet.RESP_Status == 0)
            {
                bRet = true;
            }
            return bRet;
        }
        /// <summary>
        /// Uploads items saved while offline for one chapter type. It returns the raw result
        /// instead of a bool and leaves Variables untouched, so GuardaItemsCapitulo can hand Valor
        /// on; on status -9999 Valor carries one result per item.
        /// </summary>
        public static async Task<Cls_Retorno_CAMPO_STRING> GuardarValoresItemsOFFON(IList<Cls_Item> ListaItems, int Tipo)
        {
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

            string metodo = "GUARDA_ITEMS_OFFLINE";

            string strParam = "Token=" + Variables.cUsuario.Token;

            string sListaItems = Newtonsoft.Json.JsonConvert.SerializeObject(ListaItems);
            sListaItems = Utils.Comprime_JSON(sListaItems);

            strParam = strParam + "&ListaItems=" + System.Web.HttpUtility.UrlEncode(sListaItems);
            strParam = strParam + "&TipoCapitulo=" + Tipo.ToString();
            strParam = strParam + "&Idioma=" + Variables.cUsuario.Idioma;
            strParam = strParam + "&UCS=" + Variables.cUsuario.UCS;

            return await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
        }
        /// <summary>
        /// Uploads stored stand-by entries. On failure the description is appended after a newline
        /// rather than replacing RESP_Desc: with RESP_Desc 'A' and a service reply 'B' it becomes
        /// 'A' newline 'B'. Success leaves Variables.RESP_* as they were, which is why PassarOnline
        /// clears them first.
        /// </summary>
        public static async Task<bool> GuardaStandByOFFON(IList<Cls_ItemStandBy> ListaItems)
        {
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
            bool bRet = false;

            string metodo = "GUARDA_STANDBY_OFFON";

            string strParam = "Token=" + Variables.cUsuario.Token;

            string sListaItems = Newtonsoft.Json.JsonConvert.SerializeObject(ListaItems);
            sListaItems = Utils.Comprime_JSON(sListaItems);

            strParam = strParam + "&ListaItems=" + System.Web.HttpUtility.UrlEncode(sListaItems);

            cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
            if (cRet.RESP_Status == 0)
            {
                bRet = true;
            }
            else
            {
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = Variables.RESP_Desc + "\n" + cRet.RESP_Desc;
            }
            return bRet;
        }
        /// <summary>
        /// Asks the service to renew the session token with the same append-on-failure rule as
        /// GuardaStandByOFFON. The returned Valor is not read, so Variables.cUsuario.Token is left
        /// as it is.
        /// </summary>
        public static async Task<bool> RenuevaTokenOFFLINE()
        {
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
            bool bRet = false;

            string metodo = "RENUEVA_TOKEN_OFFLINE";

            string strParam = "Token=" + Variables.cUsuario.Token;

            cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
            if (cRet.RESP_Status == 0)
            {
                bRet = true;
            }
            else
            {
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = Variables.RESP_Desc + "\n" + cRet.RESP_Desc;
            }
            return bRet;
        }

        /// <summary>
        /// Save variant without chapter type, language or UCS; otherwise the same compress, encode
        /// and post sequence as GuardarValoresItems.
        /// </summary>
        public static async Task<bool> GuardarValoresItems35(IList<Cls_Item> ListaItems, string sPlan, string sCapitulo, string Colab)
        {
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
            bool bRet = false;

            string metodo = "GUARDA_VALORES_ITEMS_35";

            string strParam = "Token=" + Variables.cUsuario.Token;

            string sListaItems = Newtonsoft.Json.JsonConvert.SerializeObject(ListaItems);
            sListaItems = Utils.Comprime_JSON(sListaItems);

            strParam = strParam + "&ListaItems=" + System.Web.HttpUtility.UrlEncode(sListaItems);
            strParam = strParam + "&Plan=" + sPlan;
            strParam = strParam + "&Capitulo=" + sCapitulo;
            strParam = strParam + "&Colab=" + Colab;

            cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
            Variables.RESP_Status = cRet.RESP_Status;
            Variables.RESP_Desc = cRet.RESP_Desc;
            if (cRet.RESP_Status == 0)
            {
                bRet = true;
            }
            return bRet;
        }
        /// <summary>
        /// Saves a sporadic entry: besides the items it sends FechaItem and DescLin as given, so
        /// both must already be free of '&amp;', '=' and '+'.
        /// </summary>
        public static async Task<bool> GuardaValoresItemsEsporadicos(IList<Cls_Item> ListaItems, string sPlan, string sCapitulo, string Colab, string FechaItem, string DescLin)
        {
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
            bool bRet = false;

            string metodo = "GUARDA_VALORES_ITEMS_ESPORADICOS";

            string strParam = "Token=" + Variables.cUsuario.Token;

            string sListaItems = Newtonsoft.Json.JsonConvert.SerializeObject(ListaItems);
            sListaItems = Utils.Comprime_JSON(sListaItems);

            strParam = strParam + "&ListaItems=" + System.Web.HttpUtility.UrlEncode(sListaItems);
            strParam = strParam + "&Plan=" + sPlan;
            strParam = strParam + "&Capitulo=" + sCapitulo;
            strParam = strParam + "&Colab=" + Colab;
            strParam = strParam + "&FechaItem=" + FechaItem;
            strParam = strParam + "&Idioma=" + Variables.cUsuario.Idioma;
            strParam = strParam + "&UCS=" + Variables.cUsuario.UCS;
            strParam = strParam + "&DescLin=" + DescLin;

            cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
            Variables.RESP_Status = cRet.RESP_Status;
            Variables.RESP_Desc = cRet.RESP_Desc;
            if (cRet.RESP_Status == 0)
            {
                bRet = true;
            }
            return bRet;
        }
        /// <summary>
        /// Save variant for multi-value periodic chapters, carrying plan, chapter and Colab with
        /// the compressed items.
        /// </summary>
        public static async Task<bool> GuardaValoresItemsPeriodicoMultiValor(IList<Cls_Item> ListaItems, string sPlan, string sCapitulo, string Colab)
        {
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
            bool bRet = false;

            string metodo = "GUARDA_VALORES_ITEMS_PERIODICO_MULTI_VALOR";

            string strParam = "Token=" + Variables.cUsuario.Token;

            string sListaItems = Newtonsoft.Json.JsonConvert.SerializeObject(ListaItems);
            sListaItems = Utils.Comprime_JSON(sListaItems);

            strParam = strParam + "&ListaItems=" + System.Web.HttpUtility.UrlEncode(sListaItems);
            strParam = strParam + "&Plan=" + sPlan;
            strParam = strParam + "&Capitulo=" + sCapitulo;
            strParam = strParam + "&Colab=" + Colab;

            cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
            Variables.RESP_Status = cRet.RESP_Status;
            Variables.RESP_Desc = cRet.RESP_Desc;
            if (cRet.RESP_Status == 0)
            {
                bRet = true;
            }
            return bRet;
        }
        /// <summary>
        /// Saves one step (NumPaso) of a two-step entry. Online it posts to the service like the
        /// other saves. Offline it writes the items into SQLite with the chapter type fixed to
        /// PAUS_INCICENTS and copies Variables.RESP_* only when that fails.
        /// </summary>
        public static async Task<bool> GuardaValoresItems2Pasos(IList<Cls_Item> ListaItems, string sPlan, string sCapitulo, string Colab, int NumPaso, string DescLin)
        {
            bool bRet = false;
            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

                string metodo = "GUARDA_VALORES_ITEMS_2_PASOS";

                string strParam = "Token=" + Variables.cUsuario.Token;

                string sListaItems = Newtonsoft.Json.JsonConvert.SerializeObject(ListaItems);
                sListaItems = Utils.Comprime_JSON(sListaItems);

                strParam = strParam + "&ListaItems=" + System.Web.HttpUtility.UrlEncode(sListaItems);
                strParam = strParam + "&Plan=" + sPlan;
                strParam = strParam + "&Capitulo=" + sCapitulo;
                strParam = strParam + "&Colab=" + Colab;
                strParam = strParam + "&Idioma=" + Variables.cUsuario.Idioma;
                strParam = strParam + "&UCS=" + Variables.cUsuario.UCS;
                strParam = strParam + "&DescLin=" + DescLin;
                strParam = strParam + "&NumPaso=" + NumPaso.ToString();

                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();

                cRet = await UtilsSQLite.AbreConexion();
                // Stamps plan and chapter on every item so the stored rows can be found by them
                // later. This changes the caller's own item objects, not copies.
                foreach(Cls_Item item in ListaItems)
                {
                    item.Pla_Cod = sPlan;
                    item.Cap_Cod = sCapitulo;
                }

                if (cRet.RESP_Status == 0)
                {
                    // The stamping above runs even when the connection failed to open; only the
                    // update depends on the open status.
                    cRet = await UtilsSQLite.UpdateItems(ListaItems, (int)E_TipoCapitulo.PAUS_INCICENTS, Colab, NumPaso, DescLin, false);
                }

                await UtilsSQLite.CierraConexion();
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                }
                else
                {
                    bRet = false;
                    Variables.RESP_Status = cRet.RESP_Status;
                    Variables.RESP_Desc = cRet.RESP_Desc;
                }
            }
            return bRet;
        }
        /// <summary>
        /// Loads the choices of list SgcCod as plain strings into Variables.lListaSel. Offline,
        /// Variables.RESP_* change only when opening or the query fails.
        /// </summary>
        public static async Task<bool> CargaLista(int SgcCod)
        {
            bool bRet = false;
            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

                string metodo = "CARGA_LISTA";

                string strParam = "Token=" + Variables.cUsuario.Token;
                strParam = strParam + "&SgcCod=" + SgcCod.ToString();

                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    Variables.lListaSel = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(Utils.Descomprime_JSON(cRet.Valor));
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();

                cRet = await UtilsSQLite.AbreConexion();
                if (cRet.RESP_Status == 0)
                {
                    cRet = await UtilsSQLite.DevuelveLista(SgcCod.ToString());
                }

                await UtilsSQLite.CierraConexion();
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                }
                else
                {
                    bRet = false;
                    Variables.RESP_Status = cRet.RESP_Status;
                    Variables.RESP_Desc = cRet.RESP_Desc;
                }
            }
            return bRet;
        }
        /// <summary>
        /// Service-only download of every list at once, inserted straight into SQLite. It does not
        /// open the connection itself, so it depends on the one PassarOffline holds open.
        /// </summary>
        public static async Task<bool> OFFLINECargaTodasListas()
        {
            bool bRet = false;

            string metodo = "OFFLINE_CARGA_LISTA";

            string strParam = "Token=" + Variables.cUsuario.Token;

            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
            cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
            Variables.RESP_Status = cRet.RESP_Status;
            Variables.RESP_Desc = cRet.RESP_Desc;

            if (cRet.RESP_Status == 0)
            {
                string sListaItems = Utils.Descomprime_JSON(cRet.Valor);

                ElementosSQLite.Cls_RetornoString_SQLite cRetSql = new ElementosSQLite.Cls_RetornoString_SQLite();
                // A failed insert replaces Variables.RESP_* with the SQLite error, so callers that
                // copy RESP_* after a false result report the insert rather than the download.
                cRetSql = await UtilsSQLite.InsertaListas(Newtonsoft.Json.JsonConvert.DeserializeObject<List<Cls_Listas_SQLite>>(sListaItems));

                if (cRetSql.RESP_Status == 0)
                {
                    bRet = true;
                }
                else
                {
                    Variables.RESP_Status = cRetSql.RESP_Status;
                    Variables.RESP_Desc = cRetSql.RESP_Desc;
                }
            }

            return bRet;
        }
        /// <summary>
        /// Service-only download of the last phase of each stand-by entry, inserted into SQLite on
        /// the connection PassarOffline keeps open.
        /// </summary>
        public static async Task<bool> OFFLINECargaStandByUltimasFases()
        {
            bool bRet = false;

            string metodo = "OFFLINE_DEVUELVE_ULTIMO_PASO_STANDBY";

            string strParam = "Token=" + Variables.cUsuario.Token;

            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
            cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
            Variables.RESP_Status = cRet.RESP_Status;
            Variables.RESP_Desc = cRet.RESP_Desc;

            if (cRet.RESP_Status == 0)
            {
                bRet = true;
                string sListaItems = Utils.Descomprime_JSON(cRet.Valor);

                ElementosSQLite.Cls_RetornoString_SQLite cRetSql = new ElementosSQLite.Cls_RetornoString_SQLite();
                // Variables.RESP_* take the SQLite error when this insert fails.
                cRetSql = await UtilsSQLite.InsertaStandByUltimasFases(Newtonsoft.Json.JsonConvert.DeserializeObject<List<Cls_StandByUltimasFases>>(sListaItems));

                if (cRetSql.RESP_Status == 0)
                {
                    bRet = true;
                }
                else
                {
                    Variables.RESP_Status = cRetSql.RESP_Status;
                    Variables.RESP_Desc = cRetSql.RESP_Desc;
                }
            }

            return bRet;
        }
        /// <summary>
        /// Loads the incident overview into Variables.lConsultaIncidencias. A null sCodPlan sends
        /// CargaPlanes=True with an empty Plan; any other value, an empty string included, sends
        /// CargaPlanes=False and that plan. Offline the same value is passed to SQLite unchanged.
        /// </summary>
        public static async Task<bool> CargaConsultaIncidencias(string sCodPlan = null)
        {
            bool bRet = false;
            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

                string metodo = "CARGA_INCIDENCIAS_PLA_CAP";

                string strParam = "Token=" + Variables.cUsuario.Token;
                if (sCodPlan == null)
                {
                    // bool.ToString yields 'True' or 'False' with a capital letter.
                    strParam = strParam + "&CargaPlanes=" + true.ToString();
                    strParam = strParam + "&Plan=";
                }
                else
                {
                    strParam = strParam + "&CargaPlanes=" + false.ToString();
                    strParam = strParam + "&Plan=" + sCodPlan;
                }
                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    Variables.lConsultaIncidencias  = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<Cls_ConsultaIncidencias>>(Utils.Descomprime_JSON(cRet.Valor));
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSQLite = await UtilsSQLite.AbreConexion();

                bRet = (cRetSQLite.RESP_Status == 0);
                if (bRet)
                {
                    cRetSQLite = await UtilsSQLite.CargaConsultaIncidenciasSQLIte(sCodPlan);
                    bRet = (cRetSQLite.RESP_Status == 0);
                }

                await UtilsSQLite.CierraConexion();
            }

            return bRet;
        }
        /// <summary>
        /// Loads the incidents of one plan and chapter between two dates into
        /// Variables.ConIncRetorno. The dates are strings sent exactly as given, so their format is
        /// whatever the service and the SQLite query expect.
        /// </summary>
        public static async Task<bool> CargaConsultaIncidenciasPeriodo(string sCodPlan, string sCodCap, string fechaIni, string fechaFin)
        {
            bool bRet = false;
            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

                string metodo = "CARGA_INCIDENCIAS_PERIODO";

                string strParam = "Token=" + Variables.cUsuario.Token;

                strParam = strParam + "&Plan=" + sCodPlan;
                strParam = strParam + "&Capitulo=" + sCodCap;
                strParam = strParam + "&fechaIni=" + fechaIni;
                strParam = strParam + "&fechaFin=" + fechaFin;
                strParam = strParam + "&idioma=" + Variables.cUsuario.Idioma;

                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    Variables.ConIncRetorno = Newtonsoft.Json.JsonConvert.DeserializeObject<Cls_ConIncRetorno>(Utils.Descomprime_JSON(cRet.Valor));
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSQLite = await UtilsSQLite.AbreConexion();

                bRet = (cRetSQLite.RESP_Status == 0);
                if (bRet)
                {
                    cRetSQLite = await UtilsSQLite.CargaIncidenciasPeriodo(sCodPlan, sCodCap, fechaIni, fechaFin);
                    bRet = (cRetSQLite.RESP_Status == 0);
                }

                await UtilsSQLite.CierraConexion();
            }

            return bRet;
        }
        /// <summary>
        /// Loads pending (stand-by) entries of one chapter. Online they go into
        /// Variables.lRegistrosStandBby as a header-plus-values object; offline Variables.RESP_*
        /// change only on failure.
        /// </summary>
        public static async Task<bool> CargaTareasPendientes(string sPlan, string sCapitulo)
        {
            bool bRet = false;

            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                string metodo = "CARGA_TAREAS_PENDIENTES";

                string strParam = "Token=" + Variables.cUsuario.Token;
                strParam = strParam + "&Plan=" + sPlan;
                strParam = strParam + "&Capitulo=" + sCapitulo;
                strParam = strParam + "&Idioma=" + Variables.cUsuario.Idioma;

                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;

                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    Variables.lRegistrosStandBby = Newtonsoft.Json.JsonConvert.DeserializeObject<Cls_Cabeceras_Valores>(Utils.Descomprime_JSON(cRet.Valor));
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSql = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSql = await UtilsSQLite.AbreConexion();

                if (cRetSql.RESP_Status == 0)
                {
                    cRetSql = await UtilsSQLite.DevuelveItemsStandBy(sPlan, sCapitulo);
                }

                await UtilsSQLite.CierraConexion();
                if (cRetSql.RESP_Status == 0)
                {
                    bRet = true;
                }
                else
                {
                    bRet = false;
                    Variables.RESP_Status = cRetSql.RESP_Status;
                    Variables.RESP_Desc = cRetSql.RESP_Desc;
                }

            }

            return bRet;
        }

        /// <summary>
        /// Service-only load of the ranges for one incident, all keys passed as strings, into
        /// Variables.oIncidencia.
        /// </summary>
        public static async Task<bool> CargaIncidencia(string sCodPlan, string sCodCap, string sLinea, string sCodItem, string sTipo,
            string sMultiId, string sFecha)
        {
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
            bool bRet = false;

            string metodo = "CARGA_RANGOS_TEMP_INCI";

            string strParam = "Token=" + Variables.cUsuario.Token;
            strParam = strParam + "&Plan=" + sCodPlan;
            strParam = strParam + "&Capitulo=" + sCodCap;
            strParam = strParam + "&Linea=" + sLinea;
            strParam = strParam + "&CodItem=" + sCodItem;
            strParam = strParam + "&Tipo=" + sTipo;
            strParam = strParam + "&MultiId=" + sMultiId;
            strParam = strParam + "&Fecha=" + sFecha;

            cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
            Variables.RESP_Status = cRet.RESP_Status;
            Variables.RESP_Desc = cRet.RESP_Desc;
            if (cRet.RESP_Status == 0)
            {
                bRet = true;
                Variables.oIncidencia = Newtonsoft.Json.JsonConvert.DeserializeObject<Cls_ConsultaIncidencia>(Utils.Descomprime_JSON(cRet.Valor));
            }

            return bRet;
        }
        /// <summary>
        /// Returns one general value by Codigo, or an empty string when the call fails or the
        /// offline connection does not open.
        /// </summary>
        public static async Task<string> ValorInfoGenUCS(string Codigo)
        {
            string sRet = "";
            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                string metodo = "DEVUELVE_VALOR_INFOGEN_UCS";

                string strParam = "Token=" + Variables.cUsuario.Token;
                strParam = strParam + "&Codigo=" + Codigo;

                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    // Valor is used as returned, without decompression.
                    sRet = cRet.Valor;
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSql = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSql = await UtilsSQLite.AbreConexion();

                if (cRetSql.RESP_Status == 0)
                {
                    sRet = await UtilsSQLite.DevuelveValorInfogen(Codigo);
                }
                await UtilsSQLite.CierraConexion();
            }
            return sRet;
        }
        /// <summary>
        /// Returns a per-chapter parameter; online from the service, offline from SQLite. An empty
        /// string means not found or failed.
        /// </summary>
        public static async Task<string> DevuelveValorCapituloParametroTCS(string Plan, string Capitulo, string Parametro)
        {
            string sRet = "";
            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                string metodo = "DEVUELVE_VALOR_CAPITULO_PARAMETRO_TCS";

                string strParam = "Token=" + Variables.cUsuario.Token;
                strParam = strParam + "&Plan=" + Plan;
                strParam = strParam + "&Capitulo=" + Capitulo;
                strParam = strParam + "&Parametro=" + Parametro;

                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    sRet = cRet.Valor;
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSql = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSql = await UtilsSQLite.AbreConexion();

                if (cRetSql.RESP_Status == 0)
                {
                    sRet = await UtilsSQLite.DevuelveValorParametroCapituloTCS(Plan, Capitulo, Parametro);
                }
                await UtilsSQLite.CierraConexion();
            }
            return sRet;
        }
        /// <summary>
        /// Service-only lookup of a parameter value, whatever Variables.Conexion says; an empty
        /// string on failure.
        /// </summary>
        public static async Task<string> DevuelveValorParametroTCS(string Parametro)
        {
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
            string sRet = "";

            string metodo = "DEVUELVE_VALOR_PARAMETRO_UCS";

            string strParam = "Token=" + Variables.cUsuario.Token;
            strParam = strParam + "&Parametro=" + Parametro;
            cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
            Variables.RESP_Status = cRet.RESP_Status;
            Variables.RESP_Desc = cRet.RESP_Desc;
            if (cRet.RESP_Status == 0)
            {
                sRet = cRet.Valor;
            }
            return sRet;
        }

        /// <summary>
        /// Returns the supplier text for a product; empty on failure.
        /// </summary>
        public static async Task<string> CargaProveedor(string Producto)
        {
            string sRet = "";

            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                string metodo = "CARGA_PROVEEDOR";
                string strParam = "Token=" + Variables.cUsuario.Token;
                strParam = strParam + "&Producto=" + Producto;
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    sRet = cRet.Valor;
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSql = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSql = await UtilsSQLite.AbreConexion();

                if (cRetSql.RESP_Status == 0)
                {
                    sRet = await UtilsSQLite.DevuelveProveedor(Producto);
                }
                await UtilsSQLite.CierraConexion();
            }


            return sRet;
        }
        /// <summary>
        /// Loads the plans that have documentation into Variables.lDocumentacionPlanes online, or
        /// queries SQLite offline.
        /// </summary>
        public static async Task<bool> CargaDocPlanes()
        {
            bool bRet = false;
            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                string metodo = "CARGA_DOCUMENTACION_PLANES";
                string strParam = "Token=" + Variables.cUsuario.Token;

                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;

                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    Variables.lDocumentacionPlanes = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<Cls_Planes_Doc>>(Utils.Descomprime_JSON(cRet.Valor));

                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSQLite = await UtilsSQLite.AbreConexion();

                bRet = (cRetSQLite.RESP_Status == 0);
                if (bRet)
                {
                    cRetSQLite = await UtilsSQLite.DevuelvePlanesDoc();
                    bRet = (cRetSQLite.RESP_Status == 0);
                }

                await UtilsSQLite.CierraConexion();
            }
            return bRet;
        }
        /// <summary>
        /// Loads the documentation chapters of one plan into Variables.lDocumentacionCapitulos.
        /// </summary>
        public static async Task<bool> CargaDocCapitulos(string sPlan)
        {
            bool bRet = false;

            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

                string metodo = "CARGA_DOCUMENTACION_CAPITULOS";
                string strParam = "Token=" + Variables.cUsuario.Token;
                strParam = strParam + "&Plan=" + sPlan;

                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    Variables.lDocumentacionCapitulos = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<Cls_Capitulo_Documentacion>>(Utils.Descomprime_JSON(cRet.Valor));

                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSQLite = await UtilsSQLite.AbreConexion();

                bRet = (cRetSQLite.RESP_Status == 0);
                if (bRet)
                {
                    cRetSQLite = await UtilsSQLite.DevuelveCapsDoc(sPlan);
                    bRet = (cRetSQLite.RESP_Status == 0);
                }

                await UtilsSQLite.CierraConexion();
            }

            return bRet;
        }
        /// <summary>
        /// Loads the consultation items of one chapter into Variables.ItemsDocumentacion as a
        /// header-plus-values object.
        /// </summary>
        public static async Task<bool> CargaDocItems(string sPlan, string sCapitulo)
        {
            bool bRet = false;
            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

                string metodo = "CARGA_ITEMS_CONSULTA"; // La llamada 

                string strParam = "Token=" + Variables.cUsuario.Token;
                strParam = strParam + "&Plan=" + sPlan;
                strParam = strParam + "&Capitulo=" + sCapitulo;

                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    Variables.ItemsDocumentacion = Newtonsoft.Json.JsonConvert.DeserializeObject<Cls_Cabeceras_Valores_Documentacion>(Utils.Descomprime_JSON(cRet.Valor));
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSQLite = await UtilsSQLite.AbreConexion();

                bRet = (cRetSQLite.RESP_Status == 0);
                if (bRet)
                {
                    cRetSQLite = await UtilsSQLite.DevuelveItemsDocumentacion(sPlan, sCapitulo);
                    bRet = (cRetSQLite.RESP_Status == 0);
                }

                await UtilsSQLite.CierraConexion();
            }

            return bRet;
        }
        /// <summary>
        /// Saves an incident with the action sAccion. Online the incident object is sent compressed
        /// and URL-encoded; offline the same object and action go to SQLite.
        /// </summary>
        public static async Task<bool> GuardaIncidencia(Cls_ConsultaIncidencia incidencia, string sAccion)
        {
            bool bRet = false;
            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

                string metodo = "MODIFICA_VALOR_INCIDENCIA";

                string strParam = "Token=" + Variables.cUsuario.Token;

                string sIncidencia = Newtonsoft.Json.JsonConvert.SerializeObject(incidencia);
                sIncidencia = Utils.Comprime_JSON(sIncidencia);

                strParam = strParam + "&Incidencia=" + System.Web.HttpUtility.UrlEncode(sIncidencia);
                strParam = strParam + "&Accion=" + sAccion;

                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;

                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSQLite = await UtilsSQLite.AbreConexion();

                bRet = (cRetSQLite.RESP_Status == 0);
                if (bRet)
                {
                    cRetSQLite = await UtilsSQLite.GuardaIncidencia(incidencia, sAccion);
                    bRet = (cRetSQLite.RESP_Status == 0);
                }

                await UtilsSQLite.CierraConexion();
            }

            return bRet;
        }

        /// <summary>
        /// Deletes a pending entry. The keys arrive as strings; offline MultiId and SppiLin are
        /// parsed with int.Parse, so non-numeric text throws FormatException before SQLite is
        /// called.
        /// </summary>
        public static async Task<bool> EliminaTareaPendiente(string sPlan, string sCapitulo, string MultiId, string SppiLin)
        {
            bool bRet = false;
            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                string metodo = "ELIMINAR_TAREA_PENDIENTE";

                string strParam = "Token=" + Variables.cUsuario.Token;
                strParam = strParam + "&Plan=" + sPlan;
                strParam = strParam + "&Capitulo=" + sCapitulo;
                strParam = strParam + "&Multi_Id=" + MultiId;
                strParam = strParam + "&Sppi_Lin=" + SppiLin;
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSQLite = await UtilsSQLite.AbreConexion();

                bRet = (cRetSQLite.RESP_Status == 0);
                if (bRet)
                {
                    cRetSQLite = await UtilsSQLite.BorraItemStandBy(sPlan, sCapitulo, int.Parse(MultiId), int.Parse(SppiLin));
                    bRet = (cRetSQLite.RESP_Status == 0);
                }

                await UtilsSQLite.CierraConexion();
            }

            return bRet;
        }

        /// <summary>
        /// Returns the last phase of stand-by for a plan and chapter, or -1 when the call fails or
        /// the connection does not open.
        /// </summary>
        public static async Task<int> DevuelveUltimoPasoStandBy(string sPlan, string sCapitulo)
        {
            int iRet = -1;
            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

                string metodo = "DEVUELVE_ULTIMO_PASO_STANDBY";

                string strParam = "Token=" + Variables.cUsuario.Token;
                strParam = strParam + "&Plan=" + sPlan;
                strParam = strParam + "&Capitulo=" + sCapitulo;
                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    // Valor has to be an integer in text form; anything else makes int.Parse
                    // throw.
                    iRet = int.Parse(cRet.Valor);
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSql = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSql = await UtilsSQLite.AbreConexion();

                if (cRetSql.RESP_Status == 0)
                {
                    iRet = await UtilsSQLite.DevuelveUltimaFaseStandBy(sPlan, sCapitulo);
                }
                await UtilsSQLite.CierraConexion();
            }

            return iRet;
        }
        /// <summary>
        /// Moves a stand-by entry, identified by Multi_Id and Sppi_lin, into the multi-value
        /// records. Online the service also receives language, UCS and DescLin; offline only
        /// DescLin is passed on besides the keys.
        /// </summary>
        public static async Task<bool> PasarStandByAValoresMulti(string sPlan, string sCapitulo, int Multi_Id, int Sppi_lin, string DescLin)
        {
            bool bRet = false;
            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();

                string metodo = "PASAR_STANDBY_A_VALORES_MULTI";

                string strParam = "Token=" + Variables.cUsuario.Token;
                strParam = strParam + "&Plan=" + sPlan;
                strParam = strParam + "&Capitulo=" + sCapitulo;
                strParam = strParam + "&Multi_Id=" + Multi_Id.ToString();
                strParam = strParam + "&Sppi_lin=" + Sppi_lin.ToString();
                strParam = strParam + "&Idioma=" + Variables.cUsuario.Idioma;
                strParam = strParam + "&UCS=" + Variables.cUsuario.UCS;
                strParam = strParam + "&DescLin=" + DescLin;

                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSQLite = await UtilsSQLite.AbreConexion();
                // bRet records whether the connection opened, and gates the move below.
                if (cRetSQLite.RESP_Status == 0)
                {
                    bRet = true;
                }
                if (bRet)
                {
                    cRetSQLite = await UtilsSQLite.PasarStandByAValoresMulti(sPlan, sCapitulo, Multi_Id, Sppi_lin, DescLin);

                    bRet = (cRetSQLite.RESP_Status == 0);
                }

                await UtilsSQLite.CierraConexion();
            }

            return bRet;
        }
        /// <summary>
        /// Service-only load of the distinct values for a plan and chapter. They go into
        /// Variables.lListaSel, the same list CargaLista fills, so whichever ran last decides its
        /// contents.
        /// </summary>
        public static async Task<bool> Devuelve_Distinct_Ambitos(string sPlaCod,string sCapCod)
        {
             Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
            bool bRet = false;

            string metodo = "DEVUELVE_DISTINCT_AMBITOS";

            string strParam = "Token=" + Variables.cUsuario.Token;
            strParam = strParam + "&Plan=" + sPlaCod;
            strParam = strParam + "&Capitulo=" + sCapCod;

            cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
            Variables.RESP_Status = cRet.RESP_Status;
            Variables.RESP_Desc = cRet.RESP_Desc;

            if(cRet.RESP_Status == 0)
            {
                bRet = true;
                Variables.lListaSel = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(Utils.Descomprime_JSON(cRet.Valor));
            }
            return bRet;
        }
        /// <summary>
        /// Downloads the general info table and saves it to SQLite. A failed insert returns false
        /// and leaves its error in RESP_*.
        /// </summary>
        public static async Task<bool> DevuelveTablaInfogen()
        {
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
            bool bRet = false;

            string metodo = "DEVUELVE_TABLA_INFOGEN";

            string strParam = "Token=" + Variables.cUsuario.Token;
            cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
            Variables.RESP_Status = cRet.RESP_Status;
            Variables.RESP_Desc = cRet.RESP_Desc;

            if (cRet.RESP_Status == 0)
            {
                // No AbreConexion here: the insert relies on the connection opened by the caller,
                // as PassarOffline does.
                string sListaItems = Utils.Descomprime_JSON(cRet.Valor);

                ElementosSQLite.Cls_RetornoString_SQLite cRetSql = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSql = await UtilsSQLite.InsertaTablaInfogen(Newtonsoft.Json.JsonConvert.DeserializeObject<List<Cls_Tabla_Infogen>>(sListaItems));

                if (cRetSql.RESP_Status == 0)
                {
                    bRet = true;
                }
                else
                {
                    Variables.RESP_Status = cRetSql.RESP_Status;
                    Variables.RESP_Desc = cRetSql.RESP_Desc;
                }
            }

            return bRet;
        }
        /// <summary>
        /// Downloads every per-chapter parameter and stores them in SQLite on the caller's open
        /// connection, the source DevuelveValorCapituloParametroTCS reads offline.
        /// </summary>
        public static async Task<bool> DevuelveTablaValorCapituloTCS()
        {
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
            bool bRet = false;

            string metodo = "DEVUELVE_TODOS_CAPITULO_PARAMETRO_TCS";

            string strParam = "Token=" + Variables.cUsuario.Token;
            cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
            Variables.RESP_Status = cRet.RESP_Status;
            Variables.RESP_Desc = cRet.RESP_Desc;

            if (cRet.RESP_Status == 0)
            {
                string sListaItems = Utils.Descomprime_JSON(cRet.Valor);

                ElementosSQLite.Cls_RetornoString_SQLite cRetSql = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSql = await UtilsSQLite.InsertaTablaValorCapituloTCS(Newtonsoft.Json.JsonConvert.DeserializeObject<List<Cls_Parametro_Capitulo_TCS>>(sListaItems));

                if (cRetSql.RESP_Status == 0)
                {
                    bRet = true;
                }
            }

            return bRet;
        }
        /// <summary>
        /// Loads the general help list into Variables.lAyudaGeneral. CodDoc is sent empty, and
        /// Valor is read as plain JSON without Descomprime_JSON.
        /// </summary>
        public static async Task<bool> CargaAyudaGeneral()
        {
            bool bRet = false;

            if (Variables.Conexion == E_Conexion.ONLINE)
            {
                string metodo = "CARGA_AYUDA_GENERAL";

                string strParam = "Token=" + Variables.cUsuario.Token;
                strParam = strParam + "&CodDoc=";

                Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
                cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
                Variables.RESP_Status = cRet.RESP_Status;
                Variables.RESP_Desc = cRet.RESP_Desc;
                if (cRet.RESP_Status == 0)
                {
                    bRet = true;
                    Variables.lAyudaGeneral = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<Cls_StrCodigo_Descripcion>>(cRet.Valor);
                }
            }
            else
            {
                ElementosSQLite.Cls_RetornoString_SQLite cRetSQLite = new ElementosSQLite.Cls_RetornoString_SQLite();
                cRetSQLite = await UtilsSQLite.AbreConexion();

                bRet = (cRetSQLite.RESP_Status == 0);
                if (bRet)
                {
                    cRetSQLite = await UtilsSQLite.DevuelveAyudaGen();
                    bRet = (cRetSQLite.RESP_Status == 0);
                }

                await UtilsSQLite.CierraConexion();
            }

            return bRet;
        }
        /// <summary>
        /// Service-only download of the documentation chapters for a comma list of plans such as
        /// 'P1,P2', replacing Variables.lDocumentacionCapitulos.
        /// </summary>
        public static async Task<bool> OFFLINECargaCapitulosDoc(string sPlanes)
        {
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
            bool bRet = false;

            string metodo = "OFFLINE_CARGA_DOCUMENTACION_CAPITULOS"; // La llamada 

            string strParam = "Token=" + Variables.cUsuario.Token;
            strParam = strParam + "&Planes=" + sPlanes;

            cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
            Variables.RESP_Status = cRet.RESP_Status;
            Variables.RESP_Desc = cRet.RESP_Desc;
            if (cRet.RESP_Status == 0)
            {
                bRet = true;
                Variables.lDocumentacionCapitulos = Newtonsoft.Json.JsonConvert.DeserializeObject<IList<Cls_Capitulo_Documentacion>>(Utils.Descomprime_JSON(cRet.Valor));
            }
            return bRet;
        }
        /// <summary>
        /// Service-only download of the documentation items for a 'plan.chapter' comma list,
        /// replacing Variables.ItemsDocumentacion.
        /// </summary>
        public static async Task<bool> OFFLINECargaItemsDoc(string sPlanesCaps)
        {
            Cls_Retorno_CAMPO_STRING cRet = new Cls_Retorno_CAMPO_STRING();
            bool bRet = false;

            string metodo = "OFFLINE_CARGA_ITEMS_CONSULTA"; // La llamada 

            string strParam = "Token=" + Variables.cUsuario.Token;
            strParam = strParam + "&PlanesCaps=" + sPlanesCaps;

            cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING(metodo, strParam);
            Variables.RESP_Status = cRet.RESP_Status;
            Variables.RESP_Desc = cRet.RESP_Desc;
            if (cRet.RESP_Status == 0)
            {
                bRet = true;
                Variables.ItemsDocumentacion = Newtonsoft.Json.JsonConvert.DeserializeObject<Cls_Cabeceras_Valores_Documentacion>(Utils.Descomprime_JSON(cRet.Valor));
            }
            return bRet;
        }
        #endregion
        #region SQLite - PASAR A ONLINE - OFFLINE

        #region Pasar a online offline - funciones generales

        /// <summary>
        /// Builds the offline copy of the user's data: opens one SQLite connection, creates the
        /// tables, then runs each download-and-insert step in turn, each starting only if the
        /// status so far is 0. The first failing step's status and description are returned, and
        /// the connection is closed once at the end. The nested steps do not open connections
        /// themselves and depend on this one.
        /// </summary>
        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> PassarOffline(UserControls.CustomProgressBar barraProgreso)
        {
            ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();

            // Both bars restart from zero; NumeroCargas* tell the bar how many ticks make up each
            // stage.
            barraProgreso.ProgresoPrincipal = 0;
            barraProgreso.ProgresoSecundario = 0;

            barraProgreso.NumeroCargasPrincipales = 6;

            cRet = await UtilsSQLite.AbreConexion();

            if (cRet.RESP_Status == 0)
            {
                // Tables are created inside the same connection, before any insert can run.
                cRet = await UtilsSQLite.CreaTablas();
            }
            // Ticks run whether or not the step ran, so after a failure the bar still moves
            // through the remaining stages.
            barraProgreso.CargaPrincipalRealizada();

            // Each NumeroCargasSecundarias is set just before the group of steps whose inserts
            // tick the secondary bar.
            barraProgreso.NumeroCargasSecundarias = 3;
            if (cRet.RESP_Status == 0)
            {
                // HOY before ESPORADICAS: each call reloads Variables.lTareasPlanes and
                // lTareasCapitulos, so the lists left in memory afterwards are the sporadic ones.
                cRet = await SQLITEOFFLINECargaPlanes(barraProgreso, "HOY");
            }
            barraProgreso.CargaPrincipalRealizada();

            barraProgreso.NumeroCargasSecundarias = 4;
            if (cRet.RESP_Status == 0)
            {
                cRet = await SQLITEOFFLINECargaPlanes(barraProgreso, "ESPORADICAS");
            }
            barraProgreso.CargaPrincipalRealizada();

            barraProgreso.NumeroCargasSecundarias = 3;
            if (cRet.RESP_Status == 0)
            {
                cRet = await SQLITEOFFLINECargaPlanesDocumentacion(barraProgreso);
            }
            barraProgreso.CargaPrincipalRealizada();

            // From here on each remaining step gets one secondary tick, nine in all.
            barraProgreso.NumeroCargasSecundarias = 9;
            if (cRet.RESP_Status == 0)
            {
                cRet = await SQLITEOFFLINEDatosIncidencia(barraProgreso);
            }
            barraProgreso.CargaSecundariaRealizada();

            if (cRet.RESP_Status == 0)
            {
                cRet = await SQLITEOFFLINECargaAyuda(barraProgreso);
            }
            barraProgreso.CargaSecundariaRealizada();

            if (cRet.RESP_Status == 0)
            {
                cRet = await SQLITEOFFLINECargaAyudaGeneral(barraProgreso);
            }
            barraProgreso.CargaSecundariaRealizada();

            if (cRet.RESP_Status == 0)
            {
                // As written, this step returns a fresh result object, so the chain goes on
                // whatever the language download did.
                cRet = await SQLITEOFFLINEMensajes(barraProgreso);
            }
            barraProgreso.CargaSecundariaRealizada();

            if (cRet.RESP_Status == 0)
            {
                // The user row is stored after the data, with its connection state set to OFFLINE
                // by SQLITEGuardaUsuario.
                cRet = await SQLITEGuardaUsuario(barraProgreso);
            }
            barraProgreso.CargaSecundariaRealizada();

            if (cRet.RESP_Status == 0)
            {
                cRet = await SQLITEGuardaTablaInfoGen(barraProgreso);
            }
            barraProgreso.CargaSecundariaRealizada();

            if (cRet.RESP_Status == 0)
            {
                cRet = await SQLITEGuardaTablaParametroCapituloTCS(barraProgreso);
            }
            barraProgreso.CargaSecundariaRealizada();

            if (cRet.RESP_Status == 0)
            {
                cRet = await SQLITEGuardaTablaListas(barraProgreso);
            }
            barraProgreso.CargaSecundariaRealizada();

            if (cRet.RESP_Status == 0)
            {
                cRet = await SQLITEGUARDAStandByUltimasFases(barraProgreso);
            }
            barraProgreso.CargaSecundariaRealizada();

            // Closed once here, after every step that shares the connection has run or been
            // skipped.
            await UtilsSQLite.CierraConexion();

            return cRet;
        }

        #region Pasar a offline - datos que se cargaran
        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> SQLITEOFFLINECargaPlanes(UserControls.CustomProgressBar barraProgreso, string TipoTarea)
        {
            // Default result when nothing below replaces it, as when the plan list is empty and no
            // chapters are loaded.
            ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();

            //Carga los planes de las tareas
            string sTareaUi = "";
            // Only picks the label shown in the progress subtitle; other TipoTarea values show an
            // empty label.
            switch (TipoTarea)
            {
                case "HOY":
                    sTareaUi = Mensaje("T_tareas_hoy");
                    break;
                case "ESPORADICAS":
                    sTareaUi = Mensaje("T_tareas_espo");
                    break;
            }
            barraProgreso.subtitulo = Mensaje("I_Cargando") + " " + sTareaUi + " ( " + Mensaje("T_Plans") + " )";

            // bCargaOFFLINE is passed as true; CargaPlanes still reads the service only while
            // Variables.Conexion is ONLINE.
            if (await CargaPlanes(TipoTarea, true))
            {
                // Inserts the list CargaPlanes has just placed in Variables.lTareasPlanes.
                cRet = await UtilsSQLite.InsertaPlanes(Variables.lTareasPlanes);
                barraProgreso.CargaSecundariaRealizada();

                if (cRet.RESP_Status == 0)
                {
                    string sPlanes = "";
                    // Builds a comma list of plan codes: plans P1 and P2 give 'P1,P2,', and the
                    // trailing comma is then removed to leave 'P1,P2'.
                    for (int i = 0; i < Variables.lTareasPlanes.Count; i++)
                    {
                        sPlanes = sPlanes + Variables.lTareasPlanes[i].Pla_Cod + ",";
                    }
                    if (sPlanes.Length > 0)
                    {
                        sPlanes = sPlanes.Substring(0, sPlanes.Length - 1);
                    }

                    //Carga los capitulos de todos los planes
                    if (sPlanes != null && sPlanes != "")
                    {
                        // Runs only when at least one plan was loaded; otherwise the insert's
                        // result is returned.
                        cRet = await SQLITEOFFLINECargaCapitulos(barraProgreso, sPlanes, TipoTarea);
                    }
                }
            }
            else
            {
                // On a failed download the status and description are taken from Variables, where
                // CargaPlanes left them.
                cRet.RESP_Status = Variables.RESP_Status;
                cRet.RESP_Desc = Variables.RESP_Desc;
            }

            return cRet;
        }

        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> SQLITEOFFLINECargaCapitulos(UserControls.CustomProgressBar barraProgreso, string sPlanes, string TipoTarea)
        {
            ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();

            // Stays empty unless the chapter insert succeeds, so the stand-by step below would get
            // an empty list.
            string sPlanescapitulos = "";
            string sTareaUi = "";
            switch (TipoTarea)
            {
                case "HOY":
                    sTareaUi = Mensaje("T_tareas_hoy");
                    break;
                case "ESPORADICAS":
                    sTareaUi = Mensaje("T_tareas_espo");
                    break;
            }
            barraProgreso.subtitulo = Mensaje("I_Cargando") + " " + sTareaUi + " ( " + Mensaje("T_Capitols") + " )";

            if (await CargaCapitulosOFFLINEWS(sPlanes, TipoTarea))
            {
                // Inserts what CargaCapitulosOFFLINEWS has just placed in
                // Variables.lTareasCapitulos.
                cRet = await UtilsSQLite.InsertaCapitulos(Variables.lTareasCapitulos);
                barraProgreso.CargaSecundariaRealizada();

                if (cRet.RESP_Status == 0)
                {
                    for (int i = 0; i < Variables.lTareasCapitulos.Count; i++)
                    {
                        // One 'plan.chapter.type' entry per chapter: plan P1, chapter C2 with
                        // Stc_Cod 35 gives 'P1.C2.35'; entries are comma-joined and the last comma
                        // is removed.
                        sPlanescapitulos = sPlanescapitulos + Variables.lTareasCapitulos[i].Pla_Cod + "." + Variables.lTareasCapitulos[i].Cap_Cod + "." + Variables.lTareasCapitulos[i].Stc_Cod.ToString() + ",";
                    }
                    if (sPlanescapitulos.Length > 0)
                    {
                        sPlanescapitulos = sPlanescapitulos.Substring(0, sPlanescapitulos.Length - 1);
                    }

                    // Items are downloaded for every chapter in a single request.
                    cRet = await SQLITEOFFLINECargaItems(barraProgreso, sPlanescapitulos, TipoTarea);
                }
            }
            else
            {
                cRet.RESP_Status = Variables.RESP_Status;
                cRet.RESP_Desc = Variables.RESP_Desc;
            }

            // Only sporadic tasks have pending stand-by entries, so only they run this extra step.
            if (TipoTarea == "ESPORADICAS")
            {
                if (cRet.RESP_Status == 0)
                {
                    barraProgreso.CargaSecundariaRealizada();
                    cRet = await SQLITEOFFLINEStandBy(barraProgreso, sPlanescapitulos);

                    // Variables.RESP_* only replaces a successful result, so an SQLite insert
                    // error from that step is passed on.
                    if (cRet.RESP_Status == 0)
                    {
                        cRet.RESP_Status = Variables.RESP_Status;
                        cRet.RESP_Desc = Variables.RESP_Desc;
                    }
                }
            }
            

            return cRet;
        }

        //Carga los items de los capitulos
        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> SQLITEOFFLINECargaItems(UserControls.CustomProgressBar barraProgreso, string sPlanescapitulos, string TipoTarea)
        {
            // Downloads the items for every 'plan.chapter.type' entry in one request and inserts
            // them; on a failed download the status comes from Variables.
            ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();

            string sTareaUi = "";
            switch (TipoTarea)
            {
                case "HOY":
                    sTareaUi = Mensaje("T_tareas_hoy");
                    break;
                case "ESPORADICAS":
                    sTareaUi = Mensaje("T_tareas_espo");
                    break;
            }
            barraProgreso.subtitulo = Mensaje("I_Cargando") + " " + sTareaUi + " ( " + Mensaje("T_items") + ")";

            if (await CargaItemsOffline(sPlanescapitulos, TipoTarea))
            {
                // Inserts the list CargaItemsOffline has just replaced in
                // Variables.lRegistrosCapitulo.
                cRet = await UtilsSQLite.InsertaItems(Variables.lRegistrosCapitulo);
                barraProgreso.CargaSecundariaRealizada();
            }
            else
            {
                cRet.RESP_Status = Variables.RESP_Status;
                cRet.RESP_Desc = Variables.RESP_Desc;
            }

            return cRet;
        }

        //Carga las tareas pendientes de las tareas esporadicas
        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> SQLITEOFFLINEStandBy(UserControls.CustomProgressBar barraProgreso, string sPlanescapitulos)
        {
            // Downloads and stores the pending entries of the sporadic chapters in the same
            // 'plan.chapter.type' list.
            ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();


            barraProgreso.subtitulo = Mensaje("I_Cargando") + " " + Mensaje("T_tareas_espo") + " ( " + Mensaje("T_StandBy") + " )";
            if (await OFFLINECargaTareasPendientes(sPlanescapitulos))
            {
                // Inserts what OFFLINECargaTareasPendientes placed in
                // Variables.lOFFLINERegistrosStandBy.
                cRet = await UtilsSQLite.InsertaStandBy(Variables.lOFFLINERegistrosStandBy);
                barraProgreso.CargaSecundariaRealizada();
            }
            else
            {
                cRet.RESP_Status = Variables.RESP_Status;
                cRet.RESP_Desc = Variables.RESP_Desc;
            }


            return cRet;
        }
        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> SQLITEOFFLINEDatosIncidencia(UserControls.CustomProgressBar barraProgreso)
        {
            // Downloads all incident parameters through OFFLINECargaDatosIncidencia and inserts
            // them into SQLite.
            ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();
            barraProgreso.subtitulo = Mensaje("I_Cargando") + " " + Mensaje("T_incidencias");
            if (await OFFLINECargaDatosIncidencia())
            {
                // A failed download or insert stops the switch.
                cRet = await UtilsSQLite.InsertaParametrosIncidencia(Variables.cDatosInciencia);
            }
            else
            {
                cRet.RESP_Status = Variables.RESP_Status;
                cRet.RESP_Desc = Variables.RESP_Desc;
            }

            return cRet;
        }
        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> SQLITEOFFLINECargaAyuda(UserControls.CustomProgressBar barraProgreso)
        {
            // Gets the per-item help texts through OFFLINECargaAyudaItem, which queries SQLite
            // first, and inserts the result.
            ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();
            barraProgreso.subtitulo = Mensaje("I_Cargando") + " " + Mensaje("T_Ayudas");
            if (await OFFLINECargaAyudaItem())
            {
                // As in SQLITEOFFLINEDatosIncidencia, a failed insert stops the switch.
                cRet = await UtilsSQLite.InsertaAyudaItems(Variables.lAyudaItems);
            }
            else
            {
                cRet.RESP_Status = Variables.RESP_Status;
                cRet.RESP_Desc = Variables.RESP_Desc;
            }

            return cRet;
        }
        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> SQLITEOFFLINECargaAyudaGeneral(UserControls.CustomProgressBar barraProgreso)
        {
            // Downloads the general help through CargaAyudaGeneral, which reads the service only
            // while Variables.Conexion is ONLINE, and stores the list in SQLite.
            ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();
            barraProgreso.subtitulo = Mensaje("I_Cargando") + " " + Mensaje("T_Ayudas");
            if (await CargaAyudaGeneral())
            {
                await UtilsSQLite.InsertaAyudaGeneral(Variables.lAyudaGeneral);
            }
            else
            {
                cRet.RESP_Status = Variables.RESP_Status;
                cRet.RESP_Desc = Variables.RESP_Desc;
            }

            return cRet;
        }
        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> SQLITEOFFLINEMensajes(UserControls.CustomProgressBar barraProgreso)
        {
            // Saves the language texts into SQLite through CargaTextosIdioma with bCargaOFFLINE
            // set, in the user's current language.
            ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();
            barraProgreso.subtitulo = Mensaje("I_Cargando") + " " + Mensaje("T_TextosIdioma");

            await CargaTextosIdioma(Variables.cUsuario.Idioma, true);

            return cRet;
        }
        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> SQLITEGuardaUsuario(UserControls.CustomProgressBar barraProgreso)
        {
            barraProgreso.subtitulo = Mensaje("I_Cargando") + " " + Mensaje("T_usu");
            Variables.cUsuario.Idioma = Variables.cUsuario.Idioma;
            // The stored user carries OFFLINE as its connection state; SQLITEONLINEUpdateUsuario
            // writes ONLINE back when returning.
            Variables.cUsuario.EstadoConexion = (int)E_Conexion.OFFLINE;
            // The insert's own result becomes the step's result.
            return await UtilsSQLite.InsertaUsuario(Variables.cUsuario);
        }
        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> SQLITEGuardaTablaInfoGen(UserControls.CustomProgressBar barraProgreso)
        {
            // The next four steps wrap a bool-returning download: on false they copy
            // Variables.RESP_* into the result so the chain in PassarOffline stops with that
            // message.
            ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();

            barraProgreso.subtitulo = Mensaje("I_Cargando") + " " + Mensaje("T_InfoGen");
            if (!await DevuelveTablaInfogen())
            {
                cRet.RESP_Status = Variables.RESP_Status;
                cRet.RESP_Desc = Variables.RESP_Desc;
            }

            return cRet;
        }

        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> SQLITEGuardaTablaParametroCapituloTCS(UserControls.CustomProgressBar barraProgreso)
        {
            ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();

            // Shares the progress subtitle key of the previous step.
            barraProgreso.subtitulo = Mensaje("I_Cargando") + " " + Mensaje("T_InfoGen");
            if (!await DevuelveTablaValorCapituloTCS())
            {
                cRet.RESP_Status = Variables.RESP_Status;
                cRet.RESP_Desc = Variables.RESP_Desc;
            }

            return cRet;
        }
        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> SQLITEGuardaTablaListas(UserControls.CustomProgressBar barraProgreso)
        {
            ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();

            barraProgreso.subtitulo = Mensaje("I_Cargando") + " " + Mensaje("T_Listas");
            if (!await OFFLINECargaTodasListas())
            {
                cRet.RESP_Status = Variables.RESP_Status;
                cRet.RESP_Desc = Variables.RESP_Desc;
            }

            return cRet;
        }
        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> SQLITEGUARDAStandByUltimasFases(UserControls.CustomProgressBar barraProgreso)
        {
            ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();

            barraProgreso.subtitulo = Mensaje("I_Cargando") + " " + Mensaje("T_Varios");
            if (!await OFFLINECargaStandByUltimasFases())
            {
                cRet.RESP_Status = Variables.RESP_Status;
                cRet.RESP_Desc = Variables.RESP_Desc;
            }

            return cRet;
        }
        #endregion

        #region Pasar a offline - cargar informacion de incidencias (documentacion)
        /// <summary>
        /// Documentation chain: plans, then their chapters, then their items, each stage only after
        /// the previous insert succeeded.
        /// </summary>
        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> SQLITEOFFLINECargaPlanesDocumentacion(UserControls.CustomProgressBar barraProgreso)
        {
            ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();

            barraProgreso.subtitulo = Mensaje("I_Cargando") + " " + Mensaje("T_Documentacion") + "( " + Mensaje("T_Plans") + ")";
            if (await CargaDocPlanes())
            {
                barraProgreso.CargaSecundariaRealizada();

                // An empty plan list skips the insert and the chapter step.
                if (Variables.lDocumentacionPlanes.Count > 0)
                {
                    cRet = await UtilsSQLite.InsertaPlanesDoc(Variables.lDocumentacionPlanes);

                    if (cRet.RESP_Status == 0)
                    {
                        // Seeding with the first code avoids a trailing comma: codes P1, P2 and P3
                        // give 'P1,P2,P3'.
                        string sPlanes = Variables.lDocumentacionPlanes[0].Codigo;
                        for (int i = 1; i < Variables.lDocumentacionPlanes.Count; i++)
                        {
                            sPlanes = sPlanes + "," + Variables.lDocumentacionPlanes[i].Codigo;
                        }

                        //Carga los capitulos de todos los planes
                        cRet = await SQLITEOFFLINECargaCapitulosDocumentacion(barraProgreso, sPlanes);
                    }
                }
            }
            else
            {
                cRet.RESP_Status = Variables.RESP_Status;
                cRet.RESP_Desc = Variables.RESP_Desc;
            }

            return cRet;
        }

        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> SQLITEOFFLINECargaCapitulosDocumentacion(UserControls.CustomProgressBar barraProgreso, string sPlanes)
        {
            ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();

            string sPlanescapitulos = "";
            barraProgreso.subtitulo = Mensaje("I_Cargando") + " " + Mensaje("T_Documentacion") + "( " + Mensaje("T_Capitols") + ")";
            // Chapters of all the documentation plans in one request.
            if (await OFFLINECargaCapitulosDoc(sPlanes))
            {
                cRet = await UtilsSQLite.InsertaCapitulosDoc(Variables.lDocumentacionCapitulos);
                barraProgreso.CargaSecundariaRealizada();

                if (cRet.RESP_Status == 0)
                {
                    for (int i = 0; i < Variables.lDocumentacionCapitulos.Count; i++)
                    {
                        // Entries here are 'plan.chapter' without the chapter type, for example
                        // 'P1.C2'.
                        sPlanescapitulos = sPlanescapitulos + Variables.lDocumentacionCapitulos[i].Pla_Cod + "." + Variables.lDocumentacionCapitulos[i].Cap_Cod + ",";
                    }
                    if (sPlanescapitulos.Length > 0)
                    {
                        sPlanescapitulos = sPlanescapitulos.Substring(0, sPlanescapitulos.Length - 1);
                    }

                    cRet = await SQLITEOFFLINECargaItemsDocumentacion(barraProgreso, sPlanescapitulos);
                }
            }
            else
            {
                cRet.RESP_Status = Variables.RESP_Status;
                cRet.RESP_Desc = Variables.RESP_Desc;
            }

            return cRet;
        }

        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> SQLITEOFFLINECargaItemsDocumentacion(UserControls.CustomProgressBar barraProgreso, string sPlanescapitulos)
        {
            ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();

            barraProgreso.subtitulo = Mensaje("I_Cargando") + " " + Mensaje("T_Documentacion") + "( " + Mensaje("T_items") + ")";
            // Items of all those chapters in one request.
            if (await OFFLINECargaItemsDoc(sPlanescapitulos))
            {
                cRet = await UtilsSQLite.InsertaItemsDocumentacion(Variables.ItemsDocumentacion);
                barraProgreso.CargaSecundariaRealizada();
            }
            else
            {
                cRet.RESP_Status = Variables.RESP_Status;
                cRet.RESP_Desc = Variables.RESP_Desc;
            }

            return cRet;
        }

        #endregion
        #endregion
        #region Pasar a Online offline datos
        /// <summary>
        /// Uploads what was stored offline and marks the user as online again, over one SQLite
        /// connection that is closed at the end. Variables.RESP_* are cleared first because the
        /// stand-by upload appends to RESP_Desc instead of replacing it.
        /// </summary>
        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> PassarOnline(UserControls.CustomProgressBar barraProgreso)
        {
            // Without this reset, text left by an earlier call would precede any upload error
            // message.
            Variables.RESP_Status = 0;
            Variables.RESP_Desc = "";
            

            ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();

            barraProgreso.ProgresoPrincipal = 0;
            barraProgreso.ProgresoSecundario = 0;

            // Two principal stages: uploading items, then updating the user.
            barraProgreso.NumeroCargasPrincipales = 2;

            cRet = await UtilsSQLite.AbreConexion();

            if (cRet.RESP_Status == 0)
            {
                cRet = await SQLITEONLINEGuardaitems(barraProgreso);
            }
            barraProgreso.CargaPrincipalRealizada();

            // 99 counts as success throughout the upload, so the user is also switched back in
            // that case.
            if (cRet.RESP_Status == 0 || cRet.RESP_Status == 99)
            {
                // The update's own result is not kept; cRet still reports the upload.
                await SQLITEONLINEUpdateUsuario(barraProgreso);
            }
            barraProgreso.CargaPrincipalRealizada();

            barraProgreso.ProgresoPrincipal = 1;
            await UtilsSQLite.CierraConexion();

            return cRet;
        }

        /// <summary>
        /// Sets the user's connection state to ONLINE and writes it back to SQLite.
        /// </summary>
        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> SQLITEONLINEUpdateUsuario(UserControls.CustomProgressBar barraProgreso)
        {
            barraProgreso.subtitulo = Mensaje("T_Guardant") + " " + Mensaje("T_usu");
            Variables.cUsuario.EstadoConexion = (int)E_Conexion.ONLINE;
            return await UtilsSQLite.UpdateUsuario(Variables.cUsuario);
        }
        /// <summary>
        /// Uploads each chapter type in a fixed order: 30 to 37, then stand-by. Status -9999 means
        /// the service accepted some items and rejected others. In that case Valor holds one result
        /// per item: accepted items are deleted from SQLite, and rejected ones are gathered to show
        /// to the user. Status -999 means the connection was lost, and the remaining types are
        /// skipped. Any other status moves on to the next type, but an error among them is still
        /// returned at the end, so the user stays offline.
        /// </summary>
        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> SQLITEONLINEGuardaitems(UserControls.CustomProgressBar barraProgreso)
        {
            // Rejected items from every chapter type are collected here and shown once, in a
            // single popup at the end.
            List<APP_MivaRia.Objetos.Cls_ResultatsOFFON> listaResults = new List<APP_MivaRia.Objetos.Cls_ResultatsOFFON>();
            ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();
            // One secondary step for each upload below: types 30 to 37, then stand-by.
            barraProgreso.NumeroCargasSecundarias = 9;

            // Cleared only by status -999; once false, every remaining block is skipped, its
            // progress tick included.
            bool bSigue = true;
            // Error de un tipo anterior, que no deben tapar los estados de los siguientes
            int iStatusError = 0;
            string sDescError = "";
            // One subtitle covers all nine uploads.
            barraProgreso.subtitulo = Mensaje("T_Guardant") + " " + Mensaje("T_items");

            //carga los items de los tipos de capitulo 
            //MasterPlan - 30
            cRet = await GuardaItemsCapitulo((int)E_TipoCapitulo.MASTERPLANNING);
            barraProgreso.CargaSecundariaRealizada();
            if (cRet.RESP_Status == -9999)
            {
                //Eliminamos los que esten correctos y guardamos en una variable los que esten incorrectos
                List<Cls_Item_OFFON> items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Cls_Item_OFFON>>(Descomprime_JSON(cRet.Valor));
                foreach (Cls_Item_OFFON item in items)
                {
                    // Deletion happens item by item, so accepted items leave SQLite even when
                    // others in the same batch were rejected.
                    if (item.CodError == 0)
                    {   //Buen codigo, Eliminando item
                        await UtilsSQLite.EliminaItem(item, (int)E_TipoCapitulo.MASTERPLANNING);
                    }
                    else
                    {
                        listaResults.Add(new APP_MivaRia.Objetos.Cls_ResultatsOFFON { Estat = E_CodiEstat.INCORRECTE, Missatge = item.DescError});
                    }
                }
            }else if(cRet.RESP_Status == -999)
            {
                bSigue = false;
            }
            else if (cRet.RESP_Status != 0 && cRet.RESP_Status != 99)
            {
                // Remembers the failure. A later type that fails the same way overwrites it, so
                // only the last such error is reported at the end.
                iStatusError = cRet.RESP_Status;
                sDescError = cRet.RESP_Desc;
            }

            //Masterplan inspeccion sensorial - 31
            if (bSigue)
            {
                // Same handling as type 30, for MASTERPLANNING_INSPECCIONSENSORIAL.
                cRet = await GuardaItemsCapitulo((int)E_TipoCapitulo.MASTERPLANNING_INSPECCIONSENSORIAL);
                barraProgreso.CargaSecundariaRealizada();
                if (cRet.RESP_Status == -9999)
                {
                    //Eliminamos los que esten correctos y guardamos en una variable los que esten incorrectos
                    List<Cls_Item_OFFON> items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Cls_Item_OFFON>>(Descomprime_JSON(cRet.Valor));
                    foreach (Cls_Item_OFFON item in items)
                    {
                        if (item.CodError == 0)
                        {   //Buen codigo, Eliminando item
                            await UtilsSQLite.EliminaItem(item, (int)E_TipoCapitulo.MASTERPLANNING_INSPECCIONSENSORIAL);
                        }
                        else
                        {
                            listaResults.Add(new APP_MivaRia.Objetos.Cls_ResultatsOFFON { Estat = E_CodiEstat.INCORRECTE, Missatge = item.DescError });
                        }
                    }
                }
                else if (cRet.RESP_Status == -999)
                {
                    bSigue = false;
                }
                else if (cRet.RESP_Status != 0 && cRet.RESP_Status != 99)
                {
                    iStatusError = cRet.RESP_Status;
                    sDescError = cRet.RESP_Desc;
                }
            }

            //Masterplan vigilancia general refrigerado - 32
            if (bSigue)
            {
                // Same handling, for MASTERPLANNING_VIGILANCIAGENERALREFRIGERADOS.
                cRet = await GuardaItemsCapitulo((int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALREFRIGERADOS);
                barraProgreso.CargaSecundariaRealizada();
                if (cRet.RESP_Status == -9999)
                {
                    //Eliminamos los que esten correctos y guardamos en una variable los que esten incorrectos
                    List<Cls_Item_OFFON> items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Cls_Item_OFFON>>(Descomprime_JSON(cRet.Valor));
                    foreach (Cls_Item_OFFON item in items)
                    {
                        if (item.CodError == 0)
                        {   //Buen codigo, Eliminando item
                            await UtilsSQLite.EliminaItem(item, (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALREFRIGERADOS);
                        }
                        else
                        {
                            listaResults.Add(new APP_MivaRia.Objetos.Cls_ResultatsOFFON { Estat = E_CodiEstat.INCORRECTE, Missatge = item.DescError });
                        }
                    }
                }
                else if (cRet.RESP_Status == -999)
                {
                    bSigue = false;
                }
                else if (cRet.RESP_Status != 0 && cRet.RESP_Status != 99)
                {
                    iStatusError = cRet.RESP_Status;
                    sDescError = cRet.RESP_Desc;
                }
            }

            //Masterplan vigilancia general congelado - 33
            if (bSigue)
            {
                // Same handling, for MASTERPLANNING_VIGILANCIAGENERALCONGELADOS.
                cRet = await GuardaItemsCapitulo((int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALCONGELADOS);
                barraProgreso.CargaSecundariaRealizada();
                if (cRet.RESP_Status == -9999)
                {
                    //Eliminamos los que esten correctos y guardamos en una variable los que esten incorrectos
                    List<Cls_Item_OFFON> items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Cls_Item_OFFON>>(Descomprime_JSON(cRet.Valor));
                    foreach (Cls_Item_OFFON item in items)
                    {
                        if (item.CodError == 0)
                        {   //Buen codigo, Eliminando item
                            await UtilsSQLite.EliminaItem(item, (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALCONGELADOS);
                        }
                        else
                        {
                            listaResults.Add(new APP_MivaRia.Objetos.Cls_ResultatsOFFON { Estat = E_CodiEstat.INCORRECTE, Missatge = item.DescError });
                        }
                    }
                }
                else if (cRet.RESP_Status == -999)
                {
                    bSigue = false;
                }
                else if (cRet.RESP_Status != 0 && cRet.RESP_Status != 99)
                {
                    iStatusError = cRet.RESP_Status;
                    sDescError = cRet.RESP_Desc;
                }
            }

            //Masterplan control temperaturas horarias (2 horas) - 34
            if (bSigue)
            {
                // Same handling, for MASTERPLANNING_CONTROLTEMPERATURAS2HORAS.
                cRet = await GuardaItemsCapitulo((int)E_TipoCapitulo.MASTERPLANNING_CONTROLTEMPERATURAS2HORAS);
                barraProgreso.CargaSecundariaRealizada();
                if (cRet.RESP_Status == -9999)
                {
                    //Eliminamos los que esten correctos y guardamos en una variable los que esten incorrectos
                    List<Cls_Item_OFFON> items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Cls_Item_OFFON>>(Descomprime_JSON(cRet.Valor));
                    foreach (Cls_Item_OFFON item in items)
                    {
                        if (item.CodError == 0)
                        {   //Buen codigo, Eliminando item
                            await UtilsSQLite.EliminaItem(item, (int)E_TipoCapitulo.MASTERPLANNING_CONTROLTEMPERATURAS2HORAS);
                        }
                        else
                        {
                            listaResults.Add(new APP_MivaRia.Objetos.Cls_ResultatsOFFON { Estat = E_CodiEstat.INCORRECTE, Missatge = item.DescError });
                        }
                    }
                }
                else if (cRet.RESP_Status == -999)
                {
                    bSigue = false;
                }
                else if (cRet.RESP_Status != 0 && cRet.RESP_Status != 99)
                {
                    iStatusError = cRet.RESP_Status;
                    sDescError = cRet.RESP_Desc;
                }
            }

            //Tareas periodicos - 35
            if (bSigue)
            {
                // Same handling, for PERIODICOS.
                cRet = await GuardaItemsCapitulo((int)E_TipoCapitulo.PERIODICOS);
                barraProgreso.CargaSecundariaRealizada();
                if (cRet.RESP_Status == -9999)
                {
                    //Eliminamos los que esten correctos y guardamos en una variable los que esten incorrectos
                    List<Cls_Item_OFFON> items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Cls_Item_OFFON>>(Descomprime_JSON(cRet.Valor));
                    foreach (Cls_Item_OFFON item in items)
                    {
                        if (item.CodError == 0)
                        {   //Buen codigo, Eliminando item
                            await UtilsSQLite.EliminaItem(item, (int)E_TipoCapitulo.PERIODICOS);
                        }
                        else
                        {
                            listaResults.Add(new APP_MivaRia.Objetos.Cls_ResultatsOFFON { Estat = E_CodiEstat.INCORRECTE, Missatge = item.DescError });
                        }
                    }
                }
                else if (cRet.RESP_Status == -999)
                {
                    bSigue = false;
                }
                else if (cRet.RESP_Status != 0 && cRet.RESP_Status != 99)
                {
                    iStatusError = cRet.RESP_Status;
                    sDescError = cRet.RESP_Desc;
                }
            }

            //Tareas periodicos multivalor - 36
            if (bSigue)
            {
                // Same handling, for PERIODICOS_MULTIVALOR.
                cRet = await GuardaItemsCapitulo((int)E_TipoCapitulo.PERIODICOS_MULTIVALOR);
                barraProgreso.CargaSecundariaRealizada();
                if (cRet.RESP_Status == -9999)
                {
                    //Eliminamos los que esten correctos y guardamos en una variable los que esten incorrectos
                    List<Cls_Item_OFFON> items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Cls_Item_OFFON>>(Descomprime_JSON(cRet.Valor));
                    foreach (Cls_Item_OFFON item in items)
                    {
                        if (item.CodError == 0)
                        {   //Buen codigo, Eliminando item
                            await UtilsSQLite.EliminaItem(item, (int)E_TipoCapitulo.PERIODICOS_MULTIVALOR);
                        }
                        else
                        {
                            listaResults.Add(new APP_MivaRia.Objetos.Cls_ResultatsOFFON { Estat = E_CodiEstat.INCORRECTE, Missatge = item.DescError });
                        }
                    }
                }
                else if (cRet.RESP_Status == -999)
                {
                    bSigue = false;
                }
                else if (cRet.RESP_Status != 0 && cRet.RESP_Status != 99)
                {
                    iStatusError = cRet.RESP_Status;
                    sDescError = cRet.RESP_Desc;
                }
            }

            //Tareas esporadicas Plan de Limpieza (Agendamento) - 37
            if (bSigue)
            {
                // Same handling, for PAUS_INCICENTS.
                cRet = await GuardaItemsCapitulo((int)E_TipoCapitulo.PAUS_INCICENTS);
                barraProgreso.CargaSecundariaRealizada();
                if (cRet.RESP_Status == -9999)
                {
                    //Eliminamos los que esten correctos y guardamos en una variable los que esten incorrectos
                    List<Cls_Item_OFFON> items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Cls_Item_OFFON>>(Descomprime_JSON(cRet.Valor));
                    foreach (Cls_Item_OFFON item in items)
                    {
                        if (item.CodError == 0)
                        {   //Buen codigo, Eliminando item
                            await UtilsSQLite.EliminaItem(item, (int)E_TipoCapitulo.PAUS_INCICENTS);
                        }
                        else
                        {
                            listaResults.Add(new APP_MivaRia.Objetos.Cls_ResultatsOFFON { Estat = E_CodiEstat.INCORRECTE, Missatge = item.DescError });
                        }
                    }
                }
                else if (cRet.RESP_Status == -999)
                {
                    bSigue = false;
                }
                else if (cRet.RESP_Status != 0 && cRet.RESP_Status != 99)
                {
                    iStatusError = cRet.RESP_Status;
                    sDescError = cRet.RESP_Desc;
                }
            }

            //StandBy
            if (bSigue)
            {
                // Stand-by entries go through GuardaItemsStandBy; accepted ones are deleted with
                // the PAUS_INCICENTS chapter type.
                cRet = await GuardaItemsStandBy();
                barraProgreso.CargaSecundariaRealizada();
                if (cRet.RESP_Status == -9999)
                {
                    //Eliminamos los que esten correctos y guardamos en una variable los que esten incorrectos
                    List<Cls_Item_OFFON> items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Cls_Item_OFFON>>(Descomprime_JSON(cRet.Valor));
                    foreach (Cls_Item_OFFON item in items)
                    {
                        if (item.CodError == 0)
                        {   //Buen codigo, Eliminando item
                            await UtilsSQLite.EliminaItem(item, (int)E_TipoCapitulo.PAUS_INCICENTS);
                        }
                        else
                        {
                            listaResults.Add(new APP_MivaRia.Objetos.Cls_ResultatsOFFON { Estat = E_CodiEstat.INCORRECTE, Missatge = item.DescError });
                        }
                    }
                }
                else if (cRet.RESP_Status == -999)
                {
                    bSigue = false;
                }
                else if (cRet.RESP_Status != 0 && cRet.RESP_Status != 99)
                {
                    iStatusError = cRet.RESP_Status;
                    sDescError = cRet.RESP_Desc;
                }
            }

            //Abrimos popup avisando que items no se han guardado
            if (listaResults.Count > 0)
            {
                // Whatever ConteErrors returns for the list is passed as bAcceptar. With bAcceptar
                // true, the refuse button makes AbrePopUpResultados return null, which sets status
                // 15; any other close sets the status to 0.
                if (await AbrePopUpResultados(Mensaje("T_ResultatsOFFON"), listaResults, APP_MivaRia.Objetos.Cls_ResultatsOFFON.ConteErrors(listaResults)) == null)
                {
                    //No acepta rechazados, logoff
                    cRet.RESP_Status = 15;
                    cRet.RESP_Desc = "Canvi refusat";
                }
                else { cRet.RESP_Status = 0; }
            }
            // A remembered failure wins over a success. Example: type 30 returns -9999 with one
            // accepted and one rejected item, type 31 fails with status 3, the rest succeed; after
            // the popup is accepted the status is 0, and here it becomes 3, so the user stays
            // offline.
            if (iStatusError != 0 && (cRet.RESP_Status == 0 || cRet.RESP_Status == 99))
            {
                cRet.RESP_Status = iStatusError;
                cRet.RESP_Desc = sDescError;
            }

            return cRet;
        }
        /// <summary>
        /// Reads the stored items of one chapter type and uploads them. When the read fails or
        /// finds nothing, its own result is returned and no request is sent.
        /// </summary>
        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> GuardaItemsCapitulo(int iTipoCap)
        {
            ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();
            Cls_Retorno_CAMPO_STRING cRetWS = new Cls_Retorno_CAMPO_STRING();




            // The count check below reads Variables.lItemsAGuardar after this query.
            cRet = await UtilsSQLite.DevuelveItemsAGuardar(iTipoCap);
            if (cRet.RESP_Status == 0 && Variables.lItemsAGuardar.Count > 0)
            {
                cRetWS = await GuardarValoresItemsOFFON(Variables.lItemsAGuardar, iTipoCap);

                cRet.RESP_Status = cRetWS.RESP_Status;
                cRet.RESP_Desc = cRetWS.RESP_Desc;
                // Valor is copied so that on -9999 the caller can unpack the per-item results.
                cRet.Valor = cRetWS.Valor;
            }
            return cRet;
        }
        /// <summary>
        /// Stand-by counterpart of GuardaItemsCapitulo. On an upload failure it copies
        /// Variables.RESP_*, where GuardaStandByOFFON has appended the error.
        /// </summary>
        public static async Task<ElementosSQLite.Cls_RetornoString_SQLite> GuardaItemsStandBy()
        {
            ElementosSQLite.Cls_RetornoString_SQLite cRet = new ElementosSQLite.Cls_RetornoString_SQLite();

            cRet = await UtilsSQLite.DevuelveItemsStandByAGuardar();
            if (cRet.RESP_Status == 0 && Variables.lItemsStandByAGuardar.Count > 0)
            {
                if (!await GuardaStandByOFFON(Variables.lItemsStandByAGuardar))
                {
                    cRet.RESP_Status = Variables.RESP_Status;
                    cRet.RESP_Desc = Variables.RESP_Desc;
                }
            }
            return cRet;
        }
        #endregion
        #endregion
        #region ModalPopUp
        /// <summary>
        /// Shows a yes/no style question chosen by sCodi and returns the text reported by the
        /// button pressed.
        /// </summary>
        public static async Task<string> ModalPregunta(Page pag, string sCodi)
        {
            string sMensaje = "";
            string sOp1 = "";
            string sOp2 = "";
            bool btnAtrasActivat = false;
            // ToUpper makes the code case-insensitive: 'passaonline' selects the PASSAONLINE
            // question.
            switch (sCodi.ToUpper())
            {
                case "SORTIRSENSEGUARDAR":
                    sMensaje = Mensaje("P_salir_sin_guardar");
                    sOp1 = Mensaje("T_Si");
                    sOp2 = Mensaje("T_No");
                    break;
                case "SALIRINCIDENCIA":
                    sMensaje = Mensaje("T_SalirIncidencia");
                    sOp1 = Mensaje("T_Si");
                    sOp2 = Mensaje("T_No");
                    break;
                case "ELIMINARREGISTRE":
                    sMensaje = Mensaje("T_EliminarRegistro");
                    sOp1 = Mensaje("T_Si");
                    sOp2 = Mensaje("T_No");
                    break;
                case "ELIMINARINCIDENCIA":
                    sMensaje = Mensaje("T_EliminarIncidencia");
                    sOp1 = Mensaje("T_Si");
                    sOp2 = Mensaje("T_No");
                    break;
                case "ELIMINARSTANDBY":
                    sMensaje = Mensaje("T_EliminarStandBy");
                    sOp1 = Mensaje("T_Si");
                    sOp2 = Mensaje("T_No");
                    break;
                case "CAMERAGALERIA":
                    sMensaje = Mensaje("T_ElegirOpcion");
                    sOp1 = Mensaje("T_Camara");
                    sOp2 = Mensaje("T_Galeria");
                    // Only the camera/gallery choice enables the back button.
                    btnAtrasActivat = true;
                    break;
                case "GUARDARREGISTRES":
                    sMensaje = Mensaje("T_GuardarRegistros");
                    sOp1 = Mensaje("T_Si");
                    sOp2 = Mensaje("T_No");
                    break;
                case "GUARDARINCIDENCIA":
                    sMensaje = Mensaje("T_GuardarIncidencia");
                    sOp1 = Mensaje("T_Si");
                    sOp2 = Mensaje("T_No");
                    break;
                case "TANCARINCIDENCIA":
                    sMensaje = Mensaje("I_cerrar_inci_confirmar");
                    sOp1 = Mensaje("T_Si");
                    sOp2 = Mensaje("T_No");
                    break;
                case "PASSAONLINE":
                    sMensaje = Mensaje("P_PassOnline");
                    sOp1 = Mensaje("T_Si");
                    sOp2 = Mensaje("T_No");
                    break;
                // Unknown codes show a generic question with a single option; sOp2 stays empty.
                default:
                    sMensaje = Mensaje("T_PreguntaDefault");
                    sOp1 = Mensaje("T_salir");
                    break;
            }
            return await AbreModal(sMensaje, sOp1, sOp2, btnAtrasActivat);
        }

        /// <summary>
        /// Generic two-button popup. Each button handler completes the popup's TaskCompletionSource
        /// with its text, and the method awaits that task between pushing and popping the page, so
        /// it returns only once a button has been pressed.
        /// </summary>
        public static async Task<string> AbreModal(string pregunta, string op1, string op2, bool btnAtrasActivat)
        {
            APP_MivaRia.UserControls.PopUpDialog.ModalPreguntaBase modalView = new APP_MivaRia.UserControls.PopUpDialog.ModalPreguntaBase(pregunta, op1, op2, btnAtrasActivat);
            APP_MivaRia.UserControls.PopUpDialog.InputAlertDialog<string> popup = new APP_MivaRia.UserControls.PopUpDialog.InputAlertDialog<string>(modalView);

            modalView.BTN_1EventHandler += (sender, obj) =>
            {
                // The result is read from the sender, the view that raised the event.
                popup.PageClosedTaskCompletionSource.SetResult(((APP_MivaRia.UserControls.PopUpDialog.ModalPreguntaBase)sender).sBtn_1);
            };

            modalView.BTN_2EventHandler += (sender, obj) =>
            {
                popup.PageClosedTaskCompletionSource.SetResult(((APP_MivaRia.UserControls.PopUpDialog.ModalPreguntaBase)sender).sBtn_2);
            };

            // Pushed, awaited and popped in this order: the page stays on screen until a handler
            // completes the task.
            await PopupNavigation.Instance.PushAsync(popup, true);
            string result = await popup.PageClosedTask;
            await PopupNavigation.Instance.PopAsync(true);
            return result;
        }

        /// <summary>
        /// Popup listing results. Accept returns the Audt_G_Aceptar text. Refuse returns null only
        /// when bAcceptar is true; otherwise refuse returns the same text as accept, so the caller
        /// cannot tell the two apart.
        /// </summary>
        public static async Task<string> AbrePopUpResultados(string sTitulo, List<APP_MivaRia.Objetos.Cls_ResultatsOFFON> elementos, bool bAcceptar = false)
        {
            APP_MivaRia.UserControls.PopUpDialog.PopUpResultados modalView = new APP_MivaRia.UserControls.PopUpDialog.PopUpResultados(sTitulo, elementos, bAcceptar);
            APP_MivaRia.UserControls.PopUpDialog.InputAlertDialog<string> popup = new APP_MivaRia.UserControls.PopUpDialog.InputAlertDialog<string>(modalView);

            modalView.BTN_RefusarEventHandler += (sender, obj) =>
            {
                if (!((APP_MivaRia.UserControls.PopUpDialog.PopUpResultados)sender).bAcceptar)
                {
                    popup.PageClosedTaskCompletionSource.SetResult(Mensaje("Audt_G_Aceptar"));
                }
                else
                {
                    popup.PageClosedTaskCompletionSource.SetResult(null);
                }

            };

            modalView.BTN_AcceptarEventHandler += (sender, obj) =>
            {
                popup.PageClosedTaskCompletionSource.SetResult(Mensaje("Audt_G_Aceptar"));
            };

            await PopupNavigation.Instance.PushAsync(popup, true);
            string result = await popup.PageClosedTask;
            await PopupNavigation.Instance.PopAsync(true);
            return result;

        }


        /// <summary>
        /// Asks for a collaborator value: returns sResultado on save, or null on cancel.
        /// </summary>
        public static async Task<string> AbreModalColaborador()
        {
            APP_MivaRia.UserControls.PopUpDialog.ModalColaborador modalView = new APP_MivaRia.UserControls.PopUpDialog.ModalColaborador();
            APP_MivaRia.UserControls.PopUpDialog.InputAlertDialog<string> popup = new APP_MivaRia.UserControls.PopUpDialog.InputAlertDialog<string>(modalView);

            modalView.BTN_CancelarEventHandler += (sender, obj) =>
            {
                popup.PageClosedTaskCompletionSource.SetResult(null);
            };

            modalView.BTN_GuardarEventHandler += (sender, obj) =>
            {
                popup.PageClosedTaskCompletionSource.SetResult(((APP_MivaRia.UserControls.PopUpDialog.ModalColaborador)sender).sResultado);
            };

            await PopupNavigation.Instance.PushAsync(popup, true);
            string result = await popup.PageClosedTask;
            await PopupNavigation.Instance.PopAsync(true);
            return result;



        }
        /// <summary>
        /// Shows an image popup and returns at once; async void, so no result and no pop here.
        /// </summary>
        public static async void AbreImagen(Xamarin.Forms.Image img)
        {
            APP_MivaRia.UserControls.PopUpDialog.PopUpModalImagen modalView = new APP_MivaRia.UserControls.PopUpDialog.PopUpModalImagen(img);
            APP_MivaRia.UserControls.PopUpDialog.InputAlertDialog<string> popup = new APP_MivaRia.UserControls.PopUpDialog.InputAlertDialog<string>(modalView);
            await PopupNavigation.Instance.PushAsync(popup, true);
        }

        /// <summary>
        /// Attachment popup guarded by Variables.bModalAdjuntoAbierto: a second call while one is
        /// open returns null at once instead of stacking another popup. The flag is cleared after
        /// the popup has been popped.
        /// </summary>
        public static async Task<Cls_Documento_Adjunto> AbreModalAdjunto(string Plan, string Capitulo, int Linea, int ItemCod, Cls_Documento_Adjunto cDocAdjunto)
        {
            if (!Variables.bModalAdjuntoAbierto)
            {
                Variables.bModalAdjuntoAbierto = true;
                APP_MivaRia.UserControls.PopUpDialog.ModalAdjunto modalView = new APP_MivaRia.UserControls.PopUpDialog.ModalAdjunto(Plan, Capitulo, Linea, ItemCod, cDocAdjunto);
                APP_MivaRia.UserControls.PopUpDialog.InputAlertDialog<Cls_Documento_Adjunto> popup = new APP_MivaRia.UserControls.PopUpDialog.InputAlertDialog<Cls_Documento_Adjunto>(modalView);

                modalView.BTN_GuardarEventHandler += (sender, obj) =>
                {
                    // Save returns the attachment held by the view; exit returns null.
                    popup.PageClosedTaskCompletionSource.SetResult(((APP_MivaRia.UserControls.PopUpDialog.ModalAdjunto)sender).cDocAdj);
                };

                modalView.BTN_SalirEventHandler += (sender, obj) =>
                {
                    popup.PageClosedTaskCompletionSource.SetResult(null);
                };

                await PopupNavigation.Instance.PushAsync(popup, true);
                Cls_Documento_Adjunto result = await popup.PageClosedTask;
                await PopupNavigation.Instance.PopAsync(true);

                Variables.bModalAdjuntoAbierto = false;
                return result;
            }
            else
            {
                return null;
            }
        }
        #endregion
        #region Funciones peticiones formularios/capitulos
        /// <summary>
        /// Description of plan codi from Variables.lTareasPlanes, first match only; an empty string
        /// when the list is null or has no match. codi must not be null, since codi.Equals is
        /// called on it.
        /// </summary>
        public static string BuscaDescPlan(string codi)
        {
            if (Variables.lTareasPlanes != null)
            {
                foreach (Cls_TareasPlanes p in Variables.lTareasPlanes)
                {
                    if (codi.Equals(p.Pla_Cod))
                    {
                        return p.Pla_Desc;
                    }
                }
            }


            return "";
        }
        /// <summary>
        /// Same lookup by chapter code in Variables.lTareasCapitulos. The plan is not compared, so
        /// chapters sharing a code in different plans give the first one found.
        /// </summary>
        public static string BuscaDescCap(string codi)
        {
            if (Variables.lTareasCapitulos != null)
            {
                foreach (Cls_TareasCapitulos p in Variables.lTareasCapitulos)
                {
                    if (codi.Equals(p.Cap_Cod))
                    {
                        return p.Cap_Desc;
                    }
                }
            }

            return "";
        }
        /// <summary>
        /// Chapter type (Stc_Cod) by chapter code, or -1 when none matches.
        /// </summary>
        public static int BuscaTipoCap(string codi)
        {
            if (Variables.lTareasCapitulos != null)
            {
                foreach (Cls_TareasCapitulos p in Variables.lTareasCapitulos)
                {
                    if (codi.Equals(p.Cap_Cod))
                    {
                        return p.Stc_Cod;
                    }
                }
            }

            return -1;
        }
        /// <summary>
        /// iCodi is a position in Variables.lRegistrosCapitulo, not a code; a position outside the
        /// list throws ArgumentOutOfRangeException.
        /// </summary>
        public static string BuscaDescRegistre(int iCodi)
        {
            if (Variables.lRegistrosCapitulo != null)
            {
                    return Variables.lRegistrosCapitulo[iCodi].Valor;
            }
            return "";
        }
        /// <summary>
        /// True when the item at position iCodi has an incident; -1 in Incidencia_Tipo means none.
        /// </summary>
        public static bool teIncidencia(int iCodi)
        {
            if (Variables.lRegistrosCapitulo != null)
            {
                if (Variables.lRegistrosCapitulo[iCodi].Incidencia_Tipo != -1)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Current value (ValorContingut) of the item at position iCodi.
        /// </summary>
        public static string BuscarValorRegistro(int iCodi)
        {
            if (Variables.lRegistrosCapitulo != null)
            {
                return Variables.lRegistrosCapitulo[iCodi].ValorContingut;
            }
            return "";
        }
#endregion
        #region FUNCIONES PROYECTO

        /// <summary>
        /// Replaces Variables.dTextosIdioma with the fixed texts needed before the service texts
        /// exist, such as connection and login errors. 'ES' and 'CA' are the only languages filled;
        /// any other code leaves the dictionary empty, and Mensaje then returns '#' plus the key.
        /// </summary>
        public static void CargaTextosLogin(string Idioma)
        {
            Variables.dTextosIdioma = new Dictionary<string, string>();

            Variables.dTextosIdioma.Clear();

            if (Idioma == "ES")
            {
                Variables.dTextosIdioma.Add("T_IDIOMA_CAS", "Castellano");
                Variables.dTextosIdioma.Add("T_IDIOMA_CAT", "Catalán");
                Variables.dTextosIdioma.Add("T_TCS", "TCS");
                Variables.dTextosIdioma.Add("T_USUARIO", "USUARIO");
                Variables.dTextosIdioma.Add("T_CONTRASENA", "CONTRASEÑA");
                Variables.dTextosIdioma.Add("T_LOGIN", "Login");
                // The year is read from the device clock each time the texts are built.
                Variables.dTextosIdioma.Add("T_EMPRESA", "©-" + System.DateTime.Now.Year.ToString() + " Ejemplo Software, S.L.");
                Variables.dTextosIdioma.Add("T_VERSION", "Ver ");
                Variables.dTextosIdioma.Add("I_IniciaSesion", "Iniciando Sesión...");
                Variables.dTextosIdioma.Add("E_ErrorConexion", "No se ha encontrado una conexion a internet estable.");
                Variables.dTextosIdioma.Add("E_ErrorWebService", "Error al conectarse con el WebService.");
                Variables.dTextosIdioma.Add("E_ERROR", "Error general");
                Variables.dTextosIdioma.Add("E_ErrorInicioSes", "No se ha podido iniciar sesión ");
                Variables.dTextosIdioma.Add("E_ErrorCargaMens", "Error al cargar los textos de idioma");
                Variables.dTextosIdioma.Add("E_ErrorDatosWs", "Error al recibir datos del Ws");
                Variables.dTextosIdioma.Add("T_OK", "OK");
                Variables.dTextosIdioma.Add("E_SesionCaducada", "Sesion Caducada");
                Variables.dTextosIdioma.Add("T_ContinuaTrabajando", "Para continuar trabajando, inicie sesión de nuevo.");
            }
            else if (Idioma == "CA")
            {
                Variables.dTextosIdioma.Add("T_IDIOMA_CAS", "Castellà");
                Variables.dTextosIdioma.Add("T_IDIOMA_CAT", "Català");
                Variables.dTextosIdioma.Add("T_TCS", "TCS");
                Variables.dTextosIdioma.Add("T_USUARIO", "USUARI");
                Variables.dTextosIdioma.Add("T_CONTRASENA", "CONTRASENYA");
                Variables.dTextosIdioma.Add("T_LOGIN", "Login");
                Variables.dTextosIdioma.Add("T_EMPRESA", "©-" + System.DateTime.Now.Year.ToString() + " Ejemplo Software, S.L.");
                Variables.dTextosIdioma.Add("T_VERSION", "Ver ");
                Variables.dTextosIdioma.Add("I_IniciaSesion", "Iniciant Sessió...");
                Variables.dTextosIdioma.Add("E_ErrorConexion", "No s'ha trobat una conexio a internet estable.");
                Variables.dTextosIdioma.Add("E_ErrorWebService", "Error al connectar-se en el WebService.");
                Variables.dTextosIdioma.Add("E_ERROR", "Error general");
                Variables.dTextosIdioma.Add("E_ErrorInicioSes", "No s'ha pogut iniciar sessió");
                Variables.dTextosIdioma.Add("E_ErrorCargaMens", "Error al carregar els textos d'idioma");
                Variables.dTextosIdioma.Add("E_ErrorDatosWs", "Error al rebre dades del Ws");
                Variables.dTextosIdioma.Add("T_OK", "OK");
                Variables.dTextosIdioma.Add("E_SesionCaducada", "Sessió Caducada");
                Variables.dTextosIdioma.Add("T_ContinuaTrabajando", "Per continuar treballant incia sessió de nou");
            }

        }
        /// <summary>
        /// Rebuilds the dictionary from the login texts and then adds every service message.
        /// Dictionary.Add throws on a duplicate key, so service codes must be distinct from each
        /// other and from the login keys.
        /// </summary>
        public static void CargaDictIdiomas(IList<Cls_MensajesIdioma> lIdiomas, string Idioma)
        {
            CargaTextosLogin(Idioma);

            foreach (Cls_MensajesIdioma cMensaje in lIdiomas)
            {
                Variables.dTextosIdioma.Add(cMensaje.Codigo, cMensaje.Descripcion);
            }
        }
        /// <summary>
        /// Looks a text up by code. A missing key, or a dictionary not yet created, returns '#'
        /// plus the code, for example '#T_OK', so untranslated texts show up on screen instead of
        /// stopping the app.
        /// </summary>
        public static string Mensaje(string Codigo)
        {
            try
            {
                return Variables.dTextosIdioma[Codigo];
            }
            catch (Exception c)
            {
                return "#" + Codigo;
            }
        }

        /// <summary>
        /// Checks a form before saving and prepares what is sent. It works on clones, so the
        /// caller's items are left as they were; accepted clones, stamped with the user code, go
        /// into Variables.lItemsAGuardar. A false result also sets RESP_Desc to E_faltan_campos. A
        /// type with no case in the switch below, such as MASTERPLANNING, returns false.
        /// </summary>
        public static bool CompruebaItems(IList<Cls_Item> ListaItems, int TipoCap)
        {
            bool resultado = false; //Comprueba si hay algun item con valor o si la variable esta vacia o nula

            bool bContinuar = false;
            // Cloning lets the conversions below, such as time to minutes, change what is sent
            // without changing what the form shows.
            IList<Cls_Item> ListaItemsClon = ClonaListaItems(ListaItems); //Clonamos los items para realizar los datos precisos en el foreach
            if(Variables.lItemsAGuardar == null)
            {
                Variables.lItemsAGuardar = new List<Cls_Item>();
            }
            // Cleared on every call, so the list holds only the result of the latest check.
            Variables.lItemsAGuardar.Clear();

            switch (TipoCap)
            {
                // Types 31 and 32 save only the items that have a value or an incident (the hidden
                // I/Y items carry only their incident). A single filled item is enough for success.
                case (int)E_TipoCapitulo.MASTERPLANNING_INSPECCIONSENSORIAL:
                case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALREFRIGERADOS:
                    resultado = false;
                    foreach (Cls_Item item in ListaItemsClon)
                    {
                        if ((item.ValorContingut != "" && item.ValorContingut != null) || item.Incidencia_Tipo != -1)
                        {
                            resultado = true;

                            item.UserValue = Variables.cUsuario.UsuarioCod;
                            Variables.lItemsAGuardar.Add(item);
                        }
                    }
                    break;

                // Items come in pairs, a value followed by its incident item. A pair is saved only
                // when both parts are filled: in a list of four, items 0 and 1 form the first pair
                // and items 2 and 3 the second.
                case (int)E_TipoCapitulo.PERIODICOS:
                    for (int i = 0; i <= ListaItemsClon.Count - 1; i = i + 2)   //Son parejas de registros( valor / incidencia)
                    {
                        if (ListaItemsClon[i].ValorContingut != "" && ListaItemsClon[i].ValorContingut != null && ListaItemsClon[i + 1].ValorContingut != "" && ListaItemsClon[i + 1].ValorContingut != null)
                        {
                            resultado = true;

                            ListaItemsClon[i].UserValue = Variables.cUsuario.UsuarioCod;
                            ListaItemsClon[i + 1].UserValue = Variables.cUsuario.UsuarioCod;

                            Variables.lItemsAGuardar.Add(ListaItemsClon[i]);
                            Variables.lItemsAGuardar.Add(ListaItemsClon[i + 1]);
                        }
                    }
                    break;

                case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALCONGELADOS:
                case (int)E_TipoCapitulo.MASTERPLANNING_CONTROLTEMPERATURAS2HORAS:
                case (int)E_TipoCapitulo.PERIODICOS_MULTIVALOR:    //Tareas periodicos MultiValor
                case (int)E_TipoCapitulo.PAUS_INCICENTS:    //Tareas esporadicas Plan de Limpieza (Agendamento)
                    // resultado is reset for each item, so after the loop it reflects the last
                    // item handled, or false if the loop broke early.
                    foreach (Cls_Item item in ListaItemsClon)
                    {
                        resultado = false;
                        bContinuar = false;

                        // For PAUS_INCICENTS only items of the current phase
                        // (Variables.iFaseActual), or with no phase (-1), are checked and saved;
                        // the others are skipped.
                        if (TipoCap == (int)E_TipoCapitulo.PAUS_INCICENTS)
                        {//Si son esporadicas, solo los items de la fase actual
                            if (item.iNumPaso == -1 || Variables.iFaseActual == item.iNumPaso)
                            {
                                bContinuar = true;
                            }
                        }
                        else
                        {
                            bContinuar = true;
                        }


                        if (bContinuar)
                        {
                            switch (item.Tipo)
                            {

                                case "A":   //Imagen
                                    if (item.ValorContingut != "" && item.ValorContingut != null)
                                    {
                                        string sValor;
                                        // Image values are split on '^'.
                                        // 'name^data:image/png;base64,XXXX^extra' becomes
                                        // 'name^XXXX^extra': only the part after the first comma
                                        // of the second field is kept.
                                        string[] sValores = item.ValorContingut.Split('^');
                                        if (sValores.Length > 1)
                                        {
                                            sValor = sValores[0];
                                            if (sValores[1].Contains("base64,"))
                                            {
                                                sValor = sValor + "^" + sValores[1].Split(',')[1];
                                            }
                                            else
                                            {
                                                sValor = sValor + "^" + sValores[1];
                                            }
                                            if (sValores.Length > 2)
                                            {
                                                sValor = sValor + "^" + sValores[2];
                                            }
                                            item.ValorContingut = sValor;
                                        }
                                        else
                                        {
                                            // A single-part value keeps only what follows the
                                            // first comma when it holds a data prefix.
                                            if (item.ValorContingut.Contains("base64,"))
                                            {
                                                item.ValorContingut = item.ValorContingut.Split(',')[1];
                                            }
                                        }

                                        resultado = true;
                                    }

                                    break;

                                case "C":   //Tiempo
                                    if (item.ValorContingut != "" && item.ValorContingut != null)
                                    {
                                        // 'hh:mm:ss' becomes minutes rounded to two decimals:
                                        // '01:30:30' gives 60 + 30 + 0.5 = 90.5. Parsing and
                                        // ToString use the current culture, so the decimal
                                        // separator follows the device settings.
                                        double _hh = double.Parse(item.ValorContingut.Split(':')[0]);
                                        double _mm = double.Parse(item.ValorContingut.Split(':')[1]);
                                        double _ss = double.Parse(item.ValorContingut.Split(':')[2]);

                                        item.ValorContingut = System.Math.Round((_hh * 60) + _mm + (_ss / 60), 2).ToString();

                                        resultado = true;
                                    }
                                    break;

                                case "G":   //Opcion ( Tarea )
                                case "J":   //Texto
                                case "O":   //Hora
                                case "S":   //Lista
                                case "T":   //Fecha
                                    if (item.ValorContingut != "" && item.ValorContingut != null)
                                    {
                                        // Apostrophes are replaced with ´ before sending: "it's"
                                        // becomes 'it´s'.
                                        if (item.ValorContingut.Contains("'"))
                                        {
                                            item.ValorContingut = item.ValorContingut.Replace("'", "´");
                                        }
                                        resultado = true;
                                    }
                                    break;

                                // These item types count as filled whatever their value.
                                case "I":
                                case "Y":
                                    resultado = true;
                                    break;
                                case "P":
                                    // A null value becomes an empty string, so the item is sent
                                    // with ''.
                                    if (item.ValorContingut == null)
                                        item.ValorContingut = "";
                                    resultado = true;
                                    break;
                                default:    //Cualquier otro tipo
                                    if (item.ValorContingut != "" && item.ValorContingut != null)
                                    {
                                        resultado = true;
                                    }
                                    break;
                            }
                        }

                        if (bContinuar)
                        {
                            if (!resultado)
                            {
                                // The first checked item left empty stops the loop, and the check
                                // fails with the items accepted so far already in lItemsAGuardar.
                                break;
                            }
                            item.UserValue = Variables.cUsuario.UsuarioCod;
                            Variables.lItemsAGuardar.Add(item);
                        }
                        else {
                            // A skipped item does not fail the check.
                            resultado = true;
                        }
                        
                    }
                    break;

            }

            if (!resultado)
            {
                Variables.RESP_Desc = Mensaje("E_faltan_campos");
            }
            return resultado;
        }
        /// <summary>
        /// Picks the tick image for 'N', 'S' or any other value, including null.
        /// </summary>
        public static string SeleccionaImagenTick(string sValor)
        {
            string sRet = "";
            switch (sValor)
            {
                case "N":
                    sRet = "img_RedCross.png";
                    break;
                case "S":
                    sRet = "img_tickVerde.png";
                    break;
                default:
                    sRet = "img_tickBlanco.png";
                    break;
            }
            return sRet;
        }
        /// <summary>
        /// Copies the listed properties into new Cls_Item objects; any property not listed here
        /// keeps the new object's default. Reference-type values such as strings are shared between
        /// copy and original.
        /// </summary>
        public static IList<Cls_Item> ClonaListaItems(IList<Cls_Item> ListaItems)
        {
            IList<Cls_Item> ListaRetorno = new List<Cls_Item>();
            for (int i = 0; i < ListaItems.Count(); i++)
            {
                Cls_Item x = new Cls_Item();
                x.Pla_Cod = ListaItems[i].Pla_Cod;
                x.Cap_Cod = ListaItems[i].Cap_Cod;
                x.Apartat_Cod = ListaItems[i].Apartat_Cod;
                x.Linea = ListaItems[i].Linea;
                x.Item_Cod = ListaItems[i].Item_Cod;
                x.Valor = ListaItems[i].Valor;
                x.Ordre = ListaItems[i].Ordre;
                x.ValorContingut = ListaItems[i].ValorContingut;
                x.ProximaFecha = ListaItems[i].ProximaFecha;
                x.IO = ListaItems[i].IO;
                x.Tipo = ListaItems[i].Tipo;
                x.MinValue = ListaItems[i].MinValue;
                x.MaxValue = ListaItems[i].MaxValue;
                x.UserValue = ListaItems[i].UserValue;
                x.Incidencia_Tipo = ListaItems[i].Incidencia_Tipo;
                x.Incidencia_Accion = ListaItems[i].Incidencia_Accion;
                x.Incidencia_Comentario = ListaItems[i].Incidencia_Comentario;
                x.Key = ListaItems[i].Key;
                x.Sgc_Cod = ListaItems[i].Sgc_Cod;
                x.AcCorrectoras = ListaItems[i].AcCorrectoras;
                x.Cap_Consulta = ListaItems[i].Cap_Consulta;
                x.Lin_Consulta = ListaItems[i].Lin_Consulta;
                x.Multi_Id = ListaItems[i].Multi_Id;
                x.sImagen = ListaItems[i].sImagen;
                x.sOperacion = ListaItems[i].sOperacion;
                x.iNumPaso = ListaItems[i].iNumPaso;
                ListaRetorno.Add(x);
            }
            return ListaRetorno;
        }
        /// <summary>
        /// Resets navigation to the root and then opens PlanesHoy on top of it; always returns
        /// true.
        /// </summary>
        public static async Task<bool> CierraNavegacion()
        {
            bool bRet = true;
            await Variables.Navegacion.PopToRootAsync();
            await Variables.Navegacion.PushAsync(new PlanesHoy());

            return bRet;
        }
        #endregion

        #region FUNCIONES GENERALES 
        #region Graficos

        /// <summary>
        /// Separator strip of height alto in the given colour.
        /// </summary>
        public static BoxView CreaFrameSeparador(int alto, Color color)
        {
            BoxView b = new BoxView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = color,
                HeightRequest = alto

            };
            return b;
        }
        /// <summary>
        /// Tappable list row: the frame, its label and its icon all carry sClassId, so a handler
        /// can read the code from whichever view it receives.
        /// </summary>
        public static Frame CreaListaFrame(string sClassId, string sTitulo, EventHandler evento)
        {
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += evento;
            Frame botonOpcion = new Frame
            {
                BorderColor = Color.LightGray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5, 0, 0, 0),
                Margin = new Thickness(0, 5, 0, 3),
                HasShadow = false,
                CornerRadius = 10,
                GestureRecognizers = { tap },
                ClassId = sClassId
            };
            // Label and icon sit side by side; the label is cut after two lines.
            StackLayout layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 0, 0, 0),
                Orientation = StackOrientation.Horizontal
            };

            Label label = new Label
            {
                ClassId = sClassId,
                Text = sTitulo,
                TextColor = Color.Gray,
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2

            };
            Image sampleImage = new Image
            {
                ClassId = sClassId,
                Source = "img_lista.png",
                HeightRequest = 35,
                WidthRequest = 35,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 10, 0)
            };
            layout.Children.Add(label);
            layout.Children.Add(sampleImage);

            botonOpcion.Content = layout;

            return botonOpcion;
        }
        #endregion
        #region Controles
        /// <summary>
        /// Image with optional tap; with a null EventoPulsar no recognizer is attached. AspectFill
        /// is the only difference from CreaImatge.
        /// </summary>
        public static Image CreaImatgeRodona(string sCodi, string sSource,EventHandler EventoPulsar, bool visible, int iAlto, int iAncho)
        {
            TapGestureRecognizer image_tap = new TapGestureRecognizer();

            Image imagen = new Image
            {
                ClassId = sCodi,
                Source = sSource,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = visible,
                BackgroundColor = Color.White,
                HeightRequest = iAlto,
                WidthRequest = iAncho,
                Aspect = Aspect.AspectFill
            };
            if (EventoPulsar != null)
            {
                image_tap.Tapped += EventoPulsar;
                imagen.GestureRecognizers.Add(image_tap);
            }
            
            return imagen;
        }
        /// <summary>
        /// Same as CreaImatgeRodona without AspectFill, so the image keeps the default aspect.
        /// </summary>
        public static Image CreaImatge(string sCodi, string sSource, EventHandler EventoPulsar, bool visible, int iAlto, int iAncho)
        {
            TapGestureRecognizer image_tap = new TapGestureRecognizer();

            Image imagen = new Image
            {
                ClassId = sCodi,
                Source = sSource,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = visible,
                BackgroundColor = Color.White,
                HeightRequest = iAlto,
                WidthRequest = iAncho                
            };
            if (EventoPulsar != null)
            {
                image_tap.Tapped += EventoPulsar;
                imagen.GestureRecognizers.Add(image_tap);
            }
            
            return imagen;
        }
        /// <summary>
        /// Attachment field: the icon shows while sValor is empty; once set, the label shows the
        /// text before the first '^', so 'foto.jpg^XXXX' displays 'foto.jpg'. The tap is attached
        /// to the whole layout, not to the image.
        /// </summary>
        public static StackLayout CreaAdjunto(string sCodi, string sValor, EventHandler EventoPulsar)
        {
            TapGestureRecognizer image_tap = new TapGestureRecognizer();
            image_tap.Tapped += EventoPulsar;

            Image imagen = CreaImatge(sCodi, "icon_adjunto.png", null, true, 37, 37);
            imagen.HorizontalOptions = LayoutOptions.EndAndExpand;
            imagen.VerticalOptions = LayoutOptions.CenterAndExpand;
            imagen.BackgroundColor = Color.White;
            imagen.Margin = new Thickness(0, 0, 6, 0);
            imagen.Opacity = 0.7f;

            Label label = MenuRegistre.CreaLabel(sCodi, "", Color.Black, TextAlignment.End, null);
            label.HorizontalOptions = LayoutOptions.EndAndExpand;
            label.VerticalOptions = LayoutOptions.CenterAndExpand;
            label.BackgroundColor = Color.White;
            label.IsVisible = false;

            if (sValor != null && sValor != "")
            {
                imagen.IsVisible = false;
                label.IsVisible = true;
                label.Text = sValor.Split('^')[0];           
            }


            StackLayout layout = new StackLayout
            {
                ClassId = sCodi,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                GestureRecognizers = { image_tap }
            };
            layout.Children.Add(imagen);
            layout.Children.Add(label);

            return layout;
        }
        /// <summary>
        /// Numeric field: shows the calculator icon until a value exists. sCodi must be a position
        /// in Variables.lRegistrosCapitulo; with a value, the text turns red when that item has an
        /// incident.
        /// </summary>
        public static StackLayout CreaTecladoNum(string sCodi, string sValor, EventHandler EventoPulsar)
        {
            TapGestureRecognizer image_tap = new TapGestureRecognizer();
            image_tap.Tapped += EventoPulsar;

            Image imagen = CreaImatge(sCodi, "calc2.png", null, true, 37, 37);
            imagen.HorizontalOptions = LayoutOptions.CenterAndExpand;
            imagen.VerticalOptions = LayoutOptions.CenterAndExpand;
            imagen.BackgroundColor = Color.White;

            Label label = MenuRegistre.CreaLabel(sCodi, "", Color.Green, TextAlignment.Center, null);
            label.HorizontalOptions = LayoutOptions.CenterAndExpand;
            label.VerticalOptions = LayoutOptions.CenterAndExpand;
            label.BackgroundColor = Color.White;
            label.IsVisible = false;

            if (sValor != null && sValor != "")
            {
                imagen.IsVisible = false;
                label.IsVisible = true;
                label.Text = sValor;
                if (Variables.lRegistrosCapitulo[int.Parse(sCodi)].Incidencia_Tipo != -1)
                {
                    label.TextColor = Color.Red;
                }
            }

            StackLayout layout = new StackLayout
            {
                ClassId = sCodi,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                GestureRecognizers = { image_tap }
            };
            layout.Children.Add(imagen);
            layout.Children.Add(label);

            return layout;
        }

        /// <summary>
        /// Short picker that opens a single-choice list modal; sValor preselects by description.
        /// </summary>
        public static UserControls.CustomControlPicker CreaRegistroLista(string sCod, string sTituloModal, string sValor, UserControls.CustomControlPicker.PickerOnFocus EventoFocus, UserControls.CustomControlPicker.PickerChangedIndex EventoChanged)
        {
            UserControls.CustomControlPicker c = new UserControls.CustomControlPicker
            {
                tipoControl = E_TipoPicker.CORTO,
                tipoModal = E_TipoModal.LISTA,
                tituloModal = sTituloModal,
                customClassId = sCod,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = Variables.FontSizeGrid

            };
            c.OnFocus += EventoFocus;
            c.OnIndexChanged += EventoChanged;

            if (sValor != null && sValor != "")
            {
                c.setItemSeleccionadoDesc(sValor);
            }


            return c;
        }

        /// <summary>
        /// Same as CreaRegistroLista but the modal allows several choices (LISTAMULTI).
        /// </summary>
        public static UserControls.CustomControlPicker CreaRegistroListaMulti(string sCod, string sTituloModal, string sValor, UserControls.CustomControlPicker.PickerOnFocus EventoFocus, UserControls.CustomControlPicker.PickerChangedIndex EventoChanged)
        {
            UserControls.CustomControlPicker c = new UserControls.CustomControlPicker
            {
                tipoControl = E_TipoPicker.CORTO,
                tipoModal = E_TipoModal.LISTAMULTI,
                tituloModal = sTituloModal,
                customClassId = sCod,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = Variables.FontSizeGrid
            };
            c.OnFocus += EventoFocus;
            c.OnIndexChanged += EventoChanged;

            if (sValor != null && sValor != "")
            {
                c.setItemSeleccionadoDesc(sValor);
            }


            return c;
        }
        /// <summary>
        /// Framed combo picker with a bottom margin of 3.
        /// </summary>
        public static UserControls.CustomControlPicker CreaRegistroSelector(string sCod, string sTituloModal, string sValor, UserControls.CustomControlPicker.PickerOnFocus EventoFocus, UserControls.CustomControlPicker.PickerChangedIndex EventoChanged)
        {
            UserControls.CustomControlPicker c = new UserControls.CustomControlPicker
            {
                tituloModal = sTituloModal,
                tipoControl = E_TipoPicker.FRAME,
                tipoModal = E_TipoModal.COMBO,
                customClassId = sCod,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 3),
                FontSize = Variables.FontSizeGrid
            };
            c.OnFocus += EventoFocus;
            c.OnIndexChanged += EventoChanged;

            if (sValor != null && sValor != "")
            {
                c.setItemSeleccionadoDesc(sValor);
            }


            return c;
        }
        /// <summary>
        /// Combo filled from Variables.lSelectorMultiPeriodico, with each item's Valor as text and
        /// its Linea as value. The first entry is selected and its description written back into
        /// the list, so the list must hold at least one item.
        /// </summary>
        public static UserControls.CustomControlPicker CreaRegistroSelectorAgrupado(string sCod, string sTituloModal, string sValor, UserControls.CustomControlPicker.PickerChangedIndex EventoChanged)
        {
            UserControls.CustomControlPicker c = new UserControls.CustomControlPicker
            {
                tipoControl = E_TipoPicker.FRAME,
                tipoModal = E_TipoModal.COMBO,
                tituloModal = sTituloModal,
                customClassId = sCod,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 3),
                FontSize = Variables.FontSizeGrid
            };
            c.OnIndexChanged += EventoChanged;
            if(c.ListaItems == null)
            {
                foreach(Cls_Item i in Variables.lSelectorMultiPeriodico)
                {
                    c.Add(i.Valor,i.Linea.ToString());
                }
                c.SelectedIndex = 0;
                Variables.lSelectorMultiPeriodico[0].ValorContingut = c.getDescSeleccionado();
            }

            if (sValor != null && sValor != "")
            {
                c.setItemSeleccionadoDesc(sValor);
            }


            return c;
        }

        /// <summary>
        /// Short text field: the icon is shown while empty, and the entry appears once it has text
        /// or focus.
        /// </summary>
        public static StackLayout CreaRegistroEntry(string sCodi, string value, EventHandler EventoPulsar)
        {
            TapGestureRecognizer image_tap = new TapGestureRecognizer();
            image_tap.Tapped += EventoPulsar;

            StackLayout slMain = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                GestureRecognizers = { image_tap }
            };

            UserControls.CustomEntry entry = new UserControls.CustomEntry
            {
                ClassId = sCodi,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.End,
                Tipo = "registromulti",
                IsVisible = false,
                FontSize = Variables.FontSizeGrid
            };
            // The focus handlers below find the icon as Children[0] of the entry's parent, which
            // holds because the image is added first further down.
            entry.Focused += Focus_Entry;
            entry.Unfocused += UnFocus_Entry;

            Image imagen = CreaImatge(sCodi, "texto_corto.png",EventoPulsar , true, 35, 35);
            imagen.HorizontalOptions = LayoutOptions.EndAndExpand;
            imagen.Margin = new Thickness(0, 0, 9, 0);

            if (value != "" && value != null)
            {
                entry.IsVisible = true;
                imagen.IsVisible = false;
                entry.Text = value;
            }

            // Image first, entry second: Focus_Entry and UnFocus_Entry depend on this order.
            slMain.Children.Add(imagen);
            slMain.Children.Add(entry);

            return slMain;
        }

        /// <summary>
        /// On focus, hides the icon beside the entry and shows the entry. Any exception, such as a
        /// parent of another shape, is ignored.
        /// </summary>
        public static void Focus_Entry(object sender, FocusEventArgs e)
        {
            try
            {
                UserControls.CustomEntry entry = (UserControls.CustomEntry)sender;
                ((Image)((StackLayout)entry.Parent).Children[0]).IsVisible = false;
                entry.IsVisible = true;
            }
            catch (Exception ef)
            {
            }
        }

        /// <summary>
        /// On losing focus with empty text, swaps back to the icon; text that is present keeps the
        /// entry visible.
        /// </summary>
        public static void UnFocus_Entry(object sender, FocusEventArgs e)
        {
            try
            {
                UserControls.CustomEntry entry = (UserControls.CustomEntry)sender;
                Image imag = (Image)((StackLayout)entry.Parent).Children[0];

                if (entry.Text == null || entry.Text == "")
                {
                    imag.IsVisible = true;
                    entry.IsVisible = false;
                }

            }
            catch (Exception ef)
            {
            }
        }
        /// <summary>
        /// Date field in dd/MM/yyyy. sCodi must be a position in Variables.lRegistrosCapitulo.
        /// </summary>
        public static StackLayout CreaRegistroFecha(string sCodi, string fecha,LayoutOptions Horizontal, EventHandler<DateChangedEventArgs> EventoChanged)
        {

            StackLayout slMain = new StackLayout()
            {

                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };


            UserControls.CustomDatePicker d = new UserControls.CustomDatePicker
            {
                Tipo = "registromulti",
                ClassId = sCodi,
                HorizontalOptions = Horizontal,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Variables.FontSizeGrid,
                Format = "dd/MM/yyyy"
            };

            // The record gets the picker's starting date, today, before fecha is applied.
            Variables.lRegistrosCapitulo[int.Parse(sCodi)].ValorContingut = d.Date.ToString("dd/MM/yyyy");

            d.DateSelected += EventoChanged;

            try
            {
                if (fecha != null && fecha != "")
                {
                    // The parts are read as day/month/year, the dd/MM/yyyy the date handlers
                    // store. Text that cannot be parsed leaves today's date in the picker.
                    d.Date = new DateTime(int.Parse(fecha.Split('/')[2]), int.Parse(fecha.Split('/')[1]), int.Parse(fecha.Split('/')[0]));
                }
            }
            catch (Exception ef)
            {
            }


            slMain.Children.Add(d);
            return slMain;
        }

        /// <summary>
        /// Timer field: shows the clock icon until a value exists, then the value itself in full.
        /// </summary>
        public static StackLayout CreaCronometro(string sCodi, string sValor, EventHandler EventoPulsar)
        {
            TapGestureRecognizer image_tap = new TapGestureRecognizer();
            image_tap.Tapped += EventoPulsar;

            Image imagen = CreaImatge(sCodi, "reloj.png", null, true, 37, 37);
            imagen.HorizontalOptions = LayoutOptions.EndAndExpand;
            imagen.VerticalOptions = LayoutOptions.CenterAndExpand;
            imagen.BackgroundColor = Color.White;

            Label label = MenuRegistre.CreaLabel(sCodi, "", Color.Black, TextAlignment.Center, null);
            label.HorizontalOptions = LayoutOptions.EndAndExpand;
            label.VerticalOptions = LayoutOptions.CenterAndExpand;
            label.BackgroundColor = Color.White;
            label.IsVisible = false;

            if (sValor != null && sValor != "")
            {
                imagen.IsVisible = false;
                label.IsVisible = true;
                label.Text = sValor;
            }

            StackLayout layout = new StackLayout
            {
                ClassId = sCodi,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                GestureRecognizers = { image_tap }
            };
            layout.Children.Add(imagen);
            layout.Children.Add(label);

            return layout;
        }

        /// <summary>
        /// Long-text field showing a one-line preview of sValor, or the icon when empty.
        /// </summary>
        public static StackLayout CreaRegistroEditor(string sCodi, string sValor, EventHandler EventoPulsar)
        {
            TapGestureRecognizer image_tap = new TapGestureRecognizer();
            image_tap.Tapped += EventoPulsar;

            StackLayout layout = new StackLayout()
            {
                ClassId = sCodi,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Spacing = 0,
                GestureRecognizers = { image_tap }
            };

            Label label = MenuRegistre.CreaLabel(sCodi, "", Color.Black, TextAlignment.Center, null);
            Image imagen = CreaImatge(sCodi, "texto_largo.png", null, true, 35, 35);
            imagen.HorizontalOptions = LayoutOptions.EndAndExpand;
            imagen.VerticalOptions = LayoutOptions.Center;
            imagen.Margin = new Thickness(0, 0, 9, 0);
            label.HorizontalOptions = LayoutOptions.EndAndExpand;

            if (sValor == "" || sValor == null)
            {
                label.IsVisible = false;
            }
            else
            {
                label.Text = sValor;
                imagen.IsVisible = false;
            }
            label.MaxLines = 1;
            layout.Children.Add(imagen);
            layout.Children.Add(label);

            return layout;
        }

        /// <summary>
        /// Manual time field in HH:mm. The record at position sCodi is given a value at creation
        /// and updated whenever the picker's Time changes.
        /// </summary>
        public static StackLayout CreaRegistroHoraManual(string sCodi, string hora)
        {
            StackLayout slMain = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };

            UserControls.CustomTimePicker timePicker = new UserControls.CustomTimePicker
            {
                Format = "HH:mm",
                Tipo = "registromulti",
                Titulo = "Reloj manual",
                ClassId = sCodi,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Time = DateTime.Now.TimeOfDay,
                FontSize = Variables.FontSizeGrid
            };

            // Attached before Time is set below, so setting an initial time also raises this
            // handler.
            timePicker.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
                {
                    if (sender.GetType() == typeof(UserControls.CustomTimePicker))
                    {
                        Variables.lRegistrosCapitulo[int.Parse(sCodi)].ValorContingut = ((UserControls.CustomTimePicker)sender).Time.ToString("t");
                    }
                }


            };

            // With no stored hour, the record takes the current time in the culture's short time
            // format.
            if (hora == "" || hora == null)
            {
                hora = DateTime.Now.ToString("t");
            }
            else
            {
                // 'hh:mm' text is read as hours and minutes: '08:15' gives 8 h 15 min, seconds 0.
                timePicker.Time = new TimeSpan(int.Parse(hora.Split(':')[0]), int.Parse(hora.Split(':')[1]), 0);
            }

            // Set after the picker setup, so the record ends up holding hora as given or the
            // current short time.
            Variables.lRegistrosCapitulo[int.Parse(sCodi)].ValorContingut = hora;

            slMain.Children.Add(timePicker);

            return slMain;
        }

        /// <summary>
        /// Live clock label. A one-second timer rewrites the label and the record at position
        /// sCodi, and calls the page's OperaLooping on every tick.
        /// </summary>
        public static Label CreaHoraAutomatico(string sCodi, Color colorTexto, TextAlignment centradoTexto,Page pPaginaRetorno)
        {
            Label lbl = new Label
            {
                ClassId = sCodi,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(0, 0, 0, 0),
                FontSize = Variables.FontSizeGrid,
                HorizontalTextAlignment = centradoTexto,
                TextColor = colorTexto,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 3,
                Text = DateTime.Now.ToString("HH:mm:ss")
            };

            // Variables.bTimerActivo is shared by every clock started here: clearing it stops all
            // of them at their next tick, and starting another clock sets it back to true.
            Variables.bTimerActivo = true;
            Device.StartTimer(TimeSpan.FromSeconds(1), () => { return Utils.OnTimerTick(lbl,pPaginaRetorno); });
            return lbl;
        }

        public static bool OnTimerTick(Label lbl, Page pPaginaRetorno)
        {

            lbl.Text = DateTime.Now.ToString("HH:mm:ss");
            // The count check skips the write when the list has shrunk to fewer items than the
            // label's position.
            if (Variables.lRegistrosCapitulo.Count > int.Parse(lbl.ClassId))
            {
                Variables.lRegistrosCapitulo[int.Parse(lbl.ClassId)].ValorContingut = lbl.Text;
            }

            // GetType() equality: only pages of exactly these two types get OperaLooping;
            // subclasses do not.
            if (pPaginaRetorno.GetType() == typeof(MenuRegistre))
            {
                ((MenuRegistre)pPaginaRetorno).OperaLooping();
            }
            else if(pPaginaRetorno.GetType() == typeof(MenuRegistreStandBy))
            {
                ((MenuRegistreStandBy)pPaginaRetorno).OperaLooping();
            }
            // Device.StartTimer keeps calling while the callback returns true.
            return Variables.bTimerActivo;
        }

        /// <summary>
        /// Date and time clock: the label stays empty until the first tick, one second after
        /// creation.
        /// </summary>
        public static Label CreaFechaHoraAutomatico(string sCodi, Color colorTexto, TextAlignment centradoTexto, Page pPaginaRetorno)
        {
            Label lbl = new Label
            {
                ClassId = sCodi,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(0, 0, 0, 0),
                FontSize = Variables.FontSizeGrid,
                HorizontalTextAlignment = centradoTexto,
                TextColor = colorTexto,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 3
            };

            Variables.bTimerActivo = true;
            Device.StartTimer(TimeSpan.FromSeconds(1), () => { return Utils.OnTimerTickFechaHora(lbl,pPaginaRetorno); });
            return lbl;
        }

        public static bool OnTimerTickFechaHora(Label lbl, Page pPaginaRetorno)
        {
            // Four spaces separate date and time in the shown text and in the stored value.
            lbl.Text = DateTime.Now.ToString("dd/MM/yyyy    HH:mm:ss");
            // Como en OnTimerTick: la lista puede haberse cambiado con el temporizador en marcha
            if (Variables.lRegistrosCapitulo.Count > int.Parse(lbl.ClassId))
            {
                Variables.lRegistrosCapitulo[int.Parse(lbl.ClassId)].ValorContingut = lbl.Text;
            }
            if (pPaginaRetorno.GetType() == typeof(MenuRegistre))
            {
                ((MenuRegistre)pPaginaRetorno).OperaLooping();
            }
            else if (pPaginaRetorno.GetType() == typeof(MenuRegistreStandBy))
            {
                ((MenuRegistreStandBy)pPaginaRetorno).OperaLooping();
            }
            return Variables.bTimerActivo;
        }

        /// <summary>
        /// Round button frame: 37 by 37 with corner radius 20, wrapping Content and reacting to
        /// taps.
        /// </summary>
        public static Frame CreaFrameCirculo(View Content, EventHandler EventoPulsar)
        {
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += EventoPulsar;

            Frame botonOpcion = new Frame
            {
                BorderColor = Color.LightGray,
                CornerRadius = 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                Content = Content,
                HeightRequest = 37,
                WidthRequest = 37,
                HasShadow = false,
                GestureRecognizers = { tap }
            };
            return botonOpcion;
        }
        #endregion
        #endregion
    }
}
