/*
 * A popup text editor shown inside a ContentView overlay. Inicialitza must be called first: it
 * stores the target label, a view to swap with it and an upper-cased page name. On save, the typed
 * text goes into that label or, when empty, the other view is shown instead. Save and cancel both
 * hide the parent overlay, re-enable rotation and close the keyboard.
 */
using APP_MivaRia.Clases;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using APP_MivaRia.Interficies;

namespace APP_MivaRia.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalText : StackLayout
    {
        public static readonly BindableProperty tituloProperty = BindableProperty.Create(
             propertyName: "titulo",
             returnType: typeof(String),
             declaringType: typeof(ModalSelecciona),
             defaultValue: null,
             defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty textoProperty = BindableProperty.Create(
            propertyName: "texto",
            returnType: typeof(string),
            declaringType: typeof(ModalSelecciona),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Setting this through the property also copies the value into lblTitulo, so the header
        /// shows the new title straight away.
        /// </summary>
        public string titulo
        {
            get { return (String)GetValue(tituloProperty); }
            set {
                SetValue(tituloProperty, value);
                lblTitulo.Text = titulo;
            }
        }

        /// <summary>
        /// Like titulo, setting this through the property also writes the value into the txtTexto
        /// entry.
        /// </summary>
        public string texto
        {
            get { return (String)GetValue(textoProperty); }
            set {
                SetValue(textoProperty, value);
                txtTexto.Text = texto;
            }
        }

        Label lblDest;
        View vVistaEsc;
        string sNombrePagina;
        public ModalText()
        {
            InitializeComponent();
            
            lblTitulo.FontSize = Variables.FontSizeGrid;
            lblfiltro.FontSize = Variables.FontSizeGrid;
            txtTexto.FontSize = Variables.FontSizeGrid;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height); //must be called
        }

        /// <summary>
        /// Upper-casing the page name makes the later match against "MENUREGISTRE" ignore case, so
        /// "menuRegistre" also matches.
        /// </summary>
        public void Inicialitza(string sNombrePag, Label lblDestino, View vVistaEsconder)
        {
            txtTexto.Focus();
            sNombrePagina = sNombrePag.ToUpper();
            lblDest = lblDestino;
            vVistaEsc = vVistaEsconder;
        }

        private void OnSave(object sender, EventArgs e)
        {
            // The target label's ClassId must hold an integer index into
            // Variables.lRegistrosCapitulo. It is parsed before the empty check, so a non-numeric
            // ClassId throws even when nothing was typed.
            int iPos = int.Parse(lblDest.ClassId);
            // Null and "" both count as empty: the label is hidden and vVistaEsc is shown in its
            // place.
            if (txtTexto.Text == null || txtTexto.Text == "")
            {
                vVistaEsc.IsVisible = true;
                lblDest.IsVisible = false;
            }
            else
            {
                vVistaEsc.IsVisible = false;
                lblDest.IsVisible = true;
                lblDest.Text = txtTexto.Text;
                // Only the registry page writes the text back into the chapter record list; other
                // pages just update the label.
                if (sNombrePagina == "MENUREGISTRE")
                {
                    Variables.lRegistrosCapitulo[iPos].ValorContingut = txtTexto.Text;
                }
            }
            ((ContentView)this.Parent).IsVisible = false;
            DependencyService.Get<IScreenOrientation>().EnableRotation();

            DependencyService.Get<IKeyboardHelper>().HideKeyBoard();
        }

        private void OnCancel(object sender, EventArgs e)
        {
            ((ContentView)this.Parent).IsVisible = false;
            DependencyService.Get<IScreenOrientation>().EnableRotation();
            DependencyService.Get<IKeyboardHelper>().HideKeyBoard();
        }

        private void Abre_Filtro(object sender, EventArgs e)
        {
            txtTexto.Focus();
        }

        /// <summary>
        /// While typing, the top padding drops from 150 to 10, which moves the popup up.
        /// </summary>
        private void Focus_Texto(object sender, FocusEventArgs e)
        {
            ((ContentView)Parent).Padding = new Thickness(10, 10, 10, 0);
            Margin = new Thickness(0, 0, 0, 0);
        }

        /// <summary>
        /// Losing focus puts back the 150-unit top padding.
        /// </summary>
        private void UnFocus_Texto(object sender, FocusEventArgs e)
        {
            ((ContentView)Parent).Padding = new Thickness(10, 150, 10, 0);
        }
    }
}
