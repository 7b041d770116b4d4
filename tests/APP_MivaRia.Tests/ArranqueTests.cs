/*
 * Checks start-up through MainActivity as the Android host does it. Each test calls
 * Ayudas.ArrancaApp, which resets the app's statics and its SQLite store and waits until Pantalla
 * shows a first page. The test then inspects the login texts and the activity's window flags,
 * orientation and locale. The first and third tests end by requiring Pantalla.Fallos to be empty.
 */
using System.Threading.Tasks;
using Android.Content.PM;
using Android.Views;
using APP_MivaRia.Droid;
using APP_MivaRia.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace APP_MivaRia.Tests
{
    // El arranque por MainActivity, como lo hace el anfitrión Android.
    public class ArranqueTests
    {
        [Fact]
        public async Task ElLoginSaleEnCastellanoYLaVentanaEsPantallaCompleta()
        {
            MainActivity actividad = await Ayudas.ArrancaApp();

            Assert.IsType<MainPage>(Pantalla.PaginaActual);
            foreach (string texto in new[] { "TCS", "USUARIO", "CONTRASEÑA" }) await Ayudas.ConTexto<Label>(texto);
            await Ayudas.ConTexto<Button>("Login");
            // Fullscreen must already be set on the window by the time the login is visible.
            Assert.True(actividad.Window.Attributes.Flags.HasFlag(WindowManagerFlags.Fullscreen));
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task LaRotacionQuedaLibre()
        {
            // Como si el manifiesto la hubiera fijado en vertical.
            MainActivity actividad = await Ayudas.ArrancaApp(a => a.RequestedOrientation = ScreenOrientation.Portrait);

            // Portrait was set before OnCreate, so Unspecified here shows that start-up overwrites
            // a fixed orientation.
            Assert.Equal(ScreenOrientation.Unspecified, actividad.RequestedOrientation);
        }

        [Fact]
        public async Task ElegirCatalaCambiaLosTextosYElIdioma()
        {
            MainActivity actividad = await Ayudas.ArrancaApp();
            Assert.Equal("es", actividad.Resources.Configuration.Locale.Language);
            CustomPicker idioma = await Ayudas.Vista<CustomPicker>("SelIdioma");

            // Catalán is looked up by its visible text, and the change runs on Pantalla's UI
            // thread like a user's choice.
            await Pantalla.EnUI(() => idioma.SelectedIndex = idioma.Items.IndexOf("Catalán"));

            await Ayudas.ConTexto<Label>("USUARI");
            await Ayudas.ConTexto<Label>("CONTRASENYA");
            // The language must change both in the activity's resource configuration and in the
            // Java default locale.
            Assert.Equal("ca", actividad.Resources.Configuration.Locale.Language);
            Assert.Equal("ca", Java.Util.Locale.Default.Language);
            Assert.Empty(Pantalla.Fallos);
        }
    }
}
