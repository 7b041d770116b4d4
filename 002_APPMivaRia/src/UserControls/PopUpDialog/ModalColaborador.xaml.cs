/*
 * Popup content view that shows a localized title and a text field prefilled from a shared
 * collaborator value. Save copies the field into sResultado and then raises the save handler, so
 * handlers can read it. Cancel only raises its handler.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia.UserControls.PopUpDialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalColaborador : ContentView
    {
        /// <summary>
        /// Set by the host, and invoked with this view as sender.
        /// </summary>
        public EventHandler BTN_GuardarEventHandler { get; set; }
        public EventHandler BTN_CancelarEventHandler { get; set; }
        public string sResultado { get; set; }

        public ModalColaborador()
        {
            InitializeComponent();

            this.lblTitulo.Text = Clases.Utils.Mensaje("T_Colaborador");
            this.lblTitulo.FontSize = Clases.Variables.FontSizeGrid;
            // Prefills only when the shared value exists.
            if (Clases.Variables.colaborador != null)
            {
                this.txtTexto.Text = Clases.Variables.colaborador;
            }
        }
               
        void OnCancel(object sender, EventArgs e)
        {
            BTN_CancelarEventHandler?.Invoke(this, e);
        }
        
        void OnSave(object sender, EventArgs e)
        {
            // Null text is stored as an empty string.
            if (this.txtTexto.Text == null)
            {
                sResultado= "";
            }
            else{
                sResultado= this.txtTexto.Text;
            }
            BTN_GuardarEventHandler?.Invoke(this, e); 
        }
        
        private void Abre_Filtro(object sender, EventArgs e)
        {
            // Moves keyboard focus to the text field.
            this.txtTexto.Focus();
        }

    }
}
