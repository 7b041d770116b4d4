/*
 * Shows a top bar with the current user's centre and user name, a logo fetched once over HTTP, and
 * an offline marker. RecargaMenu takes everything from the shared Variables state. When the
 * connection is OFFLINE, it starts a device timer that keeps fading the offline separator in and
 * out until stopFade is set again. Tapping an image opens a help or user modal, which is handed
 * this control.
 */
using System;
using System.IO;
using System.Net;
using System.Timers;

using APP_MivaRia.Clases;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuSuperior : StackLayout
    {
        /// <summary>
        /// Flipped on every tick, so ticks alternate between fading the separator out (it starts
        /// false) and fading it back in.
        /// </summary>
        bool FadeIn;

        double altoAnimacion;
        /// <summary>
        /// True while no fade timer runs; RecargaMenu clears it before starting one, so repeated
        /// offline reloads never stack timers.
        /// </summary>
        bool stopFade = true;
        /// <summary>
        /// Fade length in milliseconds; the timer ticks every 510 ms, so each fade ends before the
        /// next begins.
        /// </summary>
        int iTiempo = 500;

        public MenuSuperior()
        {
            InitializeComponent();

            RecargaMenu();
        }
        public void RecargaMenu()
        {
            if (Variables.cUsuario == null)
            {
                lblCentro.Text = "Nombre del centro";
                lblUsuario.Text = "Usuario";
            }
            else
            {
                lblCentro.Text = Variables.cUsuario.TCSDesc;
                lblUsuario.Text = Variables.cUsuario.UsuarioDesc;
            }
            // With a grid font size of 16, both labels get 13 and the powered label gets 11.
            lblCentro.FontSize = Variables.FontSizeGrid - 3;
            lblUsuario.FontSize = Variables.FontSizeGrid - 3;
            lblPowered.FontSize = Variables.FontSizeGrid - 5;
            lblPowered.IsVisible = false;
            lblPowered.Text = Utils.Mensaje("T_Powered");
            lblOFFLINE.FontSize = Variables.FontSizeGrid - 3;
            lblOFFLINE.Text = Utils.Mensaje("T_Offline");

            // Runs without being awaited, so the logo may appear after RecargaMenu has returned.
            PonImagenPropia();

			if (Variables.Conexion == E_Conexion.OFFLINE)
			{
				stackSepOffline.IsVisible = true;
				stacksepOnline.IsVisible = false;
				if (stopFade) 
				{ 
					stopFade = false;
					Device.StartTimer(TimeSpan.FromMilliseconds(iTiempo + 10), () => onLooping()); 
				}
			}
			else
			{
				stackSepOffline.IsVisible = false;
				stacksepOnline.IsVisible = true;
				// The running timer's next tick returns false and the loop stops.
				stopFade = true;
			}
		}
        private async void Evento_Pulsar(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(Image))
            {
                // ClassId picks which modal opens; other images are ignored.
                switch (((Image)sender).ClassId)
                {
                    case "img_ajuda":
                        var viewModal = new ModalMenuAyuda(this);
                        // The help modal is pushed only if its bCargaPagina flag is set after
                        // construction.
                        if (viewModal.bCargaPagina) await Navigation.PushModalAsync(viewModal, false);
                        break;
                    case "img_usuari":
                        await Navigation.PushModalAsync(new ModalMenuUsuari(this), false);
                        break;
                }
            }
        }
        private async void PonImagenPropia()
        {
            HttpWebResponse response = null;

            try
            {
                // The flag is shared, so the logo is downloaded once and later reloads reuse
                // Uri_Logo.
                if (!Variables.IMAGEN_UCS_DESCARGADA)
                {
                    string url = Variables.URL_LOGO + Variables.cUsuario.UCS + ".png";

                    // Awaited, so a slow or unreachable host does not block the UI thread; it
                    // throws on non-success status codes.
                    response = (HttpWebResponse)await ((HttpWebRequest)System.Net.WebRequest.Create(url)).GetResponseAsync();

                    // On any other status, or an exception, the flag stays false and the next
                    // reload tries again.
                    if (response != null && response.StatusCode == HttpStatusCode.OK)
                    {
                        Variables.Uri_Logo = new Uri(url);
                        imgLogo.Source = new UriImageSource {Uri = Variables.Uri_Logo, CachingEnabled = false};

                        Variables.IMAGEN_UCS_DESCARGADA = true;
                    }
                }
                else imgLogo.Source = new UriImageSource {Uri = Variables.Uri_Logo, CachingEnabled = false};
            }
            catch (Exception)
            {
            }
            finally
            {
                if (response != null) response.Close();
            }
        }
        public async void CierraNavegacion()
        {
            await Navigation.PopToRootAsync();
        }
		private bool onLooping()
		{
			if (FadeIn)
				stackSepOffline.FadeTo(1, (uint)iTiempo);
			else
				stackSepOffline.FadeTo(0, (uint)iTiempo);

			FadeIn = !FadeIn;

			// Returning false ends the Device.StartTimer loop.
			return !stopFade;
		}
	}
}
