using System.Linq;
using System.Threading.Tasks;
using APP_MivaRia.Clases;
using APP_MivaRia.UserControls;
using Xamarin.Essentials;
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
            await using var ws = await Servidor.Arranca();
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();

            await Ayudas.Toca(await Ayudas.PorClassId<Image>("img_ajuda"));

            await Ayudas.EsperaPagina<ModalMenuAyuda>();
            foreach (var (texto, icono) in new[] { ("Manual de usuario", "Ayuda_Doc.png"), ("Plano de cámaras", "Ayuda_Imagen.png"), ("Vídeo de formación", "Ayuda_Video.png"), ("Portal de soporte", "Ayuda_URL.png") })
            {
                var fila = (StackLayout)(await Ayudas.ConTexto<Button>(texto)).Parent;
                Assert.Equal(icono, ((FileImageSource)fila.Children.OfType<Image>().Single().Source).File);
            }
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
            Assert.DoesNotContain("Procedimiento de limpieza", Pantalla.Describe());

            // Fuera de un dispositivo, Launcher.OpenAsync lanza la excepción del propio paquete.
            await Ayudas.PulsaTexto("Plan de control de plagas");
            for (int i = 0; i < 200 && Pantalla.Fallos.Count == 0; i++) await Task.Delay(50);
            Assert.IsType<NotImplementedInReferenceAssemblyException>(Assert.Single(Pantalla.Fallos));
        }
    }
}
