/*
 * Drives the app's registration screens end to end against the substitute web service. Each test
 * starts the server, signs in, opens a plan's chapter, fills cells found by their item labels,
 * saves, and then checks counters, popups and stored values in Variables.lRegistrosCapitulo. The
 * private helpers at the bottom handle interactions that repeat across tests. AbreEspor reaches
 * the sporadic plans, AdjuntaYGuarda and Marca drive the attachment and multiple-choice modals,
 * EscribeEntrada writes a short text field, and Valor reads the label paired with an item. Most
 * tests end by asserting that Pantalla.Alertas and Pantalla.Fallos are empty, so an unexpected
 * alert or recorded failure makes them fail.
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
    // Registro de líneas (tipos 33, 36), tareas en dos fases (37) con su lista de pendientes y el
    // colaborador, la foto de la cámara en un adjunto y la lista múltiple, en línea contra el web
    // service sustituto.
    public class RegistroMultiTests
    {
        [Fact]
        public async Task Tipo33GuardaUnaLineaRellenandoCadaClaseDeCampo()
        {
            // Declared with await using so the substitute server is disposed when the method
            // leaves, including when an assertion throws.
            await using var ws = await Servidor.Arranca();
            await AbreEspor("Registros esporádicos", "Recepción de materias primas");
            await Ayudas.PulsaTexto("Recepción de materias primas");
            await Ayudas.EsperaPagina<MenuRegistre>();

            await Ayudas.Teclea("Peso lote A (kg)", "60");
            await Ayudas.Teclea("Peso lote B (kg)", "50");
            // 60 + 50 = 110: waiting for a label with that text shows the sum field was
            // recalculated once both weights were typed.
            await Ayudas.ConTexto<Label>("110");
            DateTime caducidad = DateTime.Today.AddDays(10);
            await Ayudas.RellenaFechaHoraCronoYProducto(caducidad, new TimeSpan(7, 30, 0));

            // El producto rellenó su proveedor y el grid se repintó con lo ya puesto.
            Assert.Equal(caducidad, (await Ayudas.Celda<DatePicker>("Fecha de caducidad")).Date);
            Assert.Equal(new TimeSpan(7, 30, 0), (await Ayudas.Celda<TimePicker>("Hora de llegada")).Time);
            // Waits for the chronometer cell to show 0:00:01 before saving, so the saved line
            // includes that value.
            await Ayudas.ConTexto<Label>("0:00:01");
            await Ayudas.Guarda();
            // Column 3 of this chapter's counter must read "1" after the single line is saved.
            await Ayudas.Contador("Recepción de materias primas", 3, "1");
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
            // Column 1 of the chapter's counter reads "2" before registering; tapping it opens the
            // registry for that chapter.
            await Ayudas.Toca(await Ayudas.Contador("Control de aceite de freidoras", 1, "2"));
            await Ayudas.EsperaPagina<MenuRegistre>();

            await Ayudas.ConTexto<Label>("Freidora 1");
            await Ayudas.Teclea("Compuestos polares (%)", "12");
            await Ayudas.Elige(await Ayudas.Lista("Aspecto del aceite"), "Correcto");
            // Tapping the image cell toggles the tick for this item.
            await Ayudas.Toca(await Ayudas.Celda<Image>("Aceite cambiado"));
            await Ayudas.Guarda();

            await Ayudas.EsperaPagina<CapitulosHoy>();
            // One saved line takes the counter from "2" down to "1".
            await Ayudas.Contador("Control de aceite de freidoras", 1, "1");
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task Tipo37PasaPorSusDosFasesYLaUltimaPideElColaborador()
        {
            await using var ws = await Servidor.Arranca();
            await AbreEspor("Plan de limpieza a fondo", "Limpieza a fondo en dos fases");
            await Ayudas.PulsaTexto("Limpieza a fondo en dos fases");
            await Ayudas.EsperaPagina<MenuRegistre>();
            await Ayudas.Elige(await Ayudas.Lista("Producto de limpieza"), "Detergente alcalino");
            await Ayudas.Guarda();

            // La fase 1 deja la tarea pendiente: sale en la lista de pendientes.
            await Ayudas.EsperaPagina<CapitulosEspor>();
            // The pending counter in column 2 reads "1" after phase 1; tapping it opens
            // ConsultaStandBy, which must list the product chosen in phase 1.
            await Ayudas.Toca(await Ayudas.Contador("Limpieza a fondo en dos fases", 2, "1"));
            await Ayudas.EsperaPagina<ConsultaStandBy>();
            await Ayudas.ConTexto<Label>("Detergente alcalino");
            await Ayudas.PulsaTexto("Cámara 1");
            await Ayudas.EsperaPagina<MenuRegistreStandBy>();
            // The phase 2 title ends with the line name, then the localized "T_fase" word, then
            // the phase number 2.
            Assert.EndsWith("Cámara 1 " + Utils.Mensaje("T_fase") + " 2", (await Ayudas.Vista<Label>("lblTituloRegistro")).Text);
            await Ayudas.ConTexto<Label>("Detergente alcalino");
            await Ayudas.Toca(await Ayudas.Celda<Image>("Superficies limpias"));
            // EscribeEntrada only returns once the text has reached the record list, so Guarda
            // saves it.
            await EscribeEntrada("Verificado por", "Marta");
            await Ayudas.Guarda();

            // SW03GEN vacío: esta página pide el colaborador antes de guardar la última fase.
            await Ayudas.ConTexto<Label>(Utils.Mensaje("T_Colaborador"));
            // The collaborator field is the first Entry under the topmost popup. Espera polls
            // until that popup and its Entry exist, because the popup appears asynchronously after
            // Guarda.
            var colaborador = await Pantalla.Espera(() => Ayudas.Bajo(PopupNavigation.Instance.PopupStack.Last()).OfType<Entry>().FirstOrDefault());
            await Ayudas.Escribe(colaborador, "Pere");
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("stackBtnGuardar"));

            // Terminada, deja la lista de pendientes (que se cierra sola) y el contador.
            await Ayudas.EsperaPagina<CapitulosEspor>();
            // " " stands for zero, so column 2 going blank shows the finished task is no longer
            // pending.
            await Ayudas.Contador("Limpieza a fondo en dos fases", 2, " ");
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
            // The reference is kept so the wait below can detect when this picker is removed from
            // the page.
            CustomControlPicker producto = await Ayudas.Lista("Producto de limpieza");
            // Choosing another line ("Obrador" instead of "Cámara 1") makes the page rebuild its
            // item cells.
            await Ayudas.Elige(await Ayudas.Lista("Cámara 1"), "Obrador");
            // La otra línea vuelve a pintar sus ítems cuando llegan.
            await Pantalla.Espera(() => producto.Parent == null);
            // The picker is looked up again because the one held in producto has been detached.
            await Ayudas.Elige(await Ayudas.Lista("Producto de limpieza"), "Desinfectante clorado");
            await Ayudas.Guarda();
            await Ayudas.EsperaPagina<CapitulosEspor>();
            await Ayudas.Toca(await Ayudas.Contador("Limpieza a fondo en dos fases", 2, "1"));
            await Ayudas.PulsaTexto("Obrador");
            await Ayudas.EsperaPagina<MenuRegistreStandBy>();

            // StackEliminar asks for confirmation; answering T_Si deletes the pending task of the
            // "Obrador" line.
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("StackEliminar"));
            await Ayudas.PulsaTexto(Utils.Mensaje("T_Si"));

            await Ayudas.EsperaPagina<CapitulosEspor>();
            // After the deletion the pending counter in column 2 is blank (zero) again.
            await Ayudas.Contador("Limpieza a fondo en dos fases", 2, " ");
            Assert.Empty(Pantalla.Alertas);
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task LaFotoDeLaCamaraQuedaEnElAdjuntoYSeGuarda()
        {
            // The finally block clears MIVARIA_FOTO whatever happens, so the value is not left
            // behind for later tests in the same process.
            try
            {
                await using var ws = await Servidor.Arranca();
                await AbreEspor("Registros esporádicos", "Recepción de materias primas");
                await Ayudas.PulsaTexto("Recepción de materias primas");
                await Ayudas.EsperaPagina<MenuRegistre>();
                await Ayudas.Elige(await Ayudas.Lista("Refrigerados"), "Secos y envasados");

                // Primero la cámara se cancela (sin foto): el campo sigue vacío.
                await Ayudas.Toca(await Ayudas.Celda<StackLayout>("Foto del albarán"));
                await Ayudas.PulsaTexto(Utils.Mensaje("T_Camara"));
                // No photo is provided yet, so choosing the camera just closes the popup; the cell
                // still shows its placeholder image.
                await Pantalla.Espera(() => PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.True((await Ayudas.Celda<Image>("Foto del albarán")).IsVisible);
                // From here the camera returns a photo called "albaran", whose name then appears
                // in the cell's label.
                Ayudas.Foto("albaran");
                await Ayudas.Toca(await Ayudas.Celda<StackLayout>("Foto del albarán"));
                await Ayudas.PulsaTexto(Utils.Mensaje("T_Camara"));
                await Ayudas.ConTexto<Label>("albaran");
                await Ayudas.Elige(await Ayudas.Lista("Estado del embalaje"), "Correcto");
                await Ayudas.Teclea("Número de bultos", "12");
                await Ayudas.Toca(await Ayudas.Celda<StackLayout>("Observaciones"));
                // Observaciones opens a ModalText. Its Editor is filled directly on the UI thread,
                // and the img_derecha image confirms the text back into the cell.
                var texto = await Ayudas.Vista<ModalText>("modaltext");
                await Pantalla.EnUI(() => Ayudas.Bajo(texto).OfType<Editor>().First().Text = "Sin golpes");
                await Ayudas.Toca(Ayudas.Bajo(texto).OfType<Image>().First(i => i.ClassId == "img_derecha"));
                await Ayudas.ConTexto<Label>("Sin golpes");
                await Ayudas.Guarda();

                await Ayudas.Contador("Recepción de materias primas", 3, "1");
                Assert.Empty(Pantalla.Alertas);
                Assert.Empty(Pantalla.Fallos);
            }
            finally { Environment.SetEnvironmentVariable("MIVARIA_FOTO", null); }
        }

        [Fact]
        public async Task Tipo33CalculaElTiempoYLaMermaConCodigosDeDosCifrasYCamposVaciosEnMedio()
        {
            await using var ws = await Servidor.Arranca();
            await AbreEspor("Registros esporádicos", "Control de cocción");
            await Ayudas.PulsaTexto("Control de cocción");
            await Ayudas.EsperaPagina<MenuRegistre>();

            // Mismo día (del 1 al 12, que se lee igual en cualquier cultura) de 7:00 a 15:45.
            foreach (string fecha in new[] { "Fecha de inicio", "Fecha de fin" })
            {
                var f = await Ayudas.Celda<DatePicker>(fecha);
                // Both dates are set to the same day, so the duration is just 15:45 - 7:00 = 8:45,
                // read as "08:45:00" below.
                await Pantalla.EnUI(() => f.Date = new DateTime(2025, 3, 5));
            }
            var inicio = await Ayudas.Celda<TimePicker>("Hora de inicio");
            await Pantalla.EnUI(() => inicio.Time = new TimeSpan(7, 0, 0));
            var fin = await Ayudas.Celda<TimePicker>("Hora de fin");
            await Pantalla.EnUI(() => fin.Time = new TimeSpan(15, 45, 0));
            // Merma = #1 - #10, con la temperatura y las observaciones aún vacías.
            await Ayudas.Teclea("Peso en crudo (kg)", "12");
            await Ayudas.Teclea("Peso cocido (kg)", "9");

            // 12 - 9 = 3. Waiting for this result ensures recalculation has finished before the
            // duration label is read.
            await Pantalla.Espera(() => Valor("Merma (kg)") == "3");
            // The label is read on the UI thread, since the page tree may still be changing.
            Assert.Equal("08:45:00", await Pantalla.EnUI(() => Valor("Tiempo de cocción")));
            Assert.Empty(Pantalla.Alertas);
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task Tipo33UnaRestaDeHorasSinFechaQuedaEnBlancoSinCerrarLaApp()
        {
            await using var ws = await Servidor.Arranca();
            await AbreEspor("Registros esporádicos", "Control de cocción");
            await Ayudas.PulsaTexto("Control de cocción");
            await Ayudas.EsperaPagina<MenuRegistre>();
            // Switching the line to "Abatidor 1" brings up the cells for that line, including
            // hour-only time fields.
            await Ayudas.Elige(await Ayudas.Lista("Horno 1"), "Abatidor 1");

            var entrada = await Ayudas.Celda<TimePicker>("Hora de entrada");
            await Pantalla.EnUI(() => entrada.Time = new TimeSpan(10, 0, 0));
            var salida = await Ayudas.Celda<TimePicker>("Hora de salida");
            await Pantalla.EnUI(() => salida.Time = new TimeSpan(11, 30, 0));
            await Ayudas.Teclea("Temperatura final (ºC)", "3");

            await Pantalla.Espera(() => Valor("Temperatura final (ºC)") == "3");
            // These times have no date, so the duration stays blank; the empty Fallos check shows
            // no exception was recorded.
            Assert.Equal("", await Pantalla.EnUI(() => Valor("Tiempo de enfriamiento")));
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task Tipo37EnLaFase2LasOperacionesUsanSusItemsAunqueHayaUnoDeLaFase3EnMedio()
        {
            await using var ws = await Servidor.Arranca();
            await AbreEspor("Plan de limpieza a fondo", "Descongelación en tres fases");
            await Ayudas.PulsaTexto("Descongelación en tres fases");
            await Ayudas.EsperaPagina<MenuRegistre>();
            // Phase 1 stores the initial weight (item 1); phase 2 subtracts item 10 from it.
            await Ayudas.Teclea("Peso inicial (kg)", "20");
            await Ayudas.Guarda();
            await Ayudas.EsperaPagina<CapitulosEspor>();
            await Ayudas.Toca(await Ayudas.Contador("Descongelación en tres fases", 2, "1"));
            await Ayudas.PulsaTexto("Cámara de descongelación");
            await Ayudas.EsperaPagina<MenuRegistreStandBy>();

            // Salida (fecha y hora automáticas) menos la hora de entrada no es un número: queda en blanco.
            await Pantalla.Espera(() => !string.IsNullOrEmpty(Valor("Salida de la cámara")));
            Assert.Equal("", await Pantalla.EnUI(() => Valor("Tiempo de descongelación")));
            // Pérdida = #1 - #10.
            await Ayudas.Teclea("Peso descongelado (kg)", "18");

            // 20 - 18 = 2: the phase 2 operation reads item 1 saved in phase 1, even with an item
            // of another phase between them.
            await Pantalla.Espera(() => Valor("Pérdida de peso (kg)") == "2");
            // The typed weight must be stored in the one record with Item_Cod 10; Single fails if
            // there are none or several.
            Assert.Equal("18", Variables.lRegistrosCapitulo.Single(i => i.Item_Cod == 10).ValorContingut);
            Assert.Empty(Pantalla.Alertas);
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task ElCronometroSigueDesdeLoQueMuestraYUnPlayTrasPausaNoCuentaDoble()
        {
            await using var ws = await Servidor.Arranca();
            await AbreEspor("Registros esporádicos", "Recepción de materias primas");
            await Ayudas.PulsaTexto("Recepción de materias primas");
            await Ayudas.EsperaPagina<MenuRegistre>();
            // Imágenes del cronómetro: 0 play, 1 pausa, 2 stop, 3 volver, 4 guardar.
            var crono = await Ayudas.Vista<ModalCronometro>("modalcrono");
            // The five button images are captured once and reused for both openings, so the same
            // modal instance must be shown each time.
            var botones = await Pantalla.EnUI(() => Ayudas.Bajo(crono).OfType<Image>().ToList());

            // Una primera vuelta hasta 0:00:01 que se deja sin guardar.
            await Ayudas.Toca(await Ayudas.Celda<StackLayout>("Tiempo de descarga"));
            await Ayudas.Toca(botones[0]);
            await Pantalla.Espera(() => Ayudas.Bajo(crono).OfType<Label>().Any(l => l.Text == "0:00:01"));
            await Ayudas.Toca(botones[1]);
            // Pauses at one second, then leaves through the back button without saving.
            await Ayudas.Toca(botones[3]);

            // Otra vez desde 0:00:00, con play, pausa y play seguidos.
            await Ayudas.Toca(await Ayudas.Celda<StackLayout>("Tiempo de descarga"));
            // Reopened, the display must restart at 0:00:00 rather than keep the earlier second.
            await Pantalla.Espera(() => Ayudas.Bajo(crono).OfType<Label>().Any(l => l.Text == "0:00:00"));
            // Start time is taken just before the play, pause, play sequence to measure real
            // elapsed time.
            var inicio = DateTime.UtcNow;
            await Ayudas.Toca(botones[0]);
            await Ayudas.Toca(botones[1]);
            await Ayudas.Toca(botones[0]);

            // The first nonzero value must be 0:00:01; a doubled count after the second play would
            // show 0:00:02 first.
            string primero = await Pantalla.Espera(() => Ayudas.Bajo(crono).OfType<Label>().Select(l => l.Text).FirstOrDefault(t => t != null && t.StartsWith("0:00:0") && t != "0:00:00"));
            Assert.Equal("0:00:01", primero);
            await Pantalla.Espera(() => Ayudas.Bajo(crono).OfType<Label>().Any(l => l.Text == "0:00:02"));
            // Reaching 0:00:02 must take at least 1.5 real seconds, which a chronometer counting
            // twice per second would not take.
            Assert.True(DateTime.UtcNow - inicio >= TimeSpan.FromSeconds(1.5));
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task ReguardarElAdjuntoSinOtraFotoNoCambiaSuNombre()
        {
            try
            {
                await using var ws = await Servidor.Arranca();
                await AbreEspor("Registros esporádicos", "Control de envasado");
                await Ayudas.PulsaTexto("Control de envasado");
                await Ayudas.EsperaPagina<MenuRegistre>();
                // The cell's ClassId is its index in Variables.lRegistrosCapitulo, used below to
                // read the stored value.
                int i = int.Parse((await Ayudas.Celda<StackLayout>("Certificado del lote")).ClassId);
                // ValorContingut holds '^'-separated parts; the first is the attached file's name.
                Task<string> Nombre() => Pantalla.EnUI(() => Variables.lRegistrosCapitulo[i].ValorContingut.Split('^')[0]);

                Ayudas.Foto("certificado");
                await AdjuntaYGuarda("Certificado del lote", Utils.Mensaje("T_Camara"));
                // The camera photo "certificado" is stored under the name "certificado.png".
                Assert.Equal("certificado.png", await Nombre());
                // Reabierto y guardado sin otra foto, el nombre guardado no cambia.
                await AdjuntaYGuarda("Certificado del lote");
                Assert.Equal("certificado.png", await Nombre());
                Assert.Empty(Pantalla.Fallos);
            }
            finally { Environment.SetEnvironmentVariable("MIVARIA_FOTO", null); }
        }

        [Fact]
        public async Task DesmarcarTodaLaListaMultipleVuelveAlIcono()
        {
            await using var ws = await Servidor.Arranca();
            await AbreEspor("Registros esporádicos", "Control de envasado");
            await Ayudas.PulsaTexto("Control de envasado");
            await Ayudas.EsperaPagina<MenuRegistre>();
            CustomControlPicker lista = await Ayudas.Lista("Defectos del envase");

            await Marca(lista, "Sucio");
            // Once the only option is checked, its text replaces the icon in the cell.
            await Pantalla.Espera(() => Ayudas.Bajo(lista).OfType<Label>().Any(l => l.IsVisible && l.Text == "Sucio"));
            // Desmarcada la única opción, la celda vuelve a su icono, sin la opción quitada.
            await Marca(lista, "Sucio");
            await Pantalla.Espera(() => lista.FindByName<Image>("imgStack").IsVisible);
            Assert.False(await Pantalla.EnUI(() => Ayudas.Bajo(lista).OfType<Label>().Any(l => l.IsVisible && l.Text == "Sucio")));
            Assert.Empty(Pantalla.Fallos);
        }

        // ---------- ayudas ----------
        // El otro texto de la fila del ítem: el resultado de una operación, la fecha y hora automáticas...
        static string Valor(string item)
        {
            // Item labels carry an integer ClassId, and the label holding the value shares that
            // ClassId with different text. For example, with "Merma (kg)" and "3" both tagged "7",
            // Valor("Merma (kg)") returns "3". First throws if either label is missing.
            var ls = Ayudas.Bajo(Pantalla.PaginaActual).OfType<Label>().ToList();
            string id = ls.First(l => l.Text == item && int.TryParse(l.ClassId, out _)).ClassId;
            return ls.First(l => l.ClassId == id && l.Text != item).Text;
        }

        // Abre el adjunto del ítem cuando tiene sus ámbitos, pone la foto de ese origen (null: ninguna)
        // y lo guarda.
        static async Task AdjuntaYGuarda(string item, string origen = null)
        {
            await Ayudas.Toca(await Ayudas.Celda<StackLayout>(item));
            // The "Calidad" label shows the attachment modal is open with its scopes loaded.
            await Ayudas.ConTexto<Label>("Calidad");
            if (origen != null)
            {
                // The popup's only Button opens the origin choice; Single throws if the popup has
                // none or more than one.
                await Ayudas.Pulsa(await Pantalla.EnUI(() => Ayudas.Bajo(PopupNavigation.Instance.PopupStack.Last()).OfType<Button>().Single()));
                await Ayudas.PulsaTexto(origen);
                // Waiting for ImgAdjunta shows the photo was attached before saving.
                await Ayudas.PorClassId<Image>("ImgAdjunta");
            }
            await Ayudas.Toca(await Ayudas.PorClassId<StackLayout>("img_guardar"));
            // Returns only once the app clears its open-attachment flag, so the next step sees the
            // saved modal closed.
            await Pantalla.Espera(() => !Variables.bModalAdjuntoAbierto);
        }

        // Abre la lista múltiple, marca o desmarca la opción y guarda la selección.
        static async Task Marca(CustomControlPicker lista, string opcion)
        {
            // Waits for the loading overlay to be hidden before the picker is tapped. With no
            // modalCargando view the ?. gives null, which never equals false, so the wait goes on.
            await Pantalla.Espera(() => Pantalla.PaginaActual.FindByName<View>("modalCargando")?.IsVisible == false);
            await Ayudas.Toca(lista);
            await Ayudas.EsperaPagina<ModalSeleccionaPage>();
            await Ayudas.PulsaTexto(opcion);
            await Ayudas.Toca(await Ayudas.Vista<StackLayout>("StackImgGuardar"));
            // Waits until the selection page has been popped, so the caller sees the updated cell.
            await Pantalla.Espera(() => !(Pantalla.PaginaActual is ModalSeleccionaPage));
        }

        static async Task AbreEspor(string plan, string capitulo)
        {
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();
            // Sporadic plans are reached through the localized "T_tareas_espo" tab.
            await Ayudas.PulsaTexto(Utils.Mensaje("T_tareas_espo"));
            await Ayudas.EsperaPagina<PlanesEspor>();
            await Ayudas.PulsaTexto(plan);
            await Ayudas.EsperaPagina<CapitulosEspor>();
            await Ayudas.ConTexto<Label>(capitulo);
        }

        // Toca el campo de texto corto y escribe en la entrada que aparece (que guarda lo escrito una vez enlazada).
        static async Task EscribeEntrada(string item, string texto)
        {
            await Ayudas.Toca(await Ayudas.Celda<Image>(item));
            var e = await Ayudas.Celda<Entry>(item);
            await Pantalla.Espera(() =>
            {
                // The text alternates between "" and the target on each poll so the Entry keeps
                // raising changes until its binding is in place. Espera ends only when both the
                // Entry and the record at the Entry's ClassId index hold the text.
                e.Text = e.Text == texto ? "" : texto;
                return e.Text == texto && Variables.lRegistrosCapitulo[int.Parse(e.ClassId)].ValorContingut == texto;
            });
        }
    }
}
