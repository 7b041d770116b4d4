/*
 * Covers sign-in and sign-out, the language of downloaded texts, and the lists of plans and
 * chapters, using the substitute web service started by Servidor.Arranca. Each test boots the app
 * with Ayudas.ArrancaApp, usually signs in through Ayudas.Entra, and checks labels, alerts or the
 * current page. The last test disposes the server midway and starts a new one to show that the
 * session token is then rejected.
 */
using System.Linq;
using System.Threading.Tasks;
using APP_MivaRia.Clases;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace APP_MivaRia.Tests
{
    // Inicio y cierre de sesión, textos y listas de planes y capítulos contra el web service sustituto.
    public class SesionTests
    {
        [Fact]
        public async Task EntrarMuestraLosPlanesDeHoyConSusContadores()
        {
            await using var ws = await Servidor.Arranca();
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();

            await Ayudas.ConTexto<Label>("Control de temperaturas y limpieza");
            await Ayudas.ConTexto<Label>("Recepción y producción");
            // Pendientes | incidencias abiertas del plan 10, pendientes del plan 20.
            await Ayudas.ConTexto<Label>("8 | ");
            await Ayudas.ConTexto<Label>("1");
            await Ayudas.ConTexto<Label>("4");
            // Sporadic plans are not listed with today's plans.
            Assert.DoesNotContain("Registros esporádicos", Pantalla.Describe());
            Assert.Empty(Pantalla.Fallos);
        }

        [Fact]
        public async Task ClaveIncorrectaAvisaYSeQuedaEnElLogin()
        {
            await using var ws = await Servidor.Arranca();
            await Ayudas.ArrancaApp();
            await Ayudas.Escribe(await Ayudas.Vista<Entry>("txtCentro"), "1-1");
            await Ayudas.Escribe(await Ayudas.Vista<Entry>("txtUsuario"), "usuario1");
            await Ayudas.Escribe(await Ayudas.Vista<Entry>("txtContrasenya"), "mala");
            await Ayudas.Pulsa(await Ayudas.Vista<Button>("btnLogin"));

            Alerta alerta = await Ayudas.EsperaAlerta(Utils.Mensaje("E_ErrorInicioSes"));
            // The sign-in error alert must carry a nonempty explanation, and the app stays on
            // MainPage.
            Assert.False(string.IsNullOrEmpty(alerta.Mensaje));
            Assert.IsType<MainPage>(Pantalla.PaginaActual);
        }

        [Fact]
        public async Task UnaClaveConAmpersandYMasEntra()
        {
            await using var ws = await Servidor.Arranca();
            await Ayudas.ArrancaApp();
            // "&" and "+" have special meaning in URL-encoded data; sign-in must still succeed
            // with them in the password.
            await Ayudas.Entra("usuario3", "clave&3+");

            Assert.Equal("usuario3", Variables.cUsuario.UsuarioCod);
            Assert.Empty(Pantalla.Alertas);
        }

        [Fact]
        public async Task ConUnCampoVacioNoSeEnviaNada()
        {
            // Sin servidor: cualquier envío acabaría en la alerta de error de conexión.
            await Ayudas.ArrancaApp();
            await Ayudas.Escribe(await Ayudas.Vista<Entry>("txtCentro"), "1-1");
            await Ayudas.Escribe(await Ayudas.Vista<Entry>("txtContrasenya"), "clave1");
            await Ayudas.Pulsa(await Ayudas.Vista<Button>("btnLogin"));

            // Awaiting an empty action on the UI thread lets work already queued there finish
            // before the alert list is checked.
            await Pantalla.EnUI(() => { });
            Assert.Empty(Pantalla.Alertas);
            Assert.IsType<MainPage>(Pantalla.PaginaActual);
        }

        [Fact]
        public async Task EntrarEnCatalanBajaLosTextosEnCatalan()
        {
            await using var ws = await Servidor.Arranca();
            await Ayudas.ArrancaApp();
            var idioma = await Ayudas.Vista<Picker>("SelIdioma");
            // Index 1 of SelIdioma selects Catalan, as the "CA" check below confirms.
            await Pantalla.EnUI(() => idioma.SelectedIndex = 1);
            await Ayudas.Entra();

            await Ayudas.ConTexto<Label>("Tasques d'avui");
            Assert.Equal("CA", Variables.cUsuario.Idioma);
        }

        [Fact]
        public async Task CerrarSesionVuelveAlLoginSinLaClave()
        {
            await using var ws = await Servidor.Arranca();
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();

            await Ayudas.Toca(await Ayudas.PorClassId<Image>("img_usuari"));
            await Ayudas.Pulsa(await Ayudas.ConTexto<Button>(Utils.Mensaje("T_CerrarSesion")));

            await Ayudas.EsperaPagina<MainPage>();
            // After signing out, the password field is empty and no modal page remains.
            Assert.Equal("", (await Ayudas.Vista<Entry>("txtContrasenya")).Text);
            Assert.Empty(Pantalla.Modales);
        }

        [Fact]
        public async Task UnPlanMuestraSusCapitulosDeHoy()
        {
            await using var ws = await Servidor.Arranca();
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();

            await Ayudas.PulsaTexto("Control de temperaturas y limpieza");

            await Ayudas.EsperaPagina<CapitulosHoy>();
            await Ayudas.ConTexto<Label>("Cámaras frigoríficas");
            await Ayudas.ConTexto<Label>("Revisión de limpieza diaria");
        }

        [Fact]
        public async Task LaPestanaDeEsporadicasMuestraSusPlanesYCapitulos()
        {
            await using var ws = await Servidor.Arranca();
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();

            await Ayudas.PulsaTexto(Utils.Mensaje("T_tareas_espo"));
            await Ayudas.EsperaPagina<PlanesEspor>();
            await Ayudas.PulsaTexto("Registros esporádicos");

            await Ayudas.EsperaPagina<CapitulosEspor>();
            await Ayudas.ConTexto<Label>("Recepción de materias primas");
            Assert.DoesNotContain("Cámaras frigoríficas", Pantalla.Describe());
        }

        [Fact]
        public async Task UnTokenDesconocidoCaducaLaSesion()
        {
            // No await using here, because this server is disposed by hand partway through.
            var ws = await Servidor.Arranca();
            await Ayudas.ArrancaApp();
            await Ayudas.Entra();
            // Un servidor nuevo no conoce el token de esta sesión.
            await ws.DisposeAsync();
            await using var nuevo = await Servidor.Arranca();

            await Ayudas.PulsaTexto("Control de temperaturas y limpieza");

            // The request with the old token makes the app report an expired session and return to
            // the login page.
            await Ayudas.EsperaAlerta(Utils.Mensaje("E_SesionCaducada"));
            await Ayudas.EsperaPagina<MainPage>();
        }
    }
}
