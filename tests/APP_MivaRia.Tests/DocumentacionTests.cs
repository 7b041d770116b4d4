/*
 * Drives the running app through its help menu and documentation screens against a substitute web
 * service, and checks which address each tapped entry hands to the system. Each test starts the
 * server, launches the app and logs in, in that order, and then navigates by tapping visible
 * texts. The checks read shared screen state: Pantalla.Abiertos for opened addresses,
 * Pantalla.Alertas for alerts, and Pantalla.Fallos, which must stay empty.
 */
using System.Linq;
using System.Threading.Tasks;
using APP_MivaRia.Clases;
using APP_MivaRia.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace APP_MivaRia.Tests
{
    // Ayuda general (J5) y documentación (J36) contra el web service sustituto.
    public class DocumentacionTests
    {
        [Fact]
        public async Task ElMenuDeAyudaListaLosEnlacesConElIconoDeSuExtension()
        {
            // await using disposes the server asynchronously when the test method ends, after
            // every assertion has run.
            await using var ws = await Servidor.Arranca();
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();

            await Ayudas.Toca(await Ayudas.PorClassId<Image>("img_ajuda"));

            await Ayudas.EsperaPagina<ModalMenuAyuda>();
            // Each tuple pairs a button text with the image file expected in the same row. The row
            // is taken as the button's parent, so the StackLayout cast below fails if that layout
            // changes.
            foreach (var (texto, icono) in new[] { ("Manual de usuario", "Ayuda_Doc.png"), ("Plano de cámaras", "Ayuda_Imagen.png"), ("Vídeo de formación", "Ayuda_Video.png"), ("Portal de soporte", "Ayuda_URL.png") })
            {
                var fila = (StackLayout)(await Ayudas.ConTexto<Button>(texto)).Parent;
                // Single requires exactly one Image in the row, so a missing or extra image fails
                // the test.
                Assert.Equal(icono, ((FileImageSource)fila.Children.OfType<Image>().Single().Source).File);
            }

            // El enlace llega al sistema con su URL.
            await Ayudas.PulsaTexto("Plano de cámaras");
            // SingleOrDefault throws if more than one address was opened, so tapping the link must
            // open exactly one.
            Assert.Equal("https://docs.app.example/mivaria/plano-camaras.png", (await Pantalla.Espera(() => Pantalla.Abiertos.SingleOrDefault())).AbsoluteUri);
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task LaDocumentacionBajaPlanesCapitulosYDocumentosYElDocumentoLlegaAlLauncher()
        {
            await using var ws = await Servidor.Arranca();
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();

            await Ayudas.PulsaTexto(Utils.Mensaje("T_Documentacion"));
            await Ayudas.ConTexto<Label>("Fichas técnicas");
            await Ayudas.PulsaTexto("Manual APPCC");
            await Ayudas.PulsaTexto("Plan de limpieza");
            await Ayudas.ConTexto<Label>("Procedimiento de limpieza");
            // El título vuelve a los capítulos.
            await Ayudas.Toca(await Ayudas.Vista<StackLayout>("stackTitulo"));
            await Ayudas.PulsaTexto("Prerrequisitos");
            await Ayudas.ConTexto<Label>("Plan de control del agua");
            // After returning to the chapters and choosing another one, the document list of the
            // first chapter must be gone from the screen.
            Assert.DoesNotContain("Procedimiento de limpieza", Pantalla.Describe());

            // El documento de la segunda fila llega al sistema con la URL de esa fila.
            await Ayudas.PulsaTexto("Plan de control de plagas");
            Assert.Equal("https://docs.app.example/appcc/plagas.pdf", (await Pantalla.Espera(() => Pantalla.Abiertos.SingleOrDefault())).AbsoluteUri);
            Assert.Empty(Pantalla.Alertas);
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task SinConexionElDocumentoSeAbreTrasElAviso()
        {
            await using var ws = await Servidor.Arranca();
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();
            // The switch to offline happens after login and before any navigation, so the lists
            // below and the document are reached while offline.
            await OfflineTests.PasaSinConexion();

            await Ayudas.PulsaTexto(Utils.Mensaje("T_Documentacion"));
            await Ayudas.PulsaTexto("Fichas técnicas");
            await Ayudas.PulsaTexto("Proveedores");
            await Ayudas.PulsaTexto("Ficha Químicas del Sol");
            Assert.Equal("https://docs.app.example/fichas/quimicas.xlsx", (await Pantalla.Espera(() => Pantalla.Abiertos.SingleOrDefault())).AbsoluteUri);
            // Last takes the most recent alert, so alerts raised earlier by the offline switch do
            // not affect this check.
            Assert.Equal(Utils.Mensaje("I_AvisoDocumentoOFFLINE"), Pantalla.Alertas.Last().Mensaje);
            Assert.Empty(Pantalla.Fallos);
        }
    }
}
