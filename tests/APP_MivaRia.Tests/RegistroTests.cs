/*
 * Exercises in-line entry on MenuRegistre for chapters of today's plans, covering types 31, 32 and
 * 35, out-of-range values, lists, help text, missing fields and leaving without saving. Each test
 * starts the substitute server, then uses AbreCapitulo to sign in and open a plan's CapitulosHoy.
 * It types or picks values, then checks the chapter's two counters with Contadores. Sal drives the
 * back arrow and the leave-without-saving question, waiting until no popup remains.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using APP_MivaRia.Clases;
using APP_MivaRia.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace APP_MivaRia.Tests
{
    // Registro de valores en MenuRegistre (en línea): tipos 31, 32 y 35, listas, ayuda, campos que faltan y salir sin guardar.
    public class RegistroTests
    {
        [Fact]
        public async Task Tipo31GuardaLosValoresYBajaElContador()
        {
            await using var ws = await Servidor.Arranca();
            await AbreCapitulo("Control de temperaturas y limpieza", "Cámaras frigoríficas");
            // Before registering, the chapter has 5 items pending and 1 open incidence.
            await Contadores("Cámaras frigoríficas", "5", "1");
            await Ayudas.PulsaTexto("Cámaras frigoríficas");

            await Ayudas.Teclea("Cámara 1 - carne (ºC)", "3");
            await Ayudas.Teclea("Cámara 2 - pescado (ºC)", "2");
            await Ayudas.Teclea("Congelador (ºC)", "-20");
            await Ayudas.Teclea("Humedad cámara 1 (%)", "60");
            await Ayudas.Guarda();
            // El ítem I obliga a registrar su incidencia antes de enviar.
            await Ayudas.RegistraIncidencia("Equipo averiado", "Avisar al servicio técnico");

            // Todos los ítems hechos hoy y una incidencia abierta más.
            await Contadores("Cámaras frigoríficas", " ", "2");
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task UnValorFueraDeRangoAbreLaIncidencia()
        {
            await using var ws = await Servidor.Arranca();
            await AbreCapitulo("Control de temperaturas y limpieza", "Cámaras frigoríficas");
            await Ayudas.PulsaTexto("Cámaras frigoríficas");

            // 9 ºC is outside the 0 to 5 ºC range given in this item's help, so typing it is
            // enough to open the incidence page.
            await Ayudas.Teclea("Cámara 1 - carne (ºC)", "9");

            await Ayudas.EsperaPagina<Incidencias>();
            await Ayudas.ConTexto<Label>("9");
            await Ayudas.ConTexto<Label>("Cámara 1 - carne (ºC)");
            // Volver sin guardar la incidencia deja la celda sin valor.
            await Sal(Utils.Mensaje("T_Si"));
            await Ayudas.EsperaPagina<MenuRegistre>();
            var celda = await Ayudas.Celda<StackLayout>("Cámara 1 - carne (ºC)");
            // The cell's second child stays hidden, meaning the rejected value was not kept.
            Assert.False(await Pantalla.EnUI(() => celda.Children[1].IsVisible));
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task Tipo32GuardaLosTicksMarcados()
        {
            await using var ws = await Servidor.Arranca();
            await AbreCapitulo("Control de temperaturas y limpieza", "Revisión de limpieza diaria");
            await Ayudas.PulsaTexto("Revisión de limpieza diaria");

            await Ayudas.Toca(await Ayudas.Celda<Image>("Suelos y desagües limpios"));
            await Ayudas.Toca(await Ayudas.Celda<Image>("Cubos de basura tapados"));
            await Ayudas.Guarda();

            // Counters show one item still pending and no incidences.
            await Contadores("Revisión de limpieza diaria", "1", " ");
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task Tipo35GuardaLaParejaConSuValorDeLista()
        {
            await using var ws = await Servidor.Arranca();
            await AbreCapitulo("Recepción y producción", "Recepción de mercancía");
            await Ayudas.PulsaTexto("Recepción de mercancía");

            await Ayudas.Elige(await Ayudas.Lista("Producto refrigerado"), "Pollo entero");
            await Ayudas.ConTexto<Label>("Pollo entero");
            // Index 1 picks the second image of the pair, the tick that completes it.
            await Ayudas.Toca(await Ayudas.Celda<Image>("Producto refrigerado", 1));
            await Ayudas.Guarda();

            await Contadores("Recepción de mercancía", "1", " ");
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task UnaParejaAMediasAvisaQueFaltanCamposYNoEnviaNada()
        {
            await using var ws = await Servidor.Arranca();
            await AbreCapitulo("Recepción y producción", "Recepción de mercancía");
            await Ayudas.PulsaTexto("Recepción de mercancía");

            await Ayudas.Elige(await Ayudas.Lista("Producto refrigerado"), "Pollo entero");
            await Ayudas.Guarda();

            Alerta alerta = await Ayudas.EsperaAlerta(Utils.Mensaje("E_ErrorGuardaItem"));
            // The missing-fields message comes inside the save error alert.
            Assert.Equal(Utils.Mensaje("E_faltan_campos"), alerta.Mensaje);
            await Sal(Utils.Mensaje("T_Si"));
            // Nothing was sent, so both items remain pending.
            await Contadores("Recepción de mercancía", "2", " ");
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task LaListaLargaFiltradaPasaALasCoincidenciasSiguientes()
        {
            await using var ws = await Servidor.Arranca();
            await AbreCapitulo("Recepción y producción", "Recepción de mercancía");
            await Ayudas.PulsaTexto("Recepción de mercancía");
            await Pantalla.Espera(() => Pantalla.PaginaActual.FindByName<View>("modalCargando")?.IsVisible == false);
            await Ayudas.Toca(await Ayudas.Lista("Producto congelado"));
            await Ayudas.EsperaPagina<ModalSeleccionaPage>();

            // 21 de las 23 opciones coinciden: la segunda página trae sólo la que no cabe en la primera.
            await Ayudas.Escribe(await Ayudas.Vista<Entry>("txtFiltro"), "congelad");
            // stackDerecha moves to the next page of filtered results.
            await Ayudas.Toca(await Ayudas.Vista<StackLayout>("stackDerecha"));
            var filas = await Pantalla.EnUI(() => Ayudas.Bajo(Pantalla.PaginaActual.FindByName<StackLayout>("stackGeneral")).OfType<Label>().Select(l => l.Text).ToArray());
            Assert.Equal(new[] { "Frambuesas congeladas" }, filas);
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task TocarUnItemMuestraSuAyuda()
        {
            await using var ws = await Servidor.Arranca();
            await AbreCapitulo("Control de temperaturas y limpieza", "Cámaras frigoríficas");
            await Ayudas.PulsaTexto("Cámaras frigoríficas");

            await Ayudas.PulsaTexto("Cámara 1 - carne (ºC)");

            await Ayudas.ConTexto<Label>("Cómo medir");
            // The help page shows the item's title and its full text.
            await Ayudas.ConTexto<Label>("Lea el termómetro de la puerta con la cámara cerrada. Rango correcto: 0 a 5 ºC.");
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task ElegirElProductoRellenaSuProveedor()
        {
            await using var ws = await Servidor.Arranca();
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();
            await Ayudas.PulsaTexto(Utils.Mensaje("T_tareas_espo"));
            await Ayudas.PulsaTexto("Registros esporádicos");
            await Ayudas.PulsaTexto("Recepción de materias primas");
            await Ayudas.EsperaPagina<MenuRegistre>();

            await Ayudas.Elige(await Ayudas.Lista("Producto"), "Ternera");

            string id = (await Ayudas.ConTexto<Label>("Proveedor")).ClassId;
            // The supplier Entry shares its ClassId with the "Proveedor" label; the wait passes
            // once it is visible and filled from the chosen product.
            await Pantalla.Espera(() => Ayudas.Bajo(Pantalla.PaginaActual).OfType<Entry>().Any(e => e.ClassId == id && e.IsVisible && e.Text == "Carnes Montseny"));
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task SalirConValoresSinGuardarPreguntaAntes()
        {
            await using var ws = await Servidor.Arranca();
            await AbreCapitulo("Control de temperaturas y limpieza", "Cámaras frigoríficas");
            await Ayudas.PulsaTexto("Cámaras frigoríficas");
            await Ayudas.Teclea("Cámara 1 - carne (ºC)", "3");

            // Answering T_No keeps the user on MenuRegistre with the typed value.
            await Sal(Utils.Mensaje("T_No"));
            Assert.IsType<MenuRegistre>(Pantalla.PaginaActual);
            await Sal(Utils.Mensaje("T_Si"));

            // Leaving with T_Si saved nothing, so the counters stay at 5 and 1.
            await Contadores("Cámaras frigoríficas", "5", "1");
            Assert.Empty(Pantalla.Fallos);
        }

        // ---------- ayudas ----------
        static async Task AbreCapitulo(string plan, string capitulo)
        {
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();
            await Ayudas.PulsaTexto(plan);
            await Ayudas.EsperaPagina<CapitulosHoy>();
            await Ayudas.ConTexto<Label>(capitulo);
        }

        // CapitulosHoy con esos pendientes e incidencias del capítulo (" " = cero).
        static async Task Contadores(string capitulo, string items, string incidencias)
        {
            await Ayudas.EsperaPagina<CapitulosHoy>();
            // Column 1 is the pending items, column 2 the open incidences.
            await Ayudas.Contador(capitulo, 1, items);
            await Ayudas.Contador(capitulo, 2, incidencias);
        }

        // Flecha atrás y respuesta a la pregunta de salir sin guardar.
        static async Task Sal(string respuesta)
        {
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("StackVolver"));
            await Ayudas.ConTexto<Label>(Utils.Mensaje("P_salir_sin_guardar"));
            await Ayudas.PulsaTexto(respuesta);
            // Waits for the popup stack to empty so the next step does not act on the closing
            // question.
            await Pantalla.Espera(() => !Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any());
        }
    }
}
