/*
 * Shows the pending records for one plan and chapter as a tappable grid, and opens a record's
 * detail page when a cell is tapped. CargaGrid asks Utils to fill the shared
 * Variables.lRegistrosStandBby, then builds the columns, a header row and one row per record, each
 * followed by a thin separator row. Records arrive as one flat value list whose stride is the
 * header count; fields at positions 3, 4 and 5 are kept off screen but still passed on. Labels
 * carry their record index in ClassId, which the tap handler uses to slice the full record back
 * out. The grid reloads whenever the page reappears after its first showing.
 */
using APP_MivaRia.Clases;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static APP_MivaRia.Clases.Variables;

namespace APP_MivaRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsultaStandBy : ContentPage
	{
        /// <summary>
        /// Next grid row to fill; the header and each record take two rows, content then separator.
        /// </summary>
        private int iNumFila;
        /// <summary>
        /// Index stamped into label ClassIds: it is -1 while the header is built, so header taps
        /// parse to -1 and are ignored, then 0, 1, 2 and so on for the records.
        /// </summary>
        private int iCount;
        /// <summary>
        /// Skips the reload on the first OnAppearing, since the constructor already loads the grid.
        /// </summary>
        private bool firstTime = true;
        /// <summary>
        /// These are static, so they hold the plan and chapter of the most recently constructed
        /// page.
        /// </summary>
        private static Cls_StrCodigo_Descripcion oPlan;
        private static Cls_StrCodigo_Descripcion oCapitulo;
        /// <summary>
        /// Set during the short window after a back press; see OnBackButtonPressed.
        /// </summary>
        private bool FlagSalir = false;
        public ConsultaStandBy (Cls_StrCodigo_Descripcion Plan, Cls_StrCodigo_Descripcion Capitulo)
		{
            oPlan = Plan;
            oCapitulo = Capitulo;
            // Must run before Inicialitza, which writes to the XAML labels and grid.
            InitializeComponent ();
            Inicialitza();
        }

        /// <summary>
        /// Fills the header labels, then starts the first grid load; CargaGrid is async void, so
        /// the constructor returns before the data arrives.
        /// </summary>
        private void Inicialitza()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            Variables.bPuedoPasarONOFF = false;
            lblPlan.ClassId = oPlan.Codigo;
            lblPlan.Text = oPlan.Descripcion;
            lblPlan.FontSize = Variables.FontSizeGrid + 1;
            lblCap.ClassId = oCapitulo.Codigo;
            lblCap.Text = oCapitulo.Descripcion;
            lblCap.FontSize = Variables.FontSizeGrid;
            this.CargaGrid();
        }

        private async void Evento_Pulsar_Grid(object sender, EventArgs e)
        {
            List<string> lValores = new List<string>();
            string Codigo = "";
            if (sender.GetType() == typeof(Label))
            {
                Codigo = ((Label)sender).ClassId;
            } else if (sender.GetType() == typeof(Image))
            {
                Codigo = ((Image)sender).ClassId;
            }
            // ClassId has the form "record;0", where the first part is the iCount value the label
            // was created with. This local index is separate from the iNumFila row-counter field.
            int iNumFila = int.Parse(Codigo.Split(';')[0]);
            int iLinea = int.Parse(Codigo.Split(';')[1]);
            if (iNumFila != -1)
            {
                // Copies the whole record, including the fields hidden from the grid: with 6
                // headers, record 2 takes ListaValores[12] through [17].
                for (int i = iNumFila * Variables.lRegistrosStandBby.ListaCabeceras.Count; i < (iNumFila + 1) * Variables.lRegistrosStandBby.ListaCabeceras.Count; i++)
                {
                    lValores.Add(Variables.lRegistrosStandBby.ListaValores[i]);
                }
                // The overlay stays up while the detail page is pushed and is hidden once the push
                // completes.
                modalCargando.IsVisible = true;
                await Navigation.PushAsync(new MenuRegistreStandBy(oPlan, oCapitulo, lValores));
                modalCargando.IsVisible = false;
            }
        }

        private void Evento_Pulsar(object sender, EventArgs e)
        {
            string codigo = "";
            if (sender.GetType() == typeof(Frame))
            {
                codigo = ((Frame)sender).ClassId;
            }
            else if (sender.GetType() == typeof(StackLayout))
            {
                codigo = ((StackLayout)sender).ClassId;
            }
            // Only the title and back stacks navigate; other tapped frames or stacks do nothing.
            if (codigo == "stackTitulo" || codigo == "StackVolver")
            {
                Navigation.PopAsync();
            }
        }

        private async void CargaGrid()
        {
            modalCargando.IsVisible = true;
            grdStandBy.Children.Clear();
            grdStandBy.RowDefinitions.Clear();
            // Reset on every reload so rows and record indexes restart from the top of the cleared
            // grid.
            iNumFila = 0;
            iCount = -1;
            List<string> lTmpValores = new List<string>();
            // A false result shows the web-service error message; a true result with a null record
            // set leaves nothing to show, so the page closes.
            if (await Utils.CargaTareasPendientes(oPlan.Codigo, oCapitulo.Codigo))
            {
                grdStandBy.ColumnDefinitions.Clear();
                if (Variables.lRegistrosStandBby != null)
                {
                    for (int i = 0; i < Variables.lRegistrosStandBby.ListaCabeceras.Count; i++)
                    {
                        // Column 0 is a fixed 85 units wide, the others share the width equally,
                        // and headers 3, 4 and 5 get no column; with 7 headers, indexes 0, 1, 2
                        // and 6 become four columns.
                        switch (i)
                        {
                            case 0:
                                lTmpValores.Add(Variables.lRegistrosStandBby.ListaCabeceras[i]);
                                grdStandBy.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(85, GridUnitType.Absolute) });
                                break;
                            case 1:
                                lTmpValores.Add(Variables.lRegistrosStandBby.ListaCabeceras[i]);
                                grdStandBy.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
                                break;
                            case 3:
                                break;
                            case 4:
                                break;
                            case 5:
                                break;
                            default:
                                lTmpValores.Add(Variables.lRegistrosStandBby.ListaCabeceras[i]);
                                grdStandBy.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
                                break;
                        }
                    }
                    this.InsertaFilaHeader(lTmpValores);
                    // Two row definitions per record, a 50-high content row and a 1-high
                    // separator, added after the two header rows.
                    for (int i = 0; i < Variables.lRegistrosStandBby.ListaValores.Count; i = i + Variables.lRegistrosStandBby.ListaCabeceras.Count)
                    {
                        grdStandBy.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                        grdStandBy.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                    }
                    for (int i = 0; i < Variables.lRegistrosStandBby.ListaValores.Count; i = i + Variables.lRegistrosStandBby.ListaCabeceras.Count)
                    {
                        lTmpValores.Clear();
                        // Skips the same offsets 3, 4 and 5 as the header loop, so each value
                        // lines up with its column.
                        for (int e = 0; e < Variables.lRegistrosStandBby.ListaCabeceras.Count; e++)
                        {
                            switch (e)
                            {
                                case 3:
                                    break;
                                case 4:
                                    break;
                                case 5:
                                    break;
                                default:
                                    lTmpValores.Add(Variables.lRegistrosStandBby.ListaValores[i + e]);
                                    break;
                            }
                        }
                            this.InsertaFila(lTmpValores);
                    }
                    this.ScrollGrid.HeightRequest = this.grdStandBy.Height;
                }
                else
                {
                    await Navigation.PopAsync();
                }
            }
            else
            {
                Utils.GestionaError(Utils.Mensaje("E_ErrorDatosWs"));
            }
            // Reached on each branch, including after a pop or an error message, so the overlay is
            // hidden.
            modalCargando.IsVisible = false;
        }

        private void InsertaFilaHeader(IList<string> ListaValores)
        {
            // Header rows are a 20-high label row and a 1-high separator, which are rows 0 and 1
            // on a fresh load.
            this.grdStandBy.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            this.grdStandBy.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            int iColumna = 0;
            foreach (var item in ListaValores)
            {
                this.grdStandBy.Children.Add(this.CreaLabel(iCount.ToString() + ";0", item, System.Drawing.Color.Black, TextAlignment.Center, FontAttributes.Bold), iColumna, iColumna + 1, iNumFila, iNumFila + 1);
                iColumna++;
            }
            iNumFila++;
            // The separator spans every column, one per label.
            this.grdStandBy.Children.Add(Utils.CreaFrameSeparador(2, System.Drawing.Color.Black), 0, iColumna, iNumFila, iNumFila + 1);
            iNumFila++;
            // Moves iCount from -1 to 0, so the first record row is tagged as record 0.
            iCount++;
        }

        private void InsertaFila(IList<string> ListaValores)
        {
            DateTime dtFecha;
            string sTexto;
            int iColumna = 0;
            foreach (var item in ListaValores)
            {
                // Any value that DateTime.Parse accepts is reformatted as day/month/year with
                // 24-hour time; a value that fails to parse is shown as received.
                try
                {
                    dtFecha = DateTime.Parse(item);
                    sTexto = dtFecha.ToString("dd/MM/yyyy HH:mm:ss");
                }
                catch (Exception)
                {
                    sTexto = item;
                }
                this.grdStandBy.Children.Add(this.CreaLabel(iCount.ToString() + ";0", sTexto, System.Drawing.Color.Black, TextAlignment.Start, FontAttributes.None), iColumna, iColumna + 1, iNumFila, iNumFila + 1);
                iColumna++;
            }
            iNumFila++;
            // Lighter and thinner than the header's separator.
            this.grdStandBy.Children.Add(Utils.CreaFrameSeparador(1, System.Drawing.Color.LightGray), 0, iColumna, iNumFila, iNumFila + 1);
            iNumFila++;
            // Advances to the next record index, which the tap handler uses to find this record's
            // slice.
            iCount++;
        }

        private Label CreaLabel(string codigo, string textoDesc, Color colorTexto, TextAlignment centradoTexto, FontAttributes tipoFuente)
        {
            // Each label gets its own tap recognizer, so every cell, header cells included, routes
            // to Evento_Pulsar_Grid with its ClassId.
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += Evento_Pulsar_Grid;
            Label lbl = new Label
            {
                Text = textoDesc,
                ClassId = codigo,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(5, 0, 5, 0),
                FontSize = Variables.FontSizeGrid - 2,
                HorizontalTextAlignment = centradoTexto,
                TextColor = colorTexto,
                FontAttributes = tipoFuente,
                GestureRecognizers = { tapGestureRecognizer },
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2
            };
            return lbl;
        }

        protected override bool OnBackButtonPressed()
        {
            // The first press goes back normally and arms a one-shot timer. Further presses within
            // Variables.TiempoFlagBotonAtras milliseconds return true, which consumes them instead
            // of navigating again.
            if (!FlagSalir)
            {
                FlagSalir = true;
                Device.StartTimer(TimeSpan.FromMilliseconds(Variables.TiempoFlagBotonAtras), () =>
                {
                    FlagSalir = false;
                    // Returning false stops the timer after this single run.
                    return false;
                });
                return base.OnBackButtonPressed();
            }
            else
            {
                return true;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Later appearances, such as returning from the record page, reload the grid so the
            // shown data is refreshed.
            if (firstTime)
            {
                firstTime = !firstTime;
                return;
            }
            CargaGrid();
        }
    }
}
