/*
 * A question view with a title, up to two answer buttons and an optional back button. The
 * constructor sets the texts and layout, and button clicks go to handlers the caller assigns
 * afterwards.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;

namespace APP_MivaRia.UserControls.PopUpDialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalPreguntaBase : ContentView
    { 
        /// <summary>
        /// Set these after construction; if a handler is still null when its button is clicked, the
        /// click is ignored.
        /// </summary>
        public EventHandler BTN_1EventHandler { get; set; }
        public EventHandler BTN_2EventHandler { get; set; }

        public string sBtn_1 { get; set; }
        public string sBtn_2 { get; set; }

        public ModalPreguntaBase(string sTitulo, string sBTN_1, string sBTN_2, bool btnCancelarActivat = false)
        {
            InitializeComponent();

            Titulo.Text = sTitulo;
            Titulo.FontSize = Clases.Variables.FontSizeGrid;

            sBtn_1 = sBTN_1;
            sBtn_2 = sBTN_2;
            BTN_1.Text = sBTN_1;
            BTN_1.FontSize = Clases.Variables.FontSizeGrid;
            BTN_2.Text = sBTN_2;
            BTN_2.FontSize = Clases.Variables.FontSizeGrid;

            if (btnCancelarActivat)
            {
                stackBtnAtras.IsVisible = true;
            }
            else
            {
                stackBtnAtras.IsVisible = false;
            }

            // Tablets and desktops get a fixed height of 100.
            if(Device.Idiom != TargetIdiom.Phone)
            {
                stackGeneral.HeightRequest = 100;
            }

            // Only an empty second caption hides BTN_2; a null caption leaves it visible.
            if(sBTN_2 == "")
            {
                BTN_2.IsVisible = false;
            }
        }

        private void BTN_1_Clicked(object sender, EventArgs e)
        {
            // Handlers receive this view as the sender, not the button.
            BTN_1EventHandler?.Invoke(this, e);
        }

        private void BTN_2_Clicked(object sender, EventArgs e)
        {
            BTN_2EventHandler?.Invoke(this, e);
        }

        /// <summary>
        /// Pops the topmost popup page, with animation.
        /// </summary>
        private async void OnCancel(object sender, EventArgs e) 
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

    }
}
