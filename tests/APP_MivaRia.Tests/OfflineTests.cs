/*
 * Takes the app offline through the user menu, checks that lists then come from the local SQLite
 * database, records values and incidents while offline, and goes back online to see them counted
 * by the server. CambiaConexion is the route for both switches and waits until the mode flag, an
 * empty modal stack and the PlanesHoy page all agree. Registra31SinConexion builds the shared
 * offline state of one value plus its mandatory incident in chapter 101. Several tests then upload
 * that state, query it, or alter it directly in SQLite. PasaSinConexion is internal because
 * DocumentacionTests also uses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using APP_MivaRia.Clases;
using APP_MivaRia.Clases.ConexionSqlite;
using APP_MivaRia.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace APP_MivaRia.Tests
{
    // Trabajo sin conexión (J6, J7): descarga al SQLite, trabajo sobre él y vuelta a línea.
    public class OfflineTests
    {
        [Fact]
        public async Task PasarSinConexionDescargaConProgresoYLasListasSalenDelSqlite()
        {
            // This is plain var rather than await using, because the server is disposed partway
            // through to show the offline lists do not need it.
            var ws = await Servidor.Arranca();
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();
            ModalVista progreso = null;
            // ??= keeps the first pushed modal that is a ModalVista, so later modals do not
            // replace the progress page being checked.
            Application.Current.ModalPushed += (s, e) => progreso ??= e.Modal as ModalVista;

            await PasaSinConexion();

            // The expected header has #fecha replaced by today's date as dd/MM/yyyy in the current
            // culture.
            Assert.Equal(Utils.Mensaje("I_AvisoOFFLINEHeader").Replace("#fecha", DateTime.Now.ToString("dd/MM/yyyy")), (await Ayudas.EsperaAlerta(Utils.Mensaje("I_Avis"))).Mensaje);
            // La página de progreso llegó al último paso de la descarga.
            var barra = progreso.FindByName<StackLayout>("Content").Children.OfType<CustomProgressBar>().Single();
            Assert.Equal(1, barra.FindByName<ProgressBar>("pbBarraProgresoSecundario").Progress);
            // The server is shut down here, so everything navigated below must come from the local
            // database.
            await ws.DisposeAsync();
            await Ayudas.PulsaTexto("Control de temperaturas y limpieza");
            await Ayudas.ConTexto<Label>("Cámaras frigoríficas");
            await Ayudas.PulsaTexto(Utils.Mensaje("T_tareas_espo"));
            await Ayudas.PulsaTexto("Plan de limpieza a fondo");
            await Ayudas.ConTexto<Label>("Limpieza a fondo en dos fases");
            // Skip(1) allows the offline notice checked above and no other alert.
            Assert.Empty(Pantalla.Alertas.Skip(1));
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task AlVolverAAbrirConElUsuarioSinConexionEntraEnPlanesHoySinConexion()
        {
            // The server is disposed explicitly once the offline download has finished, so it is
            // not declared with await using.
            var ws = await Servidor.Arranca();
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();
            await PasaSinConexion();
            await ws.DisposeAsync();

            // Otra MainActivity sobre el mismo SQLite, como al volver a abrir la app.
            await Ayudas.ArrancaApp(instalacionNueva: false);

            // There is no login step, because the app is expected to open straight on PlanesHoy
            // for the user stored offline.
            await Ayudas.EsperaPagina<PlanesHoy>();
            await Ayudas.ConTexto<Label>(Utils.Mensaje("T_Offline"));
            await Ayudas.ConTexto<Label>("Recepción y producción");
            Assert.Empty(Pantalla.Alertas);
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task Un31RegistradoSinConexionLlegaAlServidorAlVolverEnLinea()
        {
            await using var ws = await Servidor.Arranca();
            await Registra31SinConexion();
            // Contadores del SQLite.
            await Ayudas.Contador("Cámaras frigoríficas", 1, "3");
            await Ayudas.Contador("Cámaras frigoríficas", 2, "1");

            // En línea, los del servidor: tiene el valor y la incidencia.
            await PasaEnLinea();
            await Ayudas.PulsaTexto("Control de temperaturas y limpieza");
            await Ayudas.Contador("Cámaras frigoríficas", 1, "3");
            // Online, the incident counter reads 2 where the local database showed 1.
            await Ayudas.Contador("Cámaras frigoríficas", 2, "2");
            Assert.Empty(Pantalla.Fallos);
            // El usuario guardado vuelve a estar en línea: al abrir otra vez la app sale el login con su usuario.
            await Ayudas.ArrancaApp(instalacionNueva: false);
            // Waits for the login field to be filled with the remembered user before checking the
            // page type.
            await Pantalla.Espera(() => Pantalla.PaginaActual.FindByName<Entry>("txtUsuario").Text == "usuario1");
            Assert.IsType<MainPage>(Pantalla.PaginaActual);
        }

        [Fact]
        public async Task Un33YUnaFaseDe37RegistradosSinConexionLleganAlServidor()
        {
            await using var ws = await Servidor.Arranca();
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();
            await PasaSinConexion();
            await Ayudas.PulsaTexto(Utils.Mensaje("T_tareas_espo"));
            await Ayudas.PulsaTexto("Registros esporádicos");
            await Ayudas.PulsaTexto("Recepción de materias primas");
            await Ayudas.EsperaPagina<MenuRegistre>();

            // Peso fuera de rango: incidencia.
            await Ayudas.Teclea("Peso lote A (kg)", "120");
            await Ayudas.RegistraIncidencia("Producto no conforme", "Rechazar la mercancía");
            await Ayudas.Teclea("Peso lote B (kg)", "20");
            // A date ten days after today and 07:30 fill the remaining fields before the save.
            await Ayudas.RellenaFechaHoraCronoYProducto(DateTime.Today.AddDays(10), new TimeSpan(7, 30, 0));
            await Ayudas.Guarda();
            await Ayudas.EsperaPagina<CapitulosEspor>();

            // Counter 3 of this row reads 1 offline; after going online the same counter must read
            // 2.
            await Ayudas.Contador("Recepción de materias primas", 3, "1");
            await Ayudas.Toca(await Ayudas.Vista<StackLayout>("stackTituloPlan"));
            await Ayudas.PulsaTexto("Plan de limpieza a fondo");
            await Ayudas.PulsaTexto("Limpieza a fondo en dos fases");
            await Ayudas.EsperaPagina<MenuRegistre>();
            // Choosing a product and saving leaves the counter of the two-phase chapter at 1,
            // which is matched again after going online.
            await Ayudas.Elige(await Ayudas.Lista("Producto de limpieza"), "Detergente alcalino");
            await Ayudas.Guarda();
            await Ayudas.Contador("Limpieza a fondo en dos fases", 2, "1");

            // En línea: la tarea pendiente del 37 y la incidencia del 33 están en el servidor.
            await PasaEnLinea();
            await Ayudas.PulsaTexto(Utils.Mensaje("T_tareas_espo"));
            await Ayudas.PulsaTexto("Plan de limpieza a fondo");
            await Ayudas.Contador("Limpieza a fondo en dos fases", 2, "1");
            await Ayudas.Toca(await Ayudas.Vista<StackLayout>("stackTituloPlan"));
            await Ayudas.PulsaTexto("Registros esporádicos");
            await Ayudas.Contador("Recepción de materias primas", 3, "2");
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task LaConsultaDeIncidenciasSinConexionMuestraLasRegistradasSinConexion()
        {
            await using var ws = await Servidor.Arranca();
            await Registra31SinConexion();

            await Ayudas.PulsaTexto(Utils.Mensaje("T_incidencias"));
            await Ayudas.PulsaTexto("Control de temperaturas y limpieza");
            await Ayudas.PulsaTexto("Cámaras frigoríficas");
            await Ayudas.EsperaPagina<ConsultaIncidenciasReg>();
            // La del SQLite: la registrada hoy sin conexión.
            await Pantalla.Espera(() => Ayudas.Bajo(Pantalla.PaginaActual).OfType<Label>().Any(l => l.Text?.StartsWith(DateTime.Now.ToString("dd/MM/yyyy ")) == true && l.Text.EndsWith(" Cámaras frigoríficas (Control de temperaturas y limpieza)")));
            // Un periodo que acaba antes de hoy no la muestra.
            var ini = await Ayudas.Vista<DatePicker>("datepickerFechaIni");
            var fin = await Ayudas.Vista<DatePicker>("datepickerFechaFin");
            await Pantalla.EnUI(() => fin.Date = ini.Date.AddDays(1));
            // Unlike the wait above, only visible labels count here, so rows left hidden in the
            // layout do not keep the test waiting.
            await Pantalla.Espera(() => !Ayudas.Bajo(Pantalla.PaginaActual).OfType<Label>().Any(l => l.IsVisible && l.Text?.EndsWith(" Cámaras frigoríficas (Control de temperaturas y limpieza)") == true));
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task SiElServidorRechazaLaSubidaDeUnTipoSeSigueSinConexionConLoRegistrado()
        {
            // Plain var, because this server is disposed before going online so that a fresh one
            // can take its place.
            var ws = await Servidor.Arranca();
            await Registra31SinConexion();
            // Un servidor nuevo no conoce el token: rechaza la subida del 31; los demás tipos no tienen nada que subir.
            await ws.DisposeAsync();
            await using var nuevo = await Servidor.Arranca();

            await Ayudas.Toca(await Ayudas.PorClassId<Image>("img_usuari"));
            // This does not go through CambiaConexion, because the switch is expected to fail and
            // PlanesHoy never comes back online.
            await Ayudas.Pulsa(await Ayudas.PorClassId<Button>("btnOnline"));

            await Ayudas.EsperaAlerta(Utils.Mensaje("E_INFOHeaderCambioCon"));
            // After the rejected upload the app remains in OFFLINE mode.
            Assert.Equal(E_Conexion.OFFLINE, Variables.Conexion);
            // Item rows of chapter 101 with a non-empty value are still in SQLite, so the offline
            // record was kept.
            Assert.NotEmpty(await new ConexionSQLite().DevuelveItemSQL("SELECT * FROM Cls_Item WHERE Cap_Cod = '101' AND ValorContingut <> ''"));
        }

        [Fact]
        public async Task UnItemRechazadoAlVolverEnLineaSaleEnLosResultadosYElRestoSeGuarda()
        {
            await using var ws = await Servidor.Arranca();
            await Registra31SinConexion();
            // El valor guardado deja de ser un número: GUARDA_ITEMS_OFFLINE rechaza ese ítem.
            await new ConexionSQLite().ExecutaQuerrySinRetorno("UPDATE Cls_Item SET ValorContingut = ? WHERE Cap_Cod = ? AND Item_Cod = ?", "abc", "101", 1);

            await Ayudas.Toca(await Ayudas.PorClassId<Image>("img_usuari"));
            await Ayudas.Pulsa(await Ayudas.PorClassId<Button>("btnOnline"));
            // The results screen lists each rejected item with its label and the raw value.
            await Ayudas.ConTexto<Label>(Utils.Mensaje("T_ResultatsOFFON"));
            await Ayudas.ConTexto<Label>("Valor no numérico en 'Cámara 1 - carne (ºC)': 'abc'");
            // Accept closes the results and Yes answers the question that follows. Both are
            // answered before the test waits for the online state.
            await Ayudas.PulsaTexto(Utils.Mensaje("Audt_G_Aceptar"));
            await Ayudas.PulsaTexto(Utils.Mensaje("T_Si"));

            // En línea: la incidencia obligatoria llegó, el valor rechazado sigue pendiente.
            await Pantalla.Espera(() => Variables.Conexion == E_Conexion.ONLINE && Pantalla.Modales.Count == 0 && Pantalla.PaginaActual is PlanesHoy);
            await Ayudas.PulsaTexto("Control de temperaturas y limpieza");
            // Pending reads 4 instead of the 3 seen after a clean upload, because the rejected
            // value did not reach the server. The incident count of 2 shows that the incident did.
            await Ayudas.Contador("Cámaras frigoríficas", 1, "4");
            await Ayudas.Contador("Cámaras frigoríficas", 2, "2");
            Assert.Empty(Pantalla.Fallos);
        }

        // ---------- ayudas ----------
        // Sin conexión, registra el capítulo 101 (un valor y la incidencia obligatoria) y vuelve a CapitulosHoy.
        static async Task Registra31SinConexion()
        {
            // Launches the app itself, so callers only need the server to be running already.
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();
            await PasaSinConexion();
            await Ayudas.PulsaTexto("Control de temperaturas y limpieza");
            await Ayudas.PulsaTexto("Cámaras frigoríficas");
            await Ayudas.EsperaPagina<MenuRegistre>();
            await Ayudas.Teclea("Cámara 1 - carne (ºC)", "3");
            // Saving the value raises the mandatory incident, which is registered straight away
            // before returning to the chapters.
            await Ayudas.Guarda();
            await Ayudas.RegistraIncidencia("Equipo averiado", "Avisar al servicio técnico");
            await Ayudas.EsperaPagina<CapitulosHoy>();
        }

        // Menú de usuario > pasar a sin conexión (o en línea); vuelve en PlanesHoy ya en ese modo.
        internal static Task PasaSinConexion() => CambiaConexion("btnOffline", E_Conexion.OFFLINE);

        static Task PasaEnLinea() => CambiaConexion("btnOnline", E_Conexion.ONLINE);

        static async Task CambiaConexion(string boton, E_Conexion modo)
        {
            await Ayudas.Toca(await Ayudas.PorClassId<Image>("img_usuari"));
            await Ayudas.Pulsa(await Ayudas.PorClassId<Button>(boton));
            // All three conditions must hold at once, so the wait ends only after every modal has
            // closed and PlanesHoy is current.
            await Pantalla.Espera(() => Variables.Conexion == modo && Pantalla.Modales.Count == 0 && Pantalla.PaginaActual is PlanesHoy);
        }
    }
}
