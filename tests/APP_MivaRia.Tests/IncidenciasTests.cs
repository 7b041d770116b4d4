/*
 * Exercises the incident screens end to end. Incidents are raised from a red tick or an
 * out-of-range value on the record page, saved with type, corrective action, notes and photo,
 * reopened, listed by plan, chapter and date range, and closed. Most tests begin with Inicia and
 * then reach the record page through the private helpers, which chain page waits so each step runs
 * only once the expected page is current. Popups are answered through Responde, which does not
 * return until the answered popup has left the stack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using APP_MivaRia.Clases;
using APP_MivaRia.UserControls;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace APP_MivaRia.Tests
{
    // Incidencias (J29–J35): comunicarlas desde la página de registros, consultarlas por plan, capítulo y
    // fechas, añadirles observaciones finales y foto, y cerrarlas, contra el web service sustituto.
    public class IncidenciasTests : IDisposable
    {
        /// <summary>
        /// The plan holding both Revisión de limpieza diaria and Cámaras frigoríficas. Tests tap it
        /// by its visible text, so it must match that text exactly.
        /// </summary>
        const string Plan10 = "Control de temperaturas y limpieza";

        /// <summary>
        /// xUnit creates a new instance for each test and calls Dispose after it, so MIVARIA_FOTO
        /// is cleared even when the test fails.
        /// </summary>
        public void Dispose() => Environment.SetEnvironmentVariable("MIVARIA_FOTO", null);

        [Fact]
        public async Task UnTickRojoConFotoQuedaAbiertoEnLasIncidenciasDelCapitulo()
        {
            await using var ws = await Inicia();
            Ayudas.Foto();
            await AbreTickRojo();
            await Elige("cmbTipoIncidencia", "Limpieza deficiente");
            await Elige("cmbAccionCorrectora", "Repetir la limpieza");
            // The editor text is set directly on the UI thread through Pantalla.EnUI, with no
            // typing simulated.
            await Pantalla.EnUI(() => Pantalla.PaginaActual.FindByName<Editor>("txtObservaciones").Text = "Restos bajo la mesa");
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("StackFoto"));
            // Tapping the photo area opens a choice popup. Choosing the camera and then waiting
            // for ImgIncidencia to become visible makes sure the photo is attached before saving.
            await Responde("T_Camara");
            await Pantalla.Espera(() => Pantalla.PaginaActual.FindByName<Image>("ImgIncidencia").IsVisible);
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("StackGuardar"));
            // T_Si confirms the save question. The app then returns to the record page, where the
            // record itself still has to be saved.
            await Responde("T_Si");

            await Ayudas.EsperaPagina<MenuRegistre>();
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("img_guardar"));
            await Responde("T_Si");
            await Ayudas.EsperaPagina<CapitulosHoy>();
            // Counter 2 of the chapter row is the incident counter, expected to read 1 after this
            // single incident. Tapping it opens the chapter's incident list.
            await Ayudas.Toca(await Ayudas.Contador("Revisión de limpieza diaria", 2, "1"));
            await AbreLaDeHoy();
            await Ayudas.ConTexto<Label>("Limpieza deficiente");
            await Ayudas.ConTexto<Label>("Repetir la limpieza");
            await Ayudas.ConTexto<Label>("Restos bajo la mesa");
            // Vistas walks the elements under the current page, so the photo is found wherever it
            // sits in the layout.
            Assert.True(await Pantalla.EnUI(() => Vistas<Image>().Any(i => i.ClassId == "ImgIncidencia" && i.IsVisible)));
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task VolverAGuardarLaIncidenciaConservaLaFotoYQuitarlaLaQuita()
        {
            await using var ws = await Inicia();
            Ayudas.Foto();
            await AbreTickRojo();
            await Elige("cmbTipoIncidencia", "Limpieza deficiente");
            await Elige("cmbAccionCorrectora", "Repetir la limpieza");
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("StackFoto"));
            await Responde("T_Camara");
            // First save, with the photo just taken; GuardaYReabre then checks that the reopened
            // incident shows it.
            await GuardaYReabre(true);

            // Guardarla otra vez sin foto nueva conserva la que tenía; quitarla con el botón de la foto la quita.
            await GuardaYReabre(true);
            // On an incident that already has a photo, tapping the photo area is not followed by
            // any popup answer before the save.
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("StackFoto"));
            await GuardaYReabre(false);
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task LaSegundaIncidenciaEnColaNoHeredaLaFotoNiRepiteLasOpciones()
        {
            await using var ws = await Servidor.Arranca();
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();
            Ayudas.Foto();
            await Ayudas.PulsaTexto(Utils.Mensaje("T_tareas_espo"));
            await Ayudas.PulsaTexto("Registros esporádicos");
            await Ayudas.PulsaTexto("Recepción de materias primas");
            await Ayudas.EsperaPagina<MenuRegistre>();

            // 60 y 100: el total (160) y la diferencia (-40) salen de rango y abren dos incidencias en cola.
            await Ayudas.Teclea("Peso lote A (kg)", "60");
            // Typing the second weight completes both derived values, and the incident page is
            // expected at once, before any save.
            await Ayudas.Teclea("Peso lote B (kg)", "100");
            await Ayudas.EsperaPagina<Incidencias>();
            // The first queued incident belongs to the total item; checking its label confirms the
            // queue order before the photo is attached.
            await Ayudas.ConTexto<Label>("Peso total (kg)");
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("StackFoto"));
            await Responde("T_Camara");
            await Ayudas.RegistraIncidencia("Producto no conforme", "Rechazar la mercancía");

            // La segunda, sin foto: cada opción una vez, y guardada no lleva la foto de la primera.
            await Ayudas.ConTexto<Label>("Diferencia A - B (kg)");
            // Waits for the loading overlay to hide, so the picker below is tapped only after the
            // second incident has loaded.
            await Pantalla.Espera(() => !Pantalla.PaginaActual.FindByName<View>("modalCargando").IsVisible);
            await Ayudas.Toca(await Ayudas.Vista<CustomControlPicker>("cmbTipoIncidencia"));
            await Ayudas.EsperaPagina<ModalSeleccionaPage>();
            await Ayudas.ConTexto<Label>("Otros");
            // Single fails if the option list was filled twice and shows Otros more than once.
            Assert.Single(await Pantalla.EnUI(() => Vistas<Label>().Where(l => l.Text == "Otros").ToList()));
            await Ayudas.PulsaTexto("Otros");
            await Ayudas.RegistraIncidencia("Otros", "Desechar el producto");
            await Ayudas.EsperaPagina<MenuRegistre>();
            // Reopens the second incident from its row on the record page to inspect what was
            // saved with it.
            await Ayudas.Toca(await Ayudas.Celda<StackLayout>("Diferencia A - B (kg)"));
            await Ayudas.EsperaPagina<Incidencias>();
            await Pantalla.Espera(() => !Pantalla.PaginaActual.FindByName<View>("modalCargando").IsVisible);
            // A hidden image means the photo taken for the first incident was not stored with the
            // second.
            Assert.False(await Pantalla.EnUI(() => Pantalla.PaginaActual.FindByName<Image>("ImgIncidencia").IsVisible));
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task GuardarLaIncidenciaSinAccionCorrectoraAvisaYSeQueda()
        {
            await using var ws = await Inicia();
            await AbreTickRojo();
            await Elige("cmbTipoIncidencia", "Limpieza deficiente");
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("StackGuardar"));
            await Responde("T_Si");

            // The alert is found by its title. Its message is trimmed before comparing, so
            // surrounding whitespace does not fail the test.
            Alerta alerta = await Ayudas.EsperaAlerta(Utils.Mensaje("E_RealizarInci"));
            Assert.Equal(Utils.Mensaje("E_FaltaAccioCor"), alerta.Mensaje.Trim());
            // Staying on the incident page shows that the save was refused and nothing navigated
            // away.
            Assert.IsType<Incidencias>(Pantalla.PaginaActual);
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task LaIncidenciaObligatoriaSeAbreAntesDeGuardarYElGuardadoSigue()
        {
            await using var ws = await Inicia();
            await Ayudas.PulsaTexto(Plan10);
            await Ayudas.PulsaTexto("Cámaras frigoríficas");
            await Ayudas.EsperaPagina<MenuRegistre>();
            await Ayudas.Teclea("Cámara 1 - carne (ºC)", "3");
            await Ayudas.Teclea("Abatidor: temperatura tras la avería (ºC)", "2");
            // The second temperature calls for a mandatory incident, and its page is expected only
            // after the save is confirmed, not while typing.
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("img_guardar"));
            await Responde("T_Si");

            await Ayudas.EsperaPagina<Incidencias>();
            await Ayudas.ConTexto<Label>("Abatidor: temperatura tras la avería (ºC)");
            await Elige("cmbTipoIncidencia", "Equipo averiado");
            await Elige("cmbAccionCorrectora", "Avisar al servicio técnico");
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("StackGuardar"));
            await Responde("T_Si");

            // Sin volver a pulsar guardar: 2 pendientes menos y una incidencia más, que lleva el valor tecleado.
            await Ayudas.EsperaPagina<CapitulosHoy>();
            // Counter 1 of the row is the pending counter and counter 2 the incident counter, as
            // elsewhere in this class.
            await Ayudas.Contador("Cámaras frigoríficas", 1, "3");
            await Ayudas.Toca(await Ayudas.Contador("Cámaras frigoríficas", 2, "2"));
            await AbreLaDeHoy();
            await Ayudas.ConTexto<Label>("Equipo averiado");
            // The label 2 is the value typed for the broken cooler, carried into the incident.
            await Ayudas.ConTexto<Label>("2");
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task LasIncidenciasSeConsultanPorPlanCapituloYFechas()
        {
            await using var ws = await Inicia();
            await AbreConsulta("Registros esporádicos", "Recepción de materias primas");

            // El último mes muestra la abierta y la cerrada sembradas; acabar el periodo un día después de empezarlo las oculta.
            await Pantalla.Espera(() => Filas("Registros esporádicos").Count() == 2);
            var ini = await Ayudas.Vista<DatePicker>("datepickerFechaIni");
            var fin = await Ayudas.Vista<DatePicker>("datepickerFechaFin");
            // The end date is derived from the start date, so the window is one day at the start
            // of the period whatever today's date is.
            await Pantalla.EnUI(() => fin.Date = ini.Date.AddDays(1));
            await Pantalla.Espera(() => !Filas("Registros esporádicos").Any());
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task LasObservacionesFinalesYLaFotoDeUnaAbiertaSeGuardan()
        {
            await using var ws = await Inicia();
            Ayudas.Foto();
            await Ayudas.PulsaTexto(Plan10);
            await AbreLaAbiertaDeCamaras();
            // The range label of the open incident: 0 and 3 in brackets around the I_SepRango
            // text, with two spaces on each side. The spacing must match exactly.
            await Ayudas.ConTexto<Label>("( 0 )  " + Utils.Mensaje("I_SepRango") + "  ( 3 )");
            // First takes the first editor on the page, which this test fills as the final notes.
            await Pantalla.EnUI(() => Vistas<Editor>().First().Text = "Junta de la puerta cambiada");
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("StackFoto"));
            // This time the photo popup is answered with the gallery rather than the camera.
            await Responde("T_Galeria");
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("StackGuardar"));
            await Responde("T_Si");
            await Ayudas.EsperaPagina<ConsultaIncidenciasReg>();
            // Going back returns to the chapter list, which AbreLaAbiertaDeCamaras waits for
            // before tapping the counter.
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("StackVolver"));

            // Vuelta a abrirla tal como la devuelve el web service: sigue abierta, con las notas y la foto.
            await AbreLaAbiertaDeCamaras();
            await Pantalla.Espera(() => Vistas<Editor>().First().Text == "Junta de la puerta cambiada");
            Assert.True(await Pantalla.EnUI(() => Vistas<Image>().Any(i => i.ClassId == "ImgIncidencia" && i.IsVisible)));
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task CerrarUnaIncidenciaLaDejaCerradaYBajaElContador()
        {
            await using var ws = await Inicia();
            await Ayudas.PulsaTexto(Plan10);
            await AbreLaAbiertaDeCamaras();
            // The closing notes are entered before pressing close, so the read-only view below can
            // show them.
            await Pantalla.EnUI(() => Vistas<Editor>().First().Text = "Puerta ajustada");
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("StackCerrar"));
            await Responde("T_Si");
            await Ayudas.EsperaPagina<ConsultaIncidenciasReg>();
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("StackVolver"));
            await Ayudas.EsperaPagina<CapitulosHoy>();
            // Once the only open incident is closed, the incident counter shows a single space
            // instead of a number.
            await Ayudas.Contador("Cámaras frigoríficas", 2, " ");

            // En la consulta con las cerradas ninguna lleva lápiz, y la cerrada es de sólo lectura.
            await AbreConsulta(Plan10, "Cámaras frigoríficas");
            await Pantalla.Espera(() => Filas(Plan10).Count() == 2);
            // The pencil icon marks editable rows; none may appear once both incidents are closed.
            Assert.DoesNotContain(await Pantalla.EnUI(() => Vistas<Image>().ToList()), i => (i.Source as FileImageSource)?.File == "icono_lapiz.png");
            // The row at 08:15:00 is the one closed in this test, as the notes checked below show.
            await Ayudas.PulsaTexto(await Pantalla.EnUI(() => Filas(Plan10).First(t => t.Contains(" 08:15:00 "))));
            await Ayudas.EsperaPagina<VisualitzaIncidencia>();
            await Ayudas.ConTexto<Label>("Puerta ajustada");
            await Ayudas.ConTexto<Label>(Utils.Mensaje("T_fecha_cierre"));
            // The or pattern applies to ClassId only and && applies afterwards, so the check fails
            // if either button is visible.
            Assert.False(await Pantalla.EnUI(() => Vistas<StackLayout>().Any(v => v.ClassId is "StackCerrar" or "StackGuardar" && v.IsVisible)));
            Assert.Empty(Pantalla.Fallos);
        }

        // ---------- ayudas ----------
        static async Task<Servidor> Inicia()
        {
            // The caller owns the returned server and disposes it with await using. Launch and
            // login need it to be running already.
            var ws = await Servidor.Arranca();
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();
            return ws;
        }

        // En Revisión de limpieza diaria, el primer tick: blanco → verde → elegir el rojo abre la incidencia.
        static async Task AbreTickRojo()
        {
            await Ayudas.PulsaTexto(Plan10);
            await Ayudas.PulsaTexto("Revisión de limpieza diaria");
            await Ayudas.EsperaPagina<MenuRegistre>();
            await Ayudas.Toca(await Ayudas.PorClassId<Image>("0"));
            await Ayudas.Toca(await Ayudas.PorClassId<Image>("0"));
            await Ayudas.Toca(await Ayudas.PorClassId<Image>("popRojo"));
            await Ayudas.EsperaPagina<Incidencias>();
        }

        // Guarda la incidencia, vuelve a abrirla desde su tick rojo y mira si enseña foto.
        static async Task GuardaYReabre(bool conFoto)
        {
            // The type pattern makes sure FindByName is only called once the incident page is
            // current.
            await Pantalla.Espera(() => Pantalla.PaginaActual is Incidencias p && !p.FindByName<View>("modalCargando").IsVisible);
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("StackGuardar"));
            await Responde("T_Si");
            await Ayudas.EsperaPagina<MenuRegistre>();
            // The first tick, now red, reopens its incident when tapped.
            await Ayudas.Toca(await Ayudas.PorClassId<Image>("0"));
            await Ayudas.EsperaPagina<Incidencias>();
            await Pantalla.Espera(() => !Pantalla.PaginaActual.FindByName<View>("modalCargando").IsVisible);
            // The result is compared with conFoto, so the same helper checks both that the photo
            // was kept and that it was removed.
            Assert.Equal(conFoto, await Pantalla.EnUI(() => Pantalla.PaginaActual.FindByName<Image>("ImgIncidencia").IsVisible));
        }

        // Pestaña de incidencias → plan → capítulo (con filtros).
        static async Task AbreConsulta(string plan, string capitulo)
        {
            await Ayudas.PulsaTexto(Utils.Mensaje("T_incidencias"));
            await Ayudas.EsperaPagina<ConsultaIncidencias>();
            await Ayudas.PulsaTexto(plan);
            await Ayudas.EsperaPagina<ConsultaIncidenciasCap>();
            await Ayudas.PulsaTexto(capitulo);
            await Ayudas.EsperaPagina<ConsultaIncidenciasReg>();
        }

        // Desde los capítulos de hoy: el círculo de incidencias de Cámaras frigoríficas y su única abierta, ya cargada.
        static async Task AbreLaAbiertaDeCamaras()
        {
            await Ayudas.EsperaPagina<CapitulosHoy>();
            await Ayudas.Toca(await Ayudas.Contador("Cámaras frigoríficas", 2, "1"));
            await Ayudas.EsperaPagina<ConsultaIncidenciasReg>();
            // SingleOrDefault gives null when no row is listed and throws when more than one is,
            // so exactly one row for the plan is expected.
            await Ayudas.PulsaTexto(await Pantalla.Espera(() => Filas(Plan10).SingleOrDefault()));
            await Ayudas.EsperaPagina<VisualitzaIncidencia>();
            // 6.5 is the value stored on that incident. Waiting for it means the page has loaded
            // before the caller edits it.
            await Ayudas.ConTexto<Label>("6.5");
        }

        // En la lista de incidencias de un capítulo, abre la de hoy.
        static async Task AbreLaDeHoy()
        {
            await Ayudas.EsperaPagina<ConsultaIncidenciasReg>();
            // Rows start with the date as dd/MM/yyyy. The invariant culture keeps the slash
            // separators whatever the device culture is.
            await Ayudas.PulsaTexto(await Pantalla.Espera(() => Textos().FirstOrDefault(t => t.StartsWith(DateTime.Today.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture)))));
            await Ayudas.EsperaPagina<VisualitzaIncidencia>();
        }

        // Responde a la pregunta abierta con el botón de ese texto y espera a que se cierre.
        static async Task Responde(string codigo)
        {
            // The button is found first, so the popup captured next is the one it belongs to.
            Button boton = await Ayudas.ConTexto<Button>(Utils.Mensaje(codigo));
            // The popup stack is read on the UI thread; Last is the topmost popup.
            var popup = await Pantalla.EnUI(() => PopupNavigation.Instance.PopupStack.Last());
            await Ayudas.Pulsa(boton);
            // The wait is on that popup instance rather than on an empty stack, because answering
            // may open another popup straight away.
            await Pantalla.Espera(() => !PopupNavigation.Instance.PopupStack.Contains(popup));
        }

        static async Task Elige(string combo, string opcion) => await Ayudas.Elige(await Ayudas.Vista<CustomControlPicker>(combo), opcion);

        static IEnumerable<T> Vistas<T>() where T : Element => Ayudas.Bajo(Pantalla.PaginaActual).OfType<T>();

        /// <summary>
        /// Only visible labels with text count, so rows left hidden in the layout are not matched.
        /// </summary>
        static IEnumerable<string> Textos() => Vistas<Label>().Where(l => l.IsVisible && !string.IsNullOrEmpty(l.Text)).Select(l => l.Text);

        // Filas de la lista de incidencias: "fecha hora capítulo (plan)".
        static IEnumerable<string> Filas(string plan) => Textos().Where(t => char.IsDigit(t[0]) && t.EndsWith("(" + plan + ")"));
    }
}
