/*
 * Shows a picker panel that lists code and description pairs as tappable rows, one page at a time,
 * with arrows and an optional text filter. A caller passes the target label and image to
 * Inicialitza, fills the list, sets titulo and tipoModal, then calls CargaStacks to build the
 * rows. The fields iMin and iMax hold the current page window, and each arrow, filter change or
 * title change moves, reloads or resets it. Tapping a row writes its description into the target
 * label and into a shared Variables.lRegistrosCapitulo entry, then hides the parent ContentView.
 * Cancelling only hides it, and both paths re-enable rotation and hide the keyboard.
 */
using APP_MivaRia.Clases;
using APP_MivaRia.Interficies;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalSelecciona : StackLayout
    {
        /// <summary>
        /// iMin and iMax bound the page as match positions iMin to iMax - 1. iNumReg is both the
        /// page size and the step of each arrow, and iMinHeight is the row height.
        /// </summary>
        int iMin;
        int iMax;
        int iMinHeight = 40;
        int iNumReg = 10;
        /// <summary>
        /// The filter is compared case-insensitively against "(code)description", and an empty
        /// filter matches every item.
        /// </summary>
        string sTextoFiltro = "";
        public static readonly BindableProperty tituloProperty = BindableProperty.Create(nameof(titulo), typeof(string), typeof(ModalSelecciona));
        public static readonly BindableProperty tipoModalProperty = BindableProperty.Create(nameof(tipoModal), typeof(E_TipoModal), typeof(ModalSelecciona));
        /// <summary>
        /// While this list is null, CargaStacks draws nothing.
        /// </summary>
        List<Cls_StrCodigo_Descripcion> ListaItems;
        Label lblDestino;
        Image imgEsconder;


        public ModalSelecciona()
        {
            InitializeComponent();
            iMin = 0;
            iMax = iNumReg;
        }

        /// <summary>
        /// Inicia la configuración
        /// </summary>
        public void Inicialitza(Label lblDestino, Image imgEsconder)
        {
            this.lblDestino = lblDestino;
            this.imgEsconder = imgEsconder;
        }

        /// <summary>
        /// Valor del Titulo
        /// </summary>
        public string titulo
        {
            get
            {
                return (string)GetValue(tituloProperty);
            }
            set
            {
                // The reset below runs only when this CLR setter is assigned; a binding that
                // writes tituloProperty directly skips it.
                SetValue(tituloProperty, value);
                this.lblTitulo.Text = titulo;
                // Setting the title resets paging to the first window, hides the left arrow and
                // clears the filter, so each new use of the panel starts at the top.
                iMin = 0;
                iMax = iNumReg;
                this.stackIzquierda.IsVisible = false;
                this.txtFiltro.Text = "";
            }
        }

        /// <summary>
        /// Valor del Tipo de Modal
        /// </summary>
        public E_TipoModal tipoModal
        {
            get
            {
                return (E_TipoModal)GetValue(tipoModalProperty);
            }
            set
            {
                SetValue(tipoModalProperty, value);
            }
        }


        /// <summary>
        /// Crea una lista de ejemplo
        /// </summary>
        /// <param name="max"></param>
        public void CreaListaEjemplo(int max)
        {
             
            // The same list instance is reused and cleared, so earlier items are dropped. With max
            // 3 it holds codes 0, 1 and 2.
            if (ListaItems == null) {
                ListaItems = new List<Cls_StrCodigo_Descripcion>();
            }
            ListaItems.Clear();
            for (int i = 0; i < max; i++) {
                ListaItems.Add(new Cls_StrCodigo_Descripcion()
                {
                    Codigo = i.ToString(),
                    Descripcion = "Elemento " + i.ToString(),
                });
            }

        }

        /// <summary>
        /// Carga la lista de stacks
        /// </summary>
        public void CargaStacks()
        {
            
            if (ListaItems != null) {

                switch (tipoModal) {
                    // COMBO hides the filter and widens the window to the whole list, so every
                    // item fits on one page. LISTA keeps the current window.
                    case E_TipoModal.COMBO:
                        this.stackFiltro.IsVisible = false;
                        this.iMax = ListaItems.Count;
                        break;
                    case E_TipoModal.LISTA:
                        break;
                }

            this.stackGeneral.Children.Clear();


                // One recognizer is shared by every row, and OnSave tells the rows apart by the
                // sender's ClassId.
                TapGestureRecognizer Gesto;
                Gesto = new TapGestureRecognizer();
                Gesto.Tapped += OnSave;

                int iPos = 0;
                // Pages run over the matches: iPos counts them through the whole list, and this
                // page shows matches iMin to iMax - 1. Without a filter, iNumReg 10 and iMin 20
                // show items 20 to 29.
                for (int i = 0; i < ListaItems.Count; i++) {

                    string sTexto = "(" + ListaItems[i].Codigo + ")" + ListaItems[i].Descripcion;
                    if (sTexto.ToUpper().Contains(sTextoFiltro.ToUpper()) && iPos++ >= iMin && iPos <= iMax) {
                        StackLayout stackOpcionSel = new StackLayout()
                        {
                            Orientation = StackOrientation.Vertical,
                            Spacing = 0,
                        };

                        // ClassId keeps the index into the full ListaItems, not the position on
                        // the page, so a tap on a filtered or later page still reads the right
                        // item.
                        stackOpcionSel.ClassId = i.ToString();
                        stackOpcionSel.GestureRecognizers.Add(Gesto);
                        stackOpcionSel.MinimumHeightRequest = iMinHeight;

                        Label LabelDescripcion = new Label()
                        {
                            TextColor = Color.Black,
                            Margin = new Thickness(15, 0, 5, 10),
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                            Text = sTexto,
                            FontSize = 13,
                            MaxLines = 3,
                            HeightRequest = iMinHeight,
                            MinimumHeightRequest = iMinHeight,
                        };
                        stackOpcionSel.Children.Add(LabelDescripcion);


                        this.stackGeneral.Children.Add(stackOpcionSel);
                    }
                }

                // The right arrow shows while matches remain after this page.
                this.stackDerecha.IsVisible = iPos > iMax;

                // The scroll area takes the height stackGeneral reports at this point.
                this.scrInfo.HeightRequest = (stackGeneral.Height);

            }
        }



        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Builds a bold header label, centred both ways, on a light gray band with 10 units of top
        /// and bottom padding.
        /// </summary>
        public Label CreaTituloGrid(string titulo)
        {
            Label tituloGrid = new Label
            {
                Text = titulo,
                FontAttributes = FontAttributes.Bold
            };
            tituloGrid.TextColor = Color.Black;
            tituloGrid.VerticalTextAlignment = TextAlignment.Center;
            tituloGrid.HorizontalTextAlignment = TextAlignment.Center;
            tituloGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            tituloGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            tituloGrid.BackgroundColor = Color.LightGray;
            tituloGrid.Margin = new Thickness(0, 0, 0, 0);
            tituloGrid.Padding = new Thickness(0, 10, 0, 10);
            return tituloGrid;
        }

        /// <summary>
        /// Builds a black-on-white cell label whose text starts 5 units from the left, with 10
        /// units of top and bottom padding.
        /// </summary>
        public Label CreaDescripcionGrid(string descripcion)
        {
            Label descripcionGrid = new Label
            {
                Text = descripcion
            };
            descripcionGrid.TextColor = Color.Black;
            descripcionGrid.BackgroundColor = Color.White;
            descripcionGrid.VerticalTextAlignment = TextAlignment.Center;
            descripcionGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            descripcionGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            descripcionGrid.Margin = new Thickness(0, 0, 0, 0);
            descripcionGrid.Padding = new Thickness(5, 10, 0, 10);
            return descripcionGrid;
        }

        private void OnSave(object sender, EventArgs e)
        {
            // Inicialitza must have been called first, lblDestino.ClassId must parse to an index
            // into Variables.lRegistrosCapitulo, and Parent must be a ContentView. Otherwise the
            // parse, the lookup or the cast throws.
            int index = int.Parse(((StackLayout)sender).ClassId);

            // The chosen description replaces the image in the target slot and is also stored as
            // that record's ValorContingut.
            this.imgEsconder.IsVisible = false;
            this.lblDestino.IsVisible = true;
            this.lblDestino.Text = ListaItems[index].Descripcion;
            Variables.lRegistrosCapitulo[int.Parse(this.lblDestino.ClassId)].ValorContingut = this.lblDestino.Text;
            ((ContentView)Parent).IsVisible = false;
            // Rotation is re-enabled and the keyboard hidden through platform services resolved by
            // DependencyService.
            DependencyService.Get<IScreenOrientation>().EnableRotation();
            DependencyService.Get<IKeyboardHelper>().HideKeyBoard();
        }

        private void Evento_Derecha(object sender, EventArgs e)
        {
            // Moves the window forward one page, for example from 0..9 to 10..19, and shows the
            // left arrow. CargaStacks then decides again whether the right arrow shows.
            iMax += iNumReg;
            iMin += iNumReg;
            this.stackIzquierda.IsVisible = true;
            CargaStacks();
        }

        private void Evento_Izquierda(object sender, EventArgs e)
        {
            // Moves back one page, and the left arrow hides once the window starts at zero again.
            iMin -= iNumReg;
            iMax -= iNumReg;
            if (iMin == 0) {
                this.stackIzquierda.IsVisible = false;
            }
            CargaStacks();
        }

        /// <summary>
        /// Closes without touching the target label or the records, and restores rotation and the
        /// keyboard as OnSave does.
        /// </summary>
        private void OnCancel(object sender, EventArgs e)
        {
            ((ContentView)Parent).IsVisible = false;
            DependencyService.Get<IScreenOrientation>().EnableRotation();
            DependencyService.Get<IKeyboardHelper>().HideKeyBoard();
        }

        void Abre_Filtro(object sender, System.EventArgs e)
        {
            // This handler only focuses the filter entry; Focus_Filtro then shifts the panel.
            this.txtFiltro.Focus();
        }

        /// <summary>
        /// On focus the parent's top padding drops to 10 and the panel gets a bottom margin of 250,
        /// which moves it up. UnFocus_Filtro restores 150 and 15.
        /// </summary>
        void Focus_Filtro(object sender, FocusEventArgs e)
        {
            ((ContentView)this.Parent).Padding = new Thickness(10, 10, 10, 0);
            this.Margin = new Thickness(0, 0, 0, 250);
        }

        void UnFocus_Filtro(object sender, FocusEventArgs e)
        {
            ((ContentView)this.Parent).Padding = new Thickness(10, 150, 10, 0);
            this.Margin = new Thickness(0, 0, 0, 15);
        }

        void txtFiltro_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each text change rebuilds the rows with the new filter. The page window is kept, so
            // matches are still counted from iMin.
            this.sTextoFiltro = ((CustomEntry)sender).Text;
            CargaStacks();
        }
    }
}
