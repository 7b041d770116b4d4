/*
 * Holds app-wide state as static members of one class. These cover fixed web service and logo
 * settings, display and date formats, the connection mode, and the lists and objects that pages
 * share while loading and saving SQLite data. Since nothing is per-instance, every reader and
 * writer sees the same values. The collection and object properties stay null until some code
 * assigns them.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace APP_MivaRia.Clases
{
    internal class Variables
    {
        ////Variables Fijas de la APP
        public static readonly string UserWS = "WS_USER_PLACEHOLDER";
        public static readonly string PassWS = "WS_PASSWORD_PLACEHOLDER";
        /// <summary>
        /// The MIVARIA_URLWS environment variable takes precedence. The ?? fallback applies only
        /// when that variable is unset, not when it is empty.
        /// </summary>
        public static readonly string URLWS = Environment.GetEnvironmentVariable("MIVARIA_URLWS") ?? "https://ws.app.example/ws_service.asmx/";

        public static Uri Uri_Logo;
        /// <summary>
        /// Follows the same environment-first rule as URLWS, using MIVARIA_URL_LOGO.
        /// </summary>
        public static readonly string URL_LOGO = Environment.GetEnvironmentVariable("MIVARIA_URL_LOGO") ?? "https://app.example/instalaciones_logo/"; 
        public static bool IMAGEN_UCS_DESCARGADA = false;

        public static readonly int ErrorTokenCaducado = -203; 
        public static string dNumeroVersion = "1.2.0";
        public static int FontSizeGrid = 15;
        public static string ColorMivaRia = "#ff7838";
        /// <summary>
        /// Starts as ONLINE at each process start, because static fields are initialised then.
        /// </summary>
        public static E_Conexion Conexion = E_Conexion.ONLINE;
        public static string colaborador = "";
        public static double TiempoFlagBotonAtras = 100;
        public static bool bPuedoPasarONOFF = false;
        /// <summary>
        /// Both patterns use two-digit day and month and a four-digit year. The longer one adds
        /// 24-hour time with seconds.
        /// </summary>
        public static string formatofechahora = @"dd/MM/yyyy HH:mm:ss";
        public static string formatofecha = @"dd/MM/yyyy";
        /// <summary>
        /// Stays null until assigned, so reading from it before then throws.
        /// </summary>
        public static Dictionary<string, string> dTextosIdioma;
        public static INavigation Navegacion;

        //Para controlar el consumo de WebServices
        public static int RESP_Status { get; set; }
        public static string RESP_Desc { get; set; }
        //Para controlar las entradas de valores a la BBDD SQLite
        public static IList<Cls_TareasPlanes> lTareasPlanes { get; set; }
        public static IList<Cls_Item> lRegistrosCapitulo { get; set; }
        public static IList<Cls_Item> lItemsAGuardar { get; set; }
        public static IList<Cls_ItemStandBy> lItemsStandByAGuardar { get; set; }
        public static IList<Cls_Item> lSelectorMultiPeriodico { get; set; }
        public static IList<Cls_ConsultaIncidencias> lConsultaIncidencias { get; set; }

        /*DOCUMENTACION*/
        public static IList<Cls_Planes_Doc> lDocumentacionPlanes { get; set; }
        public static IList<Cls_Capitulo_Documentacion> lDocumentacionCapitulos { get; set; }
        public static Cls_Cabeceras_Valores_Documentacion ItemsDocumentacion { get; set; }
        /*FIN-DOCUMENTACION*/

        public static IList<Cls_StrCodigo_Descripcion> lAyudaGeneral { get; set; }
        public static IList<Cls_TareasCapitulos> lTareasCapitulos { get; set; }
        public static IList<Cls_StrCodigo_Descripcion> lElementosAyudaItem { get; set; }
        public static IList<Cls_StrCodigo_Descripcion> lListaElementoSelec { get; set; }
        public static IList<Cls_Ayuda> lAyudaItems { get; set; }
        public static Cls_ConIncRetorno ConIncRetorno { get; set; }
        public static Cls_Usuario cUsuario { get; set; }
        public static Cls_Datos_Incidencia cDatosInciencia { get; set; }
        public static Cls_Cabeceras_Valores lRegistrosStandBby { get; set; }
        public static List<Cls_ItemStandBy> lOFFLINERegistrosStandBy { get; set; }
        public static List<string> lListaSel { get; set; }
        public static Cls_ConsultaIncidencia oIncidencia { get; set; }
        public static int iFaseActual { get; set; }
        public static bool bTimerActivo { get; set; }
        public static string sResultCalculadora { get; set; }
        public static bool bModalAdjuntoAbierto { get; set; }
        public static bool bMenuUsuAyudaAbierto { get; set; }
        public static E_EstGuardInciObli estadoIncidencia { get; set; }
    }
}
