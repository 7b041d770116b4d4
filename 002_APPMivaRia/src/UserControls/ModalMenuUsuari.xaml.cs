/*
 * Shows a full-screen user menu modal that slides in beside the top menu and lets the user switch
 * between online and offline connection modes or log out. The constructor sets a shared open flag,
 * calls CargaMenu to set button visibility from Variables.Conexion and start the slide-in
 * animation, then sets localized button texts. CanviaTipusConnexio uses the tapped control's
 * ClassId to pick a mode change, shows a progress modal while it runs, then pops modals and
 * reloads the owning MenuSuperior. OnCancel animates the panel out and pops it when the animation
 * finishes, and the hardware back button closes the menu only on a second press within a set time.
 */
using APP_MivaRia.Clases;
using APP_MivaRia.Clases.ConexionSqlite;
using APP_MivaRia.Interficies;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalMenuUsuari : ContentPage
    {
        /// <summary>
        /// The owning top menu; its Height places this panel, and it is asked to reload or close
        /// navigation after the actions here.
        /// </summary>
        MenuSuperior menusuperior;


        public ModalMenuUsuari(MenuSuperior menusuperior)
        {
            // Shared flag raised when the menu opens; the online branch of CanviaTipusConnexio
            // lowers it again.
            Variables.bMenuUsuAyudaAbierto = true;
            // On iOS, OverFullScreen keeps the page beneath visible behind this modal.
            On<iOS>().SetModalPresentationStyle(UIModalPresentationStyle.OverFullScreen);


            InitializeComponent();

            this.menusuperior = menusuperior;

            // CargaMenu uses the XAML buttons and images, so it must run after
            // InitializeComponent.
            CargaMenu();


            btnOnline.Text = Utils.Mensaje("T_CanvioConexion") + Utils.Mensaje("T_Online");
            btnOffline.Text = Utils.Mensaje("T_CanvioConexion") + Utils.Mensaje("T_Offline");
            btnCerrarSesion.Text = Utils.Mensaje("T_CerrarSesion");
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        /// <summary>
        /// Càrrega del menu quan es fa home de la qual es feta una animació
        /// </summary>
        public void CargaMenu()
        {            

            // The online option shows unless the connection is NODISPONIBLE, and the offline
            // option shows only when ONLINE. For example, OFFLINE shows the online option and
            // hides the offline one.
            btnOnline.IsVisible = (Variables.Conexion != E_Conexion.NODISPONIBLE);
            imgOnline.IsVisible = (Variables.Conexion != E_Conexion.NODISPONIBLE);

            btnOffline.IsVisible = Variables.Conexion == E_Conexion.ONLINE;
            imgOffline.IsVisible = Variables.Conexion == E_Conexion.ONLINE;

            // The right margin starts at -220 until the animation starts setting margins through
            // AccionAnimacion.
            Content.Margin = new Thickness(0, 0, -220, 0);            
            Content.IsVisible = true;
            // Content.Width is read only when this one-shot timer fires 200 ms later. The
            // animation updates every 8 ms for 150 ms, and returning false stops the timer from
            // repeating.
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                // The animated value becomes the right margin. With a width of 300 it runs from
                // -300 to 0, sliding the panel into place.
                Xamarin.Forms.Animation a = new Animation(new Action<Double>(AccionAnimacion), -Content.Width, 0, Easing.Linear);

                Content.Animate("Animacion Menu", a, 8, 150, Easing.Linear);
                return false;
            });

        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

        }

        /// <summary>
        /// Click about aqui
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void CanviaTipusConnexio(object sender, EventArgs e)
        {


            // Images and buttons share this handler and are told apart by ClassId. The exact type
            // check leaves sClass empty for any other sender, so nothing happens.
            string sClass = "";
            if (sender.GetType() == typeof(Image))
                sClass = ((Image)sender).ClassId;
            else if (sender.GetType() == typeof(Button))
                sClass = ((Button)sender).ClassId;



            if (sClass != "")
            {
                switch (sClass)
                {
                    case "btnOffline":
                        // When bPuedoPasarONOFF is false, the user only sees an info alert and the
                        // mode is unchanged.
                        if (Variables.bPuedoPasarONOFF)
                        {
                            CustomProgressBar barraProgreso = new CustomProgressBar() { titulo = Utils.Mensaje("I_Cargando") };
                            // The progress modal sits above this menu, so the two later
                            // PopModalAsync calls remove the progress modal first and then this
                            // menu.
                            await this.Navigation.PushModalAsync(new ModalVista(barraProgreso), false);

                            ElementosSQLite.Cls_RetornoString_SQLite cRet = await Utils.PassarOffline(barraProgreso);

                            // Status 0 means success. The user is warned with the current date,
                            // the mode becomes OFFLINE and navigation closes. On failure, only the
                            // progress modal is popped and the menu stays open.
                            if (cRet.RESP_Status == 0)
                            {
                                await Application.Current.MainPage.DisplayAlert(Utils.Mensaje("I_Avis"), Utils.Mensaje("I_AvisoOFFLINEHeader").Replace("#fecha", DateTime.Now.ToString(Variables.formatofecha)), Utils.Mensaje("T_OK"));

                                Variables.Conexion = E_Conexion.OFFLINE;
                                await this.Navigation.PopModalAsync(false);
                                await this.Navigation.PopModalAsync(false);
                                await Utils.CierraNavegacion();

                            }
                            else
                            {
                                Utils.GestionaError(Utils.Mensaje("E_ErrorDatosWs"));
                                await this.Navigation.PopModalAsync(false);

                            }

                        }
                        else
                            await Application.Current.MainPage.DisplayAlert(Utils.Mensaje("E_INFOHeaderCambioCon"), Utils.Mensaje("E_INFOCuerpoCambioCon"), Utils.Mensaje("T_OK"));
                        break;

                    case "btnOnline":
                        if (Variables.bPuedoPasarONOFF)
                        {
                            CustomProgressBar barraProgreso = new CustomProgressBar() { titulo = Utils.Mensaje("I_Cargando") };
                            await this.Navigation.PushModalAsync(new ModalVista(barraProgreso), false);

                            ElementosSQLite.Cls_RetornoString_SQLite cRet = await Utils.PassarOnline(barraProgreso);

                            // Statuses 0 and 99 both count as success. For 99, the status and
                            // description are shown after navigation has closed. Status 15 closes
                            // both modals without changing state. Any other status forces OFFLINE
                            // and reports an error.
                            if (cRet.RESP_Status == 0 || cRet.RESP_Status == 99)
                            {
                                // RecargaMenu also runs at the end of the handler, after Conexion
                                // has been updated.
                                menusuperior.RecargaMenu();
                                Variables.Conexion = E_Conexion.ONLINE;
                                // The user record keeps the enum's integer value.
                                Variables.cUsuario.EstadoConexion = (int)Variables.Conexion;

                                await this.Navigation.PopModalAsync(false);
                                await this.Navigation.PopModalAsync(false);
                                await Utils.CierraNavegacion();
                                if (cRet.RESP_Status == 99)
                                {
                                    await Application.Current.MainPage.DisplayAlert(Utils.Mensaje("Audt_T_AvisoOFFON"), cRet.RESP_Status.ToString() + "-- " + cRet.RESP_Desc, Utils.Mensaje("T_OK"));
                                }
                            }
                            else if (cRet.RESP_Status == 15)
                            {
                                await this.Navigation.PopModalAsync(false);
                                await this.Navigation.PopModalAsync(false);

                            }
                            else
                            {
                                Variables.Conexion = E_Conexion.OFFLINE;
                                Utils.GestionaError(Utils.Mensaje("E_INFOHeaderCambioCon"));
                                await this.Navigation.PopModalAsync(false);
                                await this.Navigation.PopModalAsync(false);
                                
                            }                            
                            Variables.bMenuUsuAyudaAbierto = false;
                        }
                        else
                            await Application.Current.MainPage.DisplayAlert(Utils.Mensaje("E_INFOHeaderCambioCon"), Utils.Mensaje("E_INFOCuerpoCambioCon"), Utils.Mensaje("T_OK"));

                        break;
                }

                // Runs for either known ClassId, including when the bPuedoPasarONOFF gate refused
                // the change.
                menusuperior.RecargaMenu();

            }




        }

        public void AccionAnimacion(Double d)
        {
            // The top margin puts the panel 20 units above the bottom edge of the top menu. Only
            // the right margin moves with the animation.
            Content.Margin = new Thickness(0, menusuperior.Height - 20, d, 0);

        }



        /// <summary>
        /// Matches the finished callback that Animate expects (value, cancelled). Both arguments
        /// are ignored and this modal is popped.
        /// </summary>
        public void CierraModal(Double d, bool b)
        {
            this.Navigation.PopModalAsync(false);

        }


        private void OnCancel(object sender, EventArgs e)
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                // Reverses the slide-in, from 0 to -Width, and then closes the page through
                // CierraModal.
                Xamarin.Forms.Animation a = new Animation(new Action<Double>(AccionAnimacion), 0, -Content.Width, Easing.Linear);

                Content.Animate("Animacion Menu", a, 8, 150, Easing.Linear, new Action<Double, bool>(CierraModal));

                return false;
            });
            // Rotation is re-enabled right away, before the close animation has run.
            DependencyService.Get<IScreenOrientation>().EnableRotation();

        }
        private void OnNothing(object sender, EventArgs e)
        {

        }




        /// <summary>
        /// Botó CerrarSesion
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void CerrarSesion(object sender, EventArgs e)
        {
            // This menu is removed first, then MenuSuperior closes the session's navigation.
            await this.Navigation.PopModalAsync(false);
            menusuperior.CierraNavegacion();
        }



        #region controlBotonFisico
        /// <summary>
        /// The first back press arms this flag, and a timer clears it after
        /// Variables.TiempoFlagBotonAtras. A second press before then pops the modal.
        /// </summary>
        bool FlagSalir = false;
        /// <summary>
        /// Control del botón atrás físico de la pantalla
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            if (!FlagSalir)
            {
                FlagSalir = true;

           
                Device.StartTimer(TimeSpan.FromMilliseconds(Variables.TiempoFlagBotonAtras), () =>
                {
                    FlagSalir = false;
                    return false;
                });
            }
            else
            {
                
                this.Navigation.PopModalAsync(false);

            }
            // Returning true stops the platform from doing its own back navigation on every press.
            return true;
        }
        #endregion


        private void Evento_Pulsar(object sender, EventArgs e)
        {
        }

        
    }
}
