/*
 * Shows a selection popup built from a CustomControlPicker's item list. Each item becomes a
 * tappable row whose ClassId holds its position. Tapping a row writes that index back to the
 * picker, re-enables screen rotation, clears the picker's ModalAbierto flag and raises
 * GuardarEventHandler. Cancelling raises CancelarEventHandler and clears the same flag.
 */
using System;
using APP_MivaRia.Clases;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia.UserControls.PopUpDialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpSelecciona : ContentView
    {
        private CustomControlPicker picker;

        //*****************************Constructors*********************************
        public EventHandler CancelarEventHandler { get; set; }
        public EventHandler GuardarEventHandler { get; set; }
        public Cls_Documento_Adjunto cDocAdj { get; set; }
        public PopUpSelecciona(CustomControlPicker picker)
        {
            // picker must be stored before Inicialitza runs, because Inicialitza reads the title
            // and the items from it.
            this.picker = picker;

            InitializeComponent();

            Inicialitza();
        }

        //*******************************Methods***********************************
        private void Inicialitza()
        {
            lblTitulo.Text = picker.tituloModal;
            lblTitulo.FontSize = Variables.FontSizeGrid + 2;

            // With a null item list the popup shows only its title and no rows.
            if (picker.ListaItems != null)
                CargaOpciones();
        }
        private void CargaOpciones()
        {
            for (int iFila = 0; iFila < picker.ListaItems.Count; iFila++)
            {
                var sDescripcion = picker.ListaItems[iFila].Descripcion;
                InsertaOpcio(sDescripcion, iFila);
            }
        }
        /// <summary>
        /// ClassId carries the row index i as text so OnSelect can map a tap back to its ListaItems
        /// entry; for example, the third item gets "2".
        /// </summary>
        private void InsertaOpcio(string stexto, int i)
        {
            TapGestureRecognizer gestoTap = new TapGestureRecognizer();
            gestoTap.Tapped += OnSelect;

            var stackCabecera = new StackLayout
            {
                ClassId = i.ToString(),
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                GestureRecognizers = { gestoTap },
                MinimumHeightRequest = 40,
                HeightRequest = 40
            };

            var Label = new Label
            {
                TextColor = Color.Black,
                Margin = new Thickness(15, 0, 15, 10),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Text = stexto,
                FontSize = Variables.FontSizeGrid,
                MaxLines = 3,
                LineBreakMode = LineBreakMode.TailTruncation,
                MinimumHeightRequest = 40,
            };

            stackCabecera.Children.Add(Label);
            stackGeneral.Children.Add(stackCabecera);
        }
        
        private void OnSelect(object sender, EventArgs e)
        {
            int iindex = 0;
            // A sender other than a StackLayout falls back to index 0, which selects the first
            // item.
            if (sender.GetType() == typeof(StackLayout))
            {
                iindex = int.Parse(((StackLayout)sender).ClassId);
            }

            // SelectedIndex is set before ItemSeleccionado so that call sees the new index.
            picker.SelectedIndex = iindex;
            picker.ItemSeleccionado();
            DependencyService.Get<Interficies.IScreenOrientation>().EnableRotation();
            picker.ModalAbierto = false;
            GuardarEventHandler?.Invoke(this, e);
        }

        void OnCancel(object sender, EventArgs e)
        {
            // Unlike OnSelect, the handler is raised before ModalAbierto is cleared, and rotation
            // is not re-enabled here.
            CancelarEventHandler?.Invoke(this, e);
            picker.ModalAbierto = false;
        }

    }
}
