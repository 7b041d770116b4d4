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
    // Registro de líneas (tipos 33, 36), tareas en dos fases (37) con su lista de pendientes y el
    // colaborador, y la foto de la cámara en un adjunto, en línea contra el web service sustituto.
    public class RegistroMultiTests
    {
        [Fact]
        public async Task Tipo33GuardaUnaLineaRellenandoCadaClaseDeCampo()
        {
            await using var ws = await Servidor.Arranca();
            await AbreEspor("Registros esporádicos", "Recepción de materias primas");
            await Ayudas.PulsaTexto("Recepción de materias primas");
            await Ayudas.EsperaPagina<MenuRegistre>();

            await Teclea("Peso lote A (kg)", "60");
            await Teclea("Peso lote B (kg)", "50");
            await Ayudas.ConTexto<Label>("110");
            // Sin disposición no se abren los diálogos de fecha y hora: se fija lo que eligen.
            DateTime caducidad = DateTime.Today.AddDays(10);
            var fecha = await Celda<DatePicker>("Fecha de caducidad");
            await Pantalla.EnUI(() => fecha.Date = caducidad);
            var hora = await Celda<TimePicker>("Hora de llegada");
            await Pantalla.EnUI(() => hora.Time = new TimeSpan(7, 30, 0));
            await Ayudas.Toca(await Celda<StackLayout>("Tiempo de descarga"));
            var crono = await Ayudas.Vista<ModalCronometro>("modalcrono");
            await Ayudas.Toca(Bajo(crono).OfType<Image>().First());
            await Pantalla.Espera(() => Bajo(crono).OfType<Label>().Any(l => l.Text == "0:00:01"));
            await Ayudas.Toca(Bajo(crono).OfType<Image>().First(i => i.ClassId == "img_guardar"));
            await Elige(await Lista("Producto"), "Pollo entero");

            // El producto rellena su proveedor y el grid se repinta con lo ya puesto.
            await Pantalla.Espera(() => Bajo(Pantalla.PaginaActual).OfType<Entry>().Any(e => e.Text == "Avícola del Vallès"));
            Assert.Equal(caducidad, (await Celda<DatePicker>("Fecha de caducidad")).Date);
            Assert.Equal(new TimeSpan(7, 30, 0), (await Celda<TimePicker>("Hora de llegada")).Time);
            await Ayudas.ConTexto<Label>("0:00:01");
            await Guarda();
            await Contador("Recepción de materias primas", 3, "1");
            Assert.Empty(Pantalla.Alertas);
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task Tipo36GuardaUnaLineaYBajaElContador()
        {
            await using var ws = await Servidor.Arranca();
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();
            await Ayudas.PulsaTexto("Recepción y producción");
            await Ayudas.Toca(await Contador("Control de aceite de freidoras", 1, "2"));
            await Ayudas.EsperaPagina<MenuRegistre>();

            await Ayudas.ConTexto<Label>("Freidora 1");
            await Teclea("Compuestos polares (%)", "12");
            await Elige(await Lista("Aspecto del aceite"), "Correcto");
            await Ayudas.Toca(await Celda<Image>("Aceite cambiado"));
            await Guarda();

            await Ayudas.EsperaPagina<CapitulosHoy>();
            await Contador("Control de aceite de freidoras", 1, "1");
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task Tipo37PasaPorSusDosFasesYLaUltimaPideElColaborador()
        {
            await using var ws = await Servidor.Arranca();
            await AbreEspor("Plan de limpieza a fondo", "Limpieza a fondo en dos fases");
            await Ayudas.PulsaTexto("Limpieza a fondo en dos fases");
            await Ayudas.EsperaPagina<MenuRegistre>();
            await Elige(await Lista("Producto de limpieza"), "Detergente alcalino");
            await Guarda();

            // La fase 1 deja la tarea pendiente: sale en la lista de pendientes.
            await Ayudas.EsperaPagina<CapitulosEspor>();
            await Ayudas.Toca(await Contador("Limpieza a fondo en dos fases", 2, "1"));
            await Ayudas.EsperaPagina<ConsultaStandBy>();
            await Ayudas.ConTexto<Label>("Detergente alcalino");
            await Ayudas.PulsaTexto("Cámara 1");
            await Ayudas.EsperaPagina<MenuRegistreStandBy>();
            Assert.EndsWith("Cámara 1 " + Utils.Mensaje("T_fase") + " 2", (await Ayudas.Vista<Label>("lblTituloRegistro")).Text);
            await Ayudas.ConTexto<Label>("Detergente alcalino");
            await Ayudas.Toca(await Celda<Image>("Superficies limpias"));
            await EscribeEntrada("Verificado por", "Marta");
            await Guarda();

            // SW03GEN vacío: esta página pide el colaborador antes de guardar la última fase.
            await Ayudas.ConTexto<Label>(Utils.Mensaje("T_Colaborador"));
            var colaborador = await Pantalla.Espera(() => Bajo(PopupNavigation.Instance.PopupStack.Last()).OfType<Entry>().FirstOrDefault());
            await Ayudas.Escribe(colaborador, "Pere");
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("stackBtnGuardar"));

            // Terminada, deja la lista de pendientes (que se cierra sola) y el contador.
            await Ayudas.EsperaPagina<CapitulosEspor>();
            await Contador("Limpieza a fondo en dos fases", 2, " ");
            Assert.Empty(Pantalla.Alertas);
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task Tipo37UnaTareaDeOtraLineaSeEliminaDeLasPendientes()
        {
            await using var ws = await Servidor.Arranca();
            await AbreEspor("Plan de limpieza a fondo", "Limpieza a fondo en dos fases");
            await Ayudas.Toca(await Ayudas.PorClassId<Image>("0;1"));
            await Ayudas.EsperaPagina<MenuRegistre>();
            CustomControlPicker producto = await Lista("Producto de limpieza");
            await Elige(await Lista("Cámara 1"), "Obrador");
            // La otra línea vuelve a pintar sus ítems cuando llegan.
            await Pantalla.Espera(() => producto.Parent == null);
            await Elige(await Lista("Producto de limpieza"), "Desinfectante clorado");
            await Guarda();
            await Ayudas.EsperaPagina<CapitulosEspor>();
            await Ayudas.Toca(await Contador("Limpieza a fondo en dos fases", 2, "1"));
            await Ayudas.PulsaTexto("Obrador");
            await Ayudas.EsperaPagina<MenuRegistreStandBy>();

            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("StackEliminar"));
            await Ayudas.PulsaTexto(Utils.Mensaje("T_Si"));

            await Ayudas.EsperaPagina<CapitulosEspor>();
            await Contador("Limpieza a fondo en dos fases", 2, " ");
            Assert.Empty(Pantalla.Alertas);
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task LaFotoDeLaCamaraQuedaEnElAdjuntoYSeGuarda()
        {
            string foto = Path.Combine(Path.GetTempPath(), "mivaria-" + Guid.NewGuid().ToString("N"), "albaran.png");
            Directory.CreateDirectory(Path.GetDirectoryName(foto));
            File.WriteAllBytes(foto, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR42mP4//8/AAX+Av4zEpUUAAAAAElFTkSuQmCC"));
            try
            {
                await using var ws = await Servidor.Arranca();
                await AbreEspor("Registros esporádicos", "Recepción de materias primas");
                await Ayudas.PulsaTexto("Recepción de materias primas");
                await Ayudas.EsperaPagina<MenuRegistre>();
                await Elige(await Lista("Refrigerados"), "Secos y envasados");

                // Primero la cámara se cancela (sin foto): el campo sigue vacío.
                await Ayudas.Toca(await Celda<StackLayout>("Foto del albarán"));
                await Ayudas.PulsaTexto(Utils.Mensaje("T_Camara"));
                await Pantalla.Espera(() => PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.True((await Celda<Image>("Foto del albarán")).IsVisible);
                Environment.SetEnvironmentVariable("MIVARIA_FOTO", foto);
                await Ayudas.Toca(await Celda<StackLayout>("Foto del albarán"));
                await Ayudas.PulsaTexto(Utils.Mensaje("T_Camara"));
                await Ayudas.ConTexto<Label>("albaran");
                await Elige(await Lista("Estado del embalaje"), "Correcto");
                await Teclea("Número de bultos", "12");
                await Ayudas.Toca(await Celda<StackLayout>("Observaciones"));
                var texto = await Ayudas.Vista<ModalText>("modaltext");
                await Pantalla.EnUI(() => Bajo(texto).OfType<Editor>().First().Text = "Sin golpes");
                await Ayudas.Toca(Bajo(texto).OfType<Image>().First(i => i.ClassId == "img_derecha"));
                await Ayudas.ConTexto<Label>("Sin golpes");
                await Guarda();

                await Contador("Recepción de materias primas", 3, "1");
                Assert.Empty(Pantalla.Alertas);
                Assert.Empty(Pantalla.Fallos);
            }
            finally { Environment.SetEnvironmentVariable("MIVARIA_FOTO", null); }
        }

        // ---------- ayudas ----------
        static async Task AbreEspor(string plan, string capitulo)
        {
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();
            await Ayudas.PulsaTexto(Utils.Mensaje("T_tareas_espo"));
            await Ayudas.EsperaPagina<PlanesEspor>();
            await Ayudas.PulsaTexto(plan);
            await Ayudas.EsperaPagina<CapitulosEspor>();
            await Ayudas.ConTexto<Label>(capitulo);
        }

        // La etiqueta de la columna del capítulo (CapitulosHoy 1 = pendientes; CapitulosEspor 2 = registros,
        // 3 = incidencias) cuando muestra ese valor, ya acabada la carga de la lista.
        static Task<Label> Contador(string capitulo, int columna, string valor) => Pantalla.Espera(() =>
        {
            if (Pantalla.PaginaActual.FindByName<View>("modalCargando")?.IsVisible != false) return null;
            var ls = Bajo(Pantalla.PaginaActual).OfType<Label>().ToList();
            string fila = ls.FirstOrDefault(l => l.Text == capitulo)?.ClassId.Split(';')[0];
            return ls.FirstOrDefault(l => l.ClassId == fila + ";" + columna && l.Text == valor);
        });

        // El control del ítem con esa etiqueta: comparte su ClassId (el índice del registro).
        static Task<T> Celda<T>(string item) where T : View => Pantalla.Espera(() =>
        {
            var vs = Bajo(Pantalla.PaginaActual).ToList();
            string id = vs.OfType<Label>().FirstOrDefault(l => l.Text == item && l.ClassId != null)?.ClassId;
            return vs.OfType<T>().FirstOrDefault(v => !(v is Label) && id != null && v.ClassId == id);
        });

        // La lista del ítem con esa etiqueta, o el selector que muestra ese texto (su título o lo elegido).
        static Task<CustomControlPicker> Lista(string texto) => Pantalla.Espera(() =>
        {
            var vs = Bajo(Pantalla.PaginaActual).ToList();
            string id = vs.OfType<Label>().FirstOrDefault(l => l.Text == texto && l.ClassId != null)?.ClassId;
            return vs.OfType<CustomControlPicker>().FirstOrDefault(p => p.customClassId == id || Bajo(p).OfType<Label>().Any(l => l.IsVisible && l.Text == texto));
        });

        static async Task Teclea(string item, string numero)
        {
            await Ayudas.Toca(await Celda<StackLayout>(item));
            var teclado = await Ayudas.Vista<TecladoNumerico>("cTecladoNum");
            await Pantalla.Espera(() => ((View)teclado.Parent).IsVisible);
            foreach (char c in numero) await Ayudas.Pulsa(Bajo(teclado).OfType<Button>().First(b => b.Text == c.ToString()));
            await Ayudas.Toca(Bajo(teclado).OfType<Image>().First(i => i.ClassId == "img_guardar"));
        }

        // Toca el campo de texto corto y escribe en la entrada que aparece (que guarda lo escrito una vez enlazada).
        static async Task EscribeEntrada(string item, string texto)
        {
            await Ayudas.Toca(await Celda<Image>(item));
            var e = await Celda<Entry>(item);
            await Pantalla.Espera(() =>
            {
                e.Text = e.Text == texto ? "" : texto;
                return e.Text == texto && Variables.lRegistrosCapitulo[int.Parse(e.ClassId)].ValorContingut == texto;
            });
        }

        static async Task Elige(CustomControlPicker lista, string opcion)
        {
            await Ayudas.Toca(lista);
            await Ayudas.EsperaPagina<ModalSeleccionaPage>();
            await Ayudas.PulsaTexto(opcion);
            await Pantalla.Espera(() => !(Pantalla.PaginaActual is ModalSeleccionaPage));
        }

        static async Task Guarda()
        {
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("img_guardar"));
            await Ayudas.PulsaTexto(Utils.Mensaje("T_Si"));
        }

        static IEnumerable<Element> Bajo(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Bajo));
    }
}
