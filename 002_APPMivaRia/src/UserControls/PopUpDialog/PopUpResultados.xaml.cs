/*
 * Shows a title over a vertical stack of views, one per Cls_ResultatsOFFON, with a return button
 * and an optional accept button. The host subscribes to the two public handlers: return raises the
 * refuse handler at once, while accept first asks a confirmation question and raises the accept
 * handler only on a yes answer.
 */
using APP_MivaRia.Clases;
using APP_MivaRia.Objetos;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia.UserControls.PopUpDialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopUpResultados : ContentView
    {

        List<Cls_ResultatsOFFON> llistaElements;
        String sTitulo;
        public EventHandler BTN_RefusarEventHandler { get; set; }
        public EventHandler BTN_AcceptarEventHandler { get; set; }
        /// <summary>
        /// False (the default) hides the accept button and its separators and centres the return
        /// stack.
        /// </summary>
        public bool bAcceptar { get; private set; }

        public PopUpResultados(String sTitulo, List<Cls_ResultatsOFFON> llistaElements, Boolean bAcceptar = false)
        {
            this.sTitulo = sTitulo;
            this.llistaElements = llistaElements;
            this.bAcceptar = bAcceptar;
            // Fields are set before this because Inicialitza reads them.
            InitializeComponent();
            Inicialitza();
        }

        private void Inicialitza()
        {
            lblTitulo.Text = sTitulo;
            lblTitulo.TextColor = Color.Black;
            lblTitulo.FontSize = Variables.FontSizeGrid + 1;


            BTN_Acceptar.Text = Utils.Mensaje("Audt_G_Aceptar");
            if (!bAcceptar)
            {
                stackVolver.HorizontalOptions = LayoutOptions.CenterAndExpand;
                stackSep1.IsVisible = false;
                stackSep2.IsVisible = false;
                BTN_Acceptar.IsVisible = false;
            }

            ImprimeixGrid();
         }

        private void ImprimeixGrid()
        {
            foreach (Cls_ResultatsOFFON element in llistaElements)
            {
                // Views keep the list order; a null list throws here.
                stackElementos.Children.Add(element.DevuelveVista());
            }
        }

        void BTN_Salir_Clicked(object sender, EventArgs e)
        {
            BTN_RefusarEventHandler?.Invoke(this, e);
        }

        async void BTN_Acceptar_Click(object sender, EventArgs e)
        {
            String sResultat = await Utils.ModalPregunta(null,"PASSAONLINE");
            // Equals is called on the localized yes text, so a null answer just counts as no.
            if (Utils.Mensaje("T_Si").Equals(sResultat)) { 
                BTN_AcceptarEventHandler?.Invoke(this, e);
            }
        }
    }
}
