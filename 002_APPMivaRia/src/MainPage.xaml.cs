/*
 * Implements the login screen, which shares state with the rest of the app through the static
 * Variables class (cUsuario, Conexion, FontSizeGrid, Navegacion). On construction it sizes the
 * controls for phones, loads the login texts and reads any user stored in SQLite. If that stored
 * user's connection state is OFFLINE it goes straight to PlanesHoy; otherwise it prefills the
 * centre and user fields. The login button authenticates and stores the user in SQLite. It then
 * loads the texts for the picked language and pushes PlanesHoy. Changing the picker relabels the
 * screen and switches the platform language.
 */
using APP_MivaRia.Clases;
using APP_MivaRia.Clases.ConexionSqlite;
using static APP_MivaRia.Clases.ConexionSqlite.ElementosSQLite;
using APP_MivaRia.Interficies;
using APP_MivaRia.UserControls;
using System;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace APP_MivaRia
{
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it uses the named controls created
            // there.
            Inicialitzar();
        }

        private async void btnLogin_Clicked(object sender, EventArgs e)
        {
            Variables.IMAGEN_UCS_DESCARGADA = false;
            // Only null fields block the attempt, and they do so without any message; empty
            // strings still go on to Utils.IniciaSesion.
            if (txtCentro.Text != null && txtUsuario.Text != null && txtContrasenya.Text != null)
            {
                bool bIniciaSesion = false;
                modalCargando.Text = Utils.Mensaje("I_IniciaSesion");
                modalCargando.FontSize = Variables.FontSizeGrid + 10;
                modalCargando.IsVisible = true;
                if (await Utils.IniciaSesion(txtCentro.Text, txtUsuario.Text, txtContrasenya.Text))
                {
                    bIniciaSesion = true;
                    Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
                    // The user is inserted only when the connection opens with status 0, but the
                    // connection is closed in either case.
                    cRet = await UtilsSQLite.AbreConexion();
                    if (cRet.RESP_Status == 0)
                    {
                        await UtilsSQLite.InsertaUsuarioLogin(Variables.cUsuario);
                    }
                    await UtilsSQLite.CierraConexion();
                }
                else
                {
                    Utils.GestionaError(Utils.Mensaje("E_ErrorInicioSes"));
                }
                // Texts are loaded and navigation happens only after a successful login; a failed
                // login only shows the error.
                if (bIniciaSesion)
                {
                    // This passes false as the second argument, while the offline path in
                    // DevuelveUsuario passes true.
                    if (await Utils.CargaTextosIdioma(DevuelveCodIdioma(SelIdioma.SelectedIndex), false))
                    {
                        Variables.cUsuario.Idioma = DevuelveCodIdioma(SelIdioma.SelectedIndex);
                        await Navigation.PushAsync(new PlanesHoy());
                    }
                    else
                    {
                        Utils.GestionaError(Utils.Mensaje("E_ErrorDatosWs"));
                    }
                }
                // Reached on every path once the fields passed the null check, so the loading
                // overlay never stays visible.
                modalCargando.IsVisible = false;
            }
        }

        private void Inicialitzar()
        {
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            DependencyService.Get<IStatusBar>().HideStatusBar();
            DependencyService.Get<ICanviaIdioma>().canviaIdioma("ES");
            DependencyService.Get<IScreenOrientation>().EnableRotation();
            Variables.Navegacion = Navigation;
            // This call is not awaited, so the rest of Inicialitzar keeps running while the SQLite
            // work is still pending. If SelectedIndex is still -1 when the code reads it,
            // DevuelveCodIdioma falls back to "ES".
            DevuelveUsuario();
            // Tablets keep the existing FontSizeGrid and control sizes; phones get 20, or 16 on
            // iOS.
            if (Device.Idiom != TargetIdiom.Tablet)
            {
                Variables.FontSizeGrid = 20;
                if (Device.RuntimePlatform == "iOS")
                {
                    Variables.FontSizeGrid -= 4;
                }
                CanviaSize();
            }
            // The picker has no items yet at this point, so the Count guard in CargaMensajes skips
            // the relabelling on this first call.
            CargaMensajes(0);
            SelIdioma.Items.Clear();
            SelIdioma.Items.Add(Utils.Mensaje("T_IDIOMA_CAS"));
            SelIdioma.Items.Add(Utils.Mensaje("T_IDIOMA_CAT"));
            SelIdioma.SelectedIndex = 0;
            // Subscribed after SelectedIndex is set to 0, so the initial selection does not
            // trigger CambioIdioma.
            SelIdioma.SelectedIndexChanged += CambioIdioma;
            btnLogin.BackgroundColor = Color.FromHex(Variables.ColorMivaRia);
        }

        private void CargaMensajes(int Index)
        {
            Utils.CargaTextosLogin(DevuelveCodIdioma(Index));
            // Assumes exactly two items once any exist, since it writes indexes 0 and 1.
            if (SelIdioma.Items.Count > 0)
            {
                SelIdioma.Items[0] = Utils.Mensaje("T_IDIOMA_CAS");
                SelIdioma.Items[1] = Utils.Mensaje("T_IDIOMA_CAT");
            }
            lblTCS.Text = Utils.Mensaje("T_TCS");
            lblUsuari.Text = Utils.Mensaje("T_USUARIO");
            lblContrasenya.Text = Utils.Mensaje("T_CONTRASENA");
            btnLogin.Text = Utils.Mensaje("T_LOGIN");
            lblEmpresaVersion.Text = Utils.Mensaje("T_EMPRESA") + "\n" + Utils.Mensaje("T_VERSION") + Variables.dNumeroVersion;
        }

        private string DevuelveCodIdioma(int Index)
        {
            // Any index other than 1, including -1 when nothing is selected, yields "ES".
            string sCodIdioma = "ES";
            switch (Index)
            {
                case 0: { sCodIdioma = "ES"; break; }
                case 1: { sCodIdioma = "CA"; break; }
            }
            return sCodIdioma;
        }

        private void CambioIdioma(object sender, EventArgs e)
        {
            // The cast throws if this handler is attached to anything other than a CustomPicker.
            CustomPicker picker = (CustomPicker)sender;
            CargaMensajes(picker.SelectedIndex);
            DependencyService.Get<ICanviaIdioma>().canviaIdioma(DevuelveCodIdioma(picker.SelectedIndex));
        }

        /// <summary>
        /// Cuando se produce el evento de pulsar el Frame, hacemos el foco en el Entry correspondiente
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EventoPulsarFrame(object sender, EventArgs e)
        {
            // This is an exact type match, so a subclass of Frame would be ignored.
            if (sender.GetType() == typeof(Frame))
            {
                Frame Frame = (Frame)sender;
                switch (Frame.ClassId)
                {
                    case "FrameTCS": { txtCentro.Focus(); break; }
                    case "FrameUsuari": { txtUsuario.Focus(); break; }
                    case "FrameContrasena": { txtContrasenya.Focus(); break; }
                }
            }
        }

        private void CanviaSize()
        {
            // Idioma
            frameIdioma.WidthRequest = 170;
            frameIdioma.HeightRequest = 45;
            // All font sizes are offsets from FontSizeGrid: at 20 the picker gets 19, the labels
            // 16 and the footer 13; at 16 on iOS they get 15, 12 and 9.
            SelIdioma.FontSize = Variables.FontSizeGrid - 1; 
            // Logo
            imgLogo.WidthRequest = 240;
            imgLogo.HeightRequest = 120;
            // Separador
            lblSeparador2.HeightRequest = 40;
            // TCS
            frameTCS.HeightRequest = 50;
            frameTCS.WidthRequest = 300;
            txtCentro.WidthRequest = 170;
            lblTCS.FontSize = Variables.FontSizeGrid - 4;
            txtCentro.FontSize = Variables.FontSizeGrid;
            // Usuario
            frameUsuari.HeightRequest = 50;
            frameUsuari.WidthRequest = 300;
            lblUsuari.FontSize = Variables.FontSizeGrid - 4;
            txtUsuario.WidthRequest = 170;
            txtUsuario.FontSize = Variables.FontSizeGrid;
            // Contraseña
            frameContrasena.HeightRequest = 50;
            frameContrasena.WidthRequest = 300;
            lblContrasenya.FontSize = Variables.FontSizeGrid - 4;
            txtContrasenya.WidthRequest = 170;
            txtContrasenya.FontSize = Variables.FontSizeGrid;
            // Botón acceder
            btnLogin.WidthRequest = 290;
            btnLogin.HeightRequest = 50;
            btnLogin.FontSize = Variables.FontSizeGrid;
            // Empresa y versión
            lblEmpresaVersion.FontSize = Variables.FontSizeGrid - 7;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        private async void DevuelveUsuario()
        {
            Cls_RetornoString_SQLite cRet = new Cls_RetornoString_SQLite();
            cRet = await UtilsSQLite.AbreConexion();
            if (cRet.RESP_Status == 0)
            {
                cRet = await UtilsSQLite.DevuelveUsuario();
            }
            await UtilsSQLite.CierraConexion();
            // If opening the connection failed, this status is the open result; otherwise it comes
            // from DevuelveUsuario.
            if (cRet.RESP_Status == 0)
            {
                // The user's stored numeric state is cast directly to the E_Conexion enum.
                Variables.Conexion = (E_Conexion)Variables.cUsuario.EstadoConexion; 
            }
            else
            {
                // When no stored user can be read, the app assumes ONLINE so the login form is
                // shown.
                Variables.Conexion = E_Conexion.ONLINE;
            }
            if (Variables.Conexion == E_Conexion.OFFLINE)
            {
                // Offline mode skips the credentials and goes straight to PlanesHoy once the texts
                // load.
                if (await Utils.CargaTextosIdioma(DevuelveCodIdioma(SelIdioma.SelectedIndex), true))
                {
                    Variables.cUsuario.Idioma = DevuelveCodIdioma(SelIdioma.SelectedIndex);
                    await Navigation.PushAsync(new PlanesHoy());
                }
            }
            else
            {
                if (Variables.cUsuario != null)
                {
                    txtCentro.Text = Variables.cUsuario.UCSTCS;
                    txtUsuario.Text = Variables.cUsuario.UsuarioCod;
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The password is cleared every time the page appears, including when the user comes
            // back from PlanesHoy.
            txtContrasenya.Text = "";
            // While Conexion is OFFLINE, each appearance of this page pushes PlanesHoy again, so
            // the login form is never left on screen.
            if (Variables.Conexion == E_Conexion.OFFLINE)
            {
                // Queuing the push on the main thread defers it until OnAppearing has returned.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushAsync(new PlanesHoy());
                });
            }
        }
    }
}
