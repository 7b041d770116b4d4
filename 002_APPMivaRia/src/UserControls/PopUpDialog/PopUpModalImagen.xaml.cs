/*
 * Displays another image's source in a view and, when cancel fires, pops the topmost Rg popup page
 * with animation.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia.UserControls.PopUpDialog {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpModalImagen : ContentView {
        public PopUpModalImagen(Image imagen) {
            InitializeComponent();
            // Takes only the source, so the passed Image is never added to this view.
            this.imgGeneral.Source = imagen.Source;
        }

        private async void OnCancel(object sender, EventArgs e) {
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
