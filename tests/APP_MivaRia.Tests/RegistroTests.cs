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
            await Contadores("Cámaras frigoríficas", "5", "1");
            await PulsaTexto("Cámaras frigoríficas");

            await Teclea("Cámara 1 - carne (ºC)", "3");
            await Teclea("Cámara 2 - pescado (ºC)", "2");
            await Teclea("Congelador (ºC)", "-20");
            await Teclea("Humedad cámara 1 (%)", "60");
            await Guarda();
            // El ítem I obliga a registrar su incidencia antes de enviar.
            await Ayudas.EsperaPagina<Incidencias>();
            await Elige(await Ayudas.Vista<CustomControlPicker>("cmbTipoIncidencia"), "Equipo averiado");
            await Elige(await Ayudas.Vista<CustomControlPicker>("cmbAccionCorrectora"), "Avisar al servicio técnico");
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("StackGuardar"));
            await PulsaTexto(Utils.Mensaje("T_Si"));

            // Todos los ítems hechos hoy y una incidencia abierta más.
            await Contadores("Cámaras frigoríficas", " ", "2");
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task UnValorFueraDeRangoAbreLaIncidencia()
        {
            await using var ws = await Servidor.Arranca();
            await AbreCapitulo("Control de temperaturas y limpieza", "Cámaras frigoríficas");
            await PulsaTexto("Cámaras frigoríficas");

            await Teclea("Cámara 1 - carne (ºC)", "9");

            await Ayudas.EsperaPagina<Incidencias>();
            await Ayudas.ConTexto<Label>("9");
            await Ayudas.ConTexto<Label>("Cámara 1 - carne (ºC)");
            // Volver sin guardar la incidencia deja la celda sin valor.
            await Sal(Utils.Mensaje("T_Si"));
            await Ayudas.EsperaPagina<MenuRegistre>();
            var celda = await Celda<StackLayout>("Cámara 1 - carne (ºC)");
            Assert.False(await Pantalla.EnUI(() => celda.Children[1].IsVisible));
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task Tipo32GuardaLosTicksMarcados()
        {
            await using var ws = await Servidor.Arranca();
            await AbreCapitulo("Control de temperaturas y limpieza", "Revisión de limpieza diaria");
            await PulsaTexto("Revisión de limpieza diaria");

            await Ayudas.Toca(await Celda<Image>("Suelos y desagües limpios"));
            await Ayudas.Toca(await Celda<Image>("Cubos de basura tapados"));
            await Guarda();

            await Contadores("Revisión de limpieza diaria", "1", " ");
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task Tipo35GuardaLaParejaConSuValorDeLista()
        {
            await using var ws = await Servidor.Arranca();
            await AbreCapitulo("Recepción y producción", "Recepción de mercancía");
            await PulsaTexto("Recepción de mercancía");

            await Elige(await Lista("Producto refrigerado"), "Pollo entero");
            await Ayudas.ConTexto<Label>("Pollo entero");
            await Ayudas.Toca(await Celda<Image>("Producto refrigerado", 1));
            await Guarda();

            await Contadores("Recepción de mercancía", "1", " ");
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task UnaParejaAMediasAvisaQueFaltanCamposYNoEnviaNada()
        {
            await using var ws = await Servidor.Arranca();
            await AbreCapitulo("Recepción y producción", "Recepción de mercancía");
            await PulsaTexto("Recepción de mercancía");

            await Elige(await Lista("Producto refrigerado"), "Pollo entero");
            await Guarda();

            Alerta alerta = await Ayudas.EsperaAlerta(Utils.Mensaje("E_ErrorGuardaItem"));
            Assert.Equal(Utils.Mensaje("E_faltan_campos"), alerta.Mensaje);
            await Sal(Utils.Mensaje("T_Si"));
            await Contadores("Recepción de mercancía", "2", " ");
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task TocarUnItemMuestraSuAyuda()
        {
            await using var ws = await Servidor.Arranca();
            await AbreCapitulo("Control de temperaturas y limpieza", "Cámaras frigoríficas");
            await PulsaTexto("Cámaras frigoríficas");

            await PulsaTexto("Cámara 1 - carne (ºC)");

            await Ayudas.ConTexto<Label>("Cómo medir");
            await Ayudas.ConTexto<Label>("Lea el termómetro de la puerta con la cámara cerrada. Rango correcto: 0 a 5 ºC.");
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task ElegirElProductoRellenaSuProveedor()
        {
            await using var ws = await Servidor.Arranca();
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();
            await PulsaTexto(Utils.Mensaje("T_tareas_espo"));
            await PulsaTexto("Registros esporádicos");
            await PulsaTexto("Recepción de materias primas");
            await Ayudas.EsperaPagina<MenuRegistre>();

            await Elige(await Lista("Producto"), "Ternera");

            string id = (await Ayudas.ConTexto<Label>("Proveedor")).ClassId;
            await Pantalla.Espera(() => Bajo(Pantalla.PaginaActual).OfType<Entry>().Any(e => e.ClassId == id && e.IsVisible && e.Text == "Carnes Montseny"));
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task SalirConValoresSinGuardarPreguntaAntes()
        {
            await using var ws = await Servidor.Arranca();
            await AbreCapitulo("Control de temperaturas y limpieza", "Cámaras frigoríficas");
            await PulsaTexto("Cámaras frigoríficas");
            await Teclea("Cámara 1 - carne (ºC)", "3");

            await Sal(Utils.Mensaje("T_No"));
            Assert.IsType<MenuRegistre>(Pantalla.PaginaActual);
            await Sal(Utils.Mensaje("T_Si"));

            await Contadores("Cámaras frigoríficas", "5", "1");
            Assert.Empty(Pantalla.Fallos);
        }

        // ---------- ayudas ----------
        static Task PulsaTexto(string t) => Ayudas.PulsaTexto(t);

        static async Task AbreCapitulo(string plan, string capitulo)
        {
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();
            await PulsaTexto(plan);
            await Ayudas.EsperaPagina<CapitulosHoy>();
            await Ayudas.ConTexto<Label>(capitulo);
        }

        // Espera a que CapitulosHoy muestre esos pendientes e incidencias del capítulo (" " = cero).
        static Task Contadores(string capitulo, string items, string incidencias) => Pantalla.Espera(() =>
        {
            var ls = Bajo(Pantalla.PaginaActual).OfType<Label>().ToList();
            string fila = ls.FirstOrDefault(l => l.Text == capitulo)?.ClassId.Split(';')[0];
            string C(int col) => ls.FirstOrDefault(l => l.ClassId == fila + ";" + col)?.Text;
            return Pantalla.PaginaActual is CapitulosHoy && C(1) == items && C(2) == incidencias;
        });

        // Toca la celda numérica del ítem, teclea el número y lo acepta en el teclado.
        static async Task Teclea(string item, string numero)
        {
            await Ayudas.Toca(await Celda<StackLayout>(item));
            var teclado = await Ayudas.Vista<TecladoNumerico>("cTecladoNum");
            await Pantalla.Espera(() => ((View)teclado.Parent).IsVisible);
            foreach (char c in numero)
                await Pantalla.EnUI(() => Bajo(teclado).OfType<Button>().First(b => b.Text == (c == '-' ? "±" : c.ToString())).SendClicked());
            await Ayudas.Toca(await Pantalla.EnUI(() => Bajo(teclado).OfType<Image>().First(i => i.ClassId == "img_guardar")));
        }

        // Flecha atrás y respuesta a la pregunta de salir sin guardar.
        static async Task Sal(string respuesta)
        {
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("StackVolver"));
            await Ayudas.ConTexto<Label>(Utils.Mensaje("P_salir_sin_guardar"));
            await PulsaTexto(respuesta);
            await Pantalla.Espera(() => !Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any());
        }

        // La vista del registro del ítem (o la del siguiente registro, en las parejas del tipo 35).
        static async Task<T> Celda<T>(string item, int siguiente = 0) where T : View
        {
            string id = (int.Parse((await Ayudas.ConTexto<Label>(item)).ClassId) + siguiente).ToString();
            return await Pantalla.Espera(() => Bajo(Pantalla.PaginaActual.FindByName<Grid>("grdTareas")).OfType<T>().FirstOrDefault(v => v.ClassId == id));
        }

        static async Task<CustomControlPicker> Lista(string item)
        {
            string id = (await Ayudas.ConTexto<Label>(item)).ClassId;
            return await Pantalla.Espera(() => Bajo(Pantalla.PaginaActual).OfType<CustomControlPicker>().FirstOrDefault(c => c.customClassId == id));
        }

        static async Task Guarda()
        {
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("img_guardar"));
            await PulsaTexto(Utils.Mensaje("T_Si"));
        }

        // Abre la lista del control (cuando la página ha terminado de cargar) y elige la opción en ModalSeleccionaPage.
        static async Task Elige(CustomControlPicker lista, string opcion)
        {
            await Pantalla.Espera(() => !Pantalla.PaginaActual.FindByName<View>("modalCargando").IsVisible);
            await Ayudas.Toca(lista);
            await Ayudas.EsperaPagina<ModalSeleccionaPage>();
            await PulsaTexto(opcion);
            await Pantalla.Espera(() => !(Pantalla.PaginaActual is ModalSeleccionaPage));
        }

        static IEnumerable<Element> Bajo(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Bajo));
    }
}
