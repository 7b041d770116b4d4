/*
 * A text-entry popup placed inside a ContentView. Inicialitza records the calling page, focuses
 * the entry and locks screen rotation. OnSave stores the typed text in Variables.colaborador and
 * asks that page to save collaborator records, while OnCancel just closes. Both close paths hide
 * the host view, restore rotation and hide the keyboard.
 */
using APP_MivaRia.Clases;
using APP_MivaRia.Interficies;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalEntry : StackLayout
    {
        /// <summary>
        /// Page passed to Inicialitza; OnSave dereferences it, so Inicialitza must run before the
        /// save button is used.
        /// </summary>
        Page pag;

        #region get/set
        public static readonly BindableProperty tituloProperty =
            BindableProperty.Create("titulo", typeof(string), typeof(ModalSelecciona), null, BindingMode.TwoWay);
        public string titulo
        {
            get { return (string)GetValue(tituloProperty); }
            set
            {
                SetValue(tituloProperty, value);
                // Copies the stored value into the label so the visible title follows each
                // assignment made through this property.
                lblTitulo.Text = titulo;
            }
        }
        public static readonly BindableProperty textoProperty =
            BindableProperty.Create("texto", typeof(string), typeof(ModalSelecciona), null, BindingMode.TwoWay);
        public string texto
        {
            get { return (string)GetValue(textoProperty); }
            set
            {
                SetValue(textoProperty, value);
                txtTexto.Text = texto;
            }
        }
        #endregion
        public ModalEntry()
        {
            InitializeComponent();
            // Both controls take the shared grid font size at construction.
            lblTitulo.FontSize = Variables.FontSizeGrid;
            txtTexto.FontSize = Variables.FontSizeGrid;
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }
        public async void Inicialitza(Page pag)
        {
            this.pag = pag;

            await Task.Delay(100);
            txtTexto.Focus();

            ((ContentView)this.Parent).Padding = new Thickness(10, 10, 10, 0);

            // Rotation stays blocked until OnSave or OnCancel re-enables it.
            DependencyService.Get<IScreenOrientation>().BlockRotation();
        }
        void OnSave(System.Object sender, System.EventArgs e)
        {
            // Replacing null with an empty string means Variables.colaborador never receives null
            // here; an untouched entry saves "".
            if (txtTexto.Text == null) txtTexto.Text = "";
            Variables.colaborador = txtTexto.Text;

            // Exact type comparison: a subclass of MenuRegistre matches neither branch, and any
            // other page closes the popup without saving.
            if (pag.GetType() == typeof(MenuRegistre))
            {
                ((MenuRegistre)pag).GuardaRegistrosColab();
            }
            else if (pag.GetType() == typeof(MenuRegistreStandBy))
            {
                ((MenuRegistreStandBy)pag).GuardaRegistrosColab();
            }
            ((ContentView)this.Parent).IsVisible = false;
            DependencyService.Get<IScreenOrientation>().EnableRotation();
            DependencyService.Get<IKeyboardHelper>().HideKeyBoard();


        }

        /// <summary>
        /// Closes like OnSave but leaves Variables.colaborador and the page's records untouched.
        /// </summary>
        void OnCancel(System.Object sender, System.EventArgs e)
        {
            ((ContentView)this.Parent).IsVisible = false;
            DependencyService.Get<IScreenOrientation>().EnableRotation();
            DependencyService.Get<IKeyboardHelper>().HideKeyBoard();
        }
        void Abre_Filtro(System.Object sender, System.EventArgs e)
        {
            // Tapping the filter area puts focus back in the entry.
            txtTexto.Focus();
        }
    }
}
