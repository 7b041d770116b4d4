/*
 * Lists the plans of the "ESPORADICAS" menu option in a grid and opens a CapitulosEspor page for
 * the plan the user taps. CargaGrid has Utils.CargaPlanes fill the shared Variables.lTareasPlanes
 * list, then rebuilds the grid with two rows per plan: a content row and a separator. Every
 * tappable cell stores "index;column" in its ClassId, and Evento_Pulsar_Grid parses that index
 * back to find the plan in the same list. After the first appearance the grid reloads each time
 * the page reappears, and the back button is debounced with a timer.
 */
using APP_MivaRia.Clases;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanesEspor : ContentPage
    {
        /// <summary>
        /// iNumFila is the next free grid row and advances twice per plan; iCount advances once per
        /// plan, so it matches the plan's position in Variables.lTareasPlanes.
        /// </summary>
        int iNumFila, iCount;
        /// <summary>
        /// Set while the back-button window is open; any further press during that window is
        /// swallowed.
        /// </summary>
        bool FlagSalir = false;

        /// <summary>
        /// The constructor already loads the grid, so the first OnAppearing must not load it again.
        /// </summary>
        bool firstTime = true;

        public PlanesEspor()
        {
            InitializeComponent();

            Inicitalitza();
        }

        private void Inicitalitza()
        {
            Variables.bPuedoPasarONOFF = true;
            NavigationPage.SetHasNavigationBar(this, false);

            // OpcionMenu must be set before CargaGrid runs, because CargaGrid passes it to
            // Utils.CargaPlanes.
            this.MenuPestanas.OpcionMenu = "ESPORADICAS";
            this.MenuPestanas.Nav = Navigation;
            this.MenuPestanas.ModalCargando = modalCargando;

            CargaGrid();
        }

        private async void Evento_Pulsar_Grid(object sender, EventArgs e)
        {
            string sCodigoConta = "-1";

            // Taps come from either a description label or a count stack, and both store
            // "index;column" in ClassId.
            if (sender.GetType() == typeof(Label))
            {
                sCodigoConta = ((Label)sender).ClassId;
            }
            else if (sender.GetType() == typeof(StackLayout))
            {
                sCodigoConta = ((StackLayout)sender).ClassId;
            }

            // For example, ClassId "3;2" gives plan index 3 and column 2.
            int count = int.Parse(sCodigoConta.Split(';')[0]);
            int columna = int.Parse(sCodigoConta.Split(';')[1]);

            this.modalCargando.IsVisible = true;

            Cls_StrCodigo_Descripcion pla = new Cls_StrCodigo_Descripcion();
            // The index is only valid while the list still matches the grid, which holds because
            // CargaGrid rebuilds both together.
            pla.Codigo = Variables.lTareasPlanes[count].Pla_Cod;
            pla.Descripcion = Variables.lTareasPlanes[count].Pla_Desc;

            // The loading overlay stays visible until PushAsync completes.
            await Navigation.PushAsync(new CapitulosEspor(pla));

            this.modalCargando.IsVisible = false;
        }

        private async void CargaGrid()
        {
            this.modalCargando.IsVisible = true;

            // Old children and rows are cleared, and the counters reset, so a reload does not
            // append after the previous rows.
            this.grdTareas.Children.Clear();
            this.grdTareas.RowDefinitions.Clear();
            iNumFila = 0;
            iCount = 0;

            if (await Utils.CargaPlanes(this.MenuPestanas.OpcionMenu, false))
            {
                foreach (var plan in Variables.lTareasPlanes)
                {
                    // All row definitions are added before any cell: 50 units for the plan and 1
                    // for its separator, so three plans give rows 0 to 5.
                    this.grdTareas.RowDefinitions.Add(new RowDefinition { Height = 50 });
                    this.grdTareas.RowDefinitions.Add(new RowDefinition { Height = 1 });
                }

                foreach (var plan in Variables.lTareasPlanes)
                {
                    InsertaFila(plan.Pla_Cod, plan.Pla_Desc, plan.NumItems, plan.NumIncidencias);
                }

                // Sizes the scroll area to the grid's Height as read at this point.
                ScrollGrid.HeightRequest = grdTareas.Height;
            }
            else
            {
                // On failure the grid stays empty and only the error is shown.
                Utils.GestionaError(Utils.Mensaje("E_ErrorDatosWs"));
            }

            this.modalCargando.IsVisible = false;

        }

        private void InsertaFila(string sCodi, string sDesc, string sNumReg, string sNumInc)
        {
            // The description fills column 0, and the count stack spans columns 1 and 2 of the
            // same row. For the second plan, iCount is 1 and iNumFila is 2, so the label gets
            // "1;0" in row 2 and its separator goes in row 3.
            this.grdTareas.Children.Add(CreaLabel(iCount.ToString() + ";0", sDesc, Color.Black, TextAlignment.Start, FontAttributes.None), 0, 1, iNumFila, iNumFila + 1);

            this.grdTareas.Children.Add(CreaStackDesc(iCount.ToString() + ";2", sNumReg, sNumInc), 1, 3, iNumFila, iNumFila + 1);

            iNumFila++;

            this.grdTareas.Children.Add(Utils.CreaFrameSeparador(1, Color.LightGray), 0, 3, iNumFila, iNumFila + 1);

            iNumFila++;

            iCount++;
        }

        private Label CreaLabel(String codigo, String textoDesc, Color colorTexto, TextAlignment centradoTexto, FontAttributes tipoFuente)
        {
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += Evento_Pulsar_Grid;

            Label lbl = new Label
            {
                Text = textoDesc,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(0, 0, 0, 0),

                FontSize = Variables.FontSizeGrid,
                HorizontalTextAlignment = centradoTexto,
                TextColor = colorTexto,
                FontAttributes = tipoFuente,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2
            };

            lbl.ClassId = codigo;

            lbl.VerticalOptions = LayoutOptions.FillAndExpand;
            lbl.HorizontalOptions = LayoutOptions.FillAndExpand;

            // A description of "-" gets no tap handler.
            if (textoDesc != "-")
                lbl.GestureRecognizers.Add(tapGestureRecognizer);

            return lbl;
        }

        private StackLayout CreaStackDesc(String codigo, String sNumReg, String sNumInc)
        {
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += Evento_Pulsar_Grid;

            StackLayout oS = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.End,
                Spacing = 0,
                ClassId = codigo
            };

            // Both counts must be integer strings. A count of zero adds no label.
            if (int.Parse(sNumReg) != 0)
            {
                Label lbl = new Label()
                {
                    Text = sNumReg,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.End,
                    Padding = new Thickness(0, 0, 0, 0),
                    ClassId = codigo,
                    FontSize = Variables.FontSizeGrid,
                    HorizontalTextAlignment = TextAlignment.End,
                    TextColor = Color.DarkGray,
                    FontAttributes = FontAttributes.Bold,
                    MaxLines = 1
                };

                // " | " is added only when both counts are nonzero. For example, 5 and 2 show a
                // dark gray "5 | " followed by a light red "2".
                if (int.Parse(sNumInc) != 0)
                {
                    lbl.Text += " | ";
                }
                oS.Children.Add(lbl);
            }

            if (int.Parse(sNumInc) != 0)
            {
                Label lbl = new Label()
                {
                    Text = sNumInc,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.End,
                    Padding = new Thickness(0, 0, 0, 0),
                    Margin = new Thickness(0, 0, 0, 0),
                    ClassId = codigo,
                    FontSize = Variables.FontSizeGrid,
                    HorizontalTextAlignment = TextAlignment.End,
                    TextColor = Color.FromHex("#FF9393"),
                    FontAttributes = FontAttributes.Bold,
                    MaxLines = 1
                };

                oS.Children.Add(lbl);
            }

            // The whole stack is tappable, and its labels carry the same ClassId.
            oS.GestureRecognizers.Add(tapGestureRecognizer);

            return oS;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (firstTime)
            {
                // The first appearance only clears the flag.
                firstTime = !firstTime;
            }
            else
            {
                // Coming back from the help menu resets its flag and skips one reload.
                if (Variables.bMenuUsuAyudaAbierto)
                    Variables.bMenuUsuAyudaAbierto = false;
                else
                    CargaGrid();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The first press sets the flag and passes to the base handler. Any press before the
            // timer fires returns true, so it is handled and ignored.
            if (!FlagSalir)
            {
                FlagSalir = true;

                Device.StartTimer(TimeSpan.FromMilliseconds(Variables.TiempoFlagBotonAtras), () => {
                    FlagSalir = false;
                    // Returning false stops the timer after a single run.
                    return false;
                });

                return base.OnBackButtonPressed();
            }
            else
                return true;
        }
    }
}
