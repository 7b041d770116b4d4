/*
 * Shows a caller-supplied view inside a modal page that iOS presents over full screen, leaving the
 * page beneath visible. The cancel handler closes the modal, and the hardware back button is
 * consumed instead of closing it.
 */
using APP_MivaRia.Clases;
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalVista : ContentPage
    {
        private bool FlagSalir = false;

        public ModalVista(View vVistaAMostrar)
        {
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetModalPresentationStyle(
            base.On<iOS>(),
            UIModalPresentationStyle.OverFullScreen);

            InitializeComponent();
            // InitializeComponent must run first so the XAML layout exists before the caller's
            // view is appended to it.
            Content.Children.Add(vVistaAMostrar);
        }

        private void OnCancel(object sender, EventArgs e)
        {
            // Closes the modal without animation.
            Navigation.PopModalAsync(false);
        }

        private void OnNothing(object sender, EventArgs e)
        { }

        protected override bool OnBackButtonPressed()
        {
            if (!FlagSalir)
            {
                FlagSalir = true;
                // The flag stays raised for Variables.TiempoFlagBotonAtras milliseconds.
                Device.StartTimer(TimeSpan.FromMilliseconds(Variables.TiempoFlagBotonAtras), () =>
                {
                    FlagSalir = false;
                    return false; // False = No se repite el Timer; True = Se repite el Timer
                });
            }
            // Returning true marks every press handled, so back never closes this modal.
            return true;
        }
    }
}
