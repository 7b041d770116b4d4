/*
 * Shows the incidents of one plan and chapter as a list of tappable rows, optionally limited by a
 * date range and an open/closed filter. The constructors store the plan, chapter and type, then
 * Inicialitza sets up labels, switches and date bounds and calls CargaGrid. CargaGrid asks
 * Utils.CargaConsultaIncidenciasPeriodo for the data, which PintaComponents then reads from the
 * shared Variables.ConIncRetorno.ListaIncidencias to rebuild the grid through InsertaFila. Tapping
 * a row opens VisualitzaIncidencia for the list item whose index is encoded in the row's ClassId.
 * bFirstTime keeps date and switch events from reloading while the page is still being set up.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using APP_MivaRia.Clases;
using APP_MivaRia.UserControls;

namespace APP_MivaRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsultaIncidenciasReg : ContentPage
    {
        //Variables 
        private static int iNumFila, iCount;
        /// <summary>
        /// bFirstTime stays true until the first PintaComponents or OnAppearing, and while it is
        /// true the date and switch handlers do nothing. When bConFiltros is false the filter panel
        /// is hidden, only open incidents are drawn and empty dates are sent to the query.
        /// </summary>
        private bool bFirstTime = true, bConFiltros = true;
        private Clases.Cls_StrCodigo_Descripcion oPlan, oCapitulo;
        private string sTipoCap;
        /// <summary>
        /// Set while a back press is being handled, so that further presses within
        /// Variables.TiempoFlagBotonAtras milliseconds are swallowed.
        /// </summary>
        private bool FlagSalir;
        /// <summary>
        /// Replaced by a new grid on every PintaComponents call.
        /// </summary>
        private Grid grdTareas;

        public ConsultaIncidenciasReg(Clases.Cls_StrCodigo_Descripcion Plan, Clases.Cls_StrCodigo_Descripcion Capitulo, string sTipoCap)
        {
            oPlan = Plan;
            oCapitulo = Capitulo;
            this.sTipoCap = sTipoCap;
            // InitializeComponent must run before Inicialitza, which reads and writes the XAML
            // controls.
            InitializeComponent();
            Inicialitza();
        }
        public ConsultaIncidenciasReg(Clases.Cls_StrCodigo_Descripcion Plan, Clases.Cls_StrCodigo_Descripcion Capitulo, string sTipoCap, bool conFiltros)
        {
            oPlan = Plan;
            oCapitulo = Capitulo;
            this.sTipoCap = sTipoCap;
            this.bConFiltros = conFiltros;
            InitializeComponent();
            Inicialitza();
        }
        
        #region Métodos Programador
        private void Inicialitza()
        {
            Clases.Variables.bPuedoPasarONOFF = false;
            NavigationPage.SetHasNavigationBar(this, false);
            // ClassId holds the code and Text the description, so the label carries both values.
            lblPlan.ClassId = oPlan.Codigo; lblPlan.Text = oPlan.Descripcion; lblPlan.FontSize = (Clases.Variables.FontSizeGrid + 1);
            lblCap.ClassId = oCapitulo.Codigo; lblCap.Text = oCapitulo.Descripcion; lblCap.FontSize = (Clases.Variables.FontSizeGrid);
            lblIncidencias.FontSize = (Clases.Variables.FontSizeGrid);
            lblAbiertas.FontSize = (Clases.Variables.FontSizeGrid); lblCerradas.FontSize = (Clases.Variables.FontSizeGrid);
            datepickerFechaIni.FontSize = (Clases.Variables.FontSizeGrid); datepickerFechaFin.FontSize = (Clases.Variables.FontSizeGrid);
            if (bConFiltros)
            {
                switchAbiertas.IsToggled = true;
                switchCerradas.IsToggled = true;
                stackOpciones.IsVisible = true;
            }
            else
            {
                // Without filters only open incidents are shown, and the switches stay hidden.
                switchAbiertas.IsToggled = true;
                switchCerradas.IsToggled = false;
                stackOpciones.IsVisible = false;
            }

            if (Device.RuntimePlatform == "iOS") { stackBotones.Margin = new Thickness(0, 0, 0, 5); }

            // Moves the start date one month back, then bounds each picker by the other so start
            // stays at least a day before end. Example: end 15 Mar and start 15 Feb give a start
            // maximum of 14 Mar and an end minimum of 16 Feb. Any exception from these assignments
            // is ignored.
            try
            {
                datepickerFechaIni.Date = datepickerFechaIni.Date.AddMonths(-1);
                datepickerFechaIni.MaximumDate = datepickerFechaFin.Date.AddDays(-1);
                datepickerFechaFin.MinimumDate = datepickerFechaIni.Date.AddDays(1);
            }
            catch (System.Exception) { }

            // The tablet layout is applied before the first load so the rows draw into the final
            // layout.
            if (Device.Idiom != TargetIdiom.Phone)//Tablet
            {
                CargaTablet();
            }
            // CargaGrid is async void, so Inicialitza returns before the data has arrived.
            CargaGrid();
        }
        private void CargaTablet()
        {
            this.stackOpciones.Orientation = StackOrientation.Horizontal;
            this.lblIncidencias.Margin = new Thickness(0, 0, 30, 0);
            this.lblAbiertas.Margin = new Thickness(30, 0, 0, 0);
            this.lblCerradas.Margin = new Thickness(20, 0, 0, 0);
            this.datepickerFechaIni.WidthRequest = 115;
            this.datepickerFechaFin.WidthRequest = 115;
        }
        /// <summary>
        /// Chooses the action from the ClassId of the tapped Frame or StackLayout; any other sender
        /// leaves sCodi empty and nothing happens.
        /// </summary>
        private void Evento_Pulsar(object sender, EventArgs e)
        {
            string sCodi = "";
            if (sender.GetType() == typeof(Frame))
            {
                sCodi = ((Frame)sender).ClassId;
            }
            else if (sender.GetType() == typeof(StackLayout))
            {
                sCodi = ((StackLayout)sender).ClassId;
            }

            if (sCodi == "datapickerFechaIni")
            {
                this.datepickerFechaIni.Focus();
            }
            else if (sCodi == "datapickerFechaFin")
            {
                this.datepickerFechaFin.Focus();
            }
            else if (sCodi == "StackVolver" || sCodi == "stackTitulo")
            {
                Navigation.PopAsync();
            }
        }
        /// <summary>
        /// Handles taps on a row's icon or text. ClassId has the form "index;column" from
        /// InsertaFila, where index is the position in the full ListaIncidencias rather than the
        /// visible row. Example: "3;1" opens list item 3 even when earlier items are filtered out.
        /// </summary>
        private async void Evento_PulsarGrid(object sender, EventArgs e)
        {
            #region Comentario
            string sCodi = "";
            if (sender.GetType() == typeof(Label))
            {
                sCodi = ((Label)sender).ClassId;
            }
            else if (sender.GetType() == typeof(Image))
            {
                sCodi = ((Image)sender).ClassId;
            }

            int fila = int.Parse(sCodi.Split(';')[0]);
            int columna = int.Parse(sCodi.Split(';')[1]);

            if (columna == 0 || columna == 1)
            {
                modalCargando.Text = Utils.Mensaje("T_AbrirIncidencia");
                modalCargando.IsVisible = true;
                // The loading overlay stays visible until the detail page has been pushed.
                await Navigation.PushAsync(new VisualitzaIncidencia(oPlan, oCapitulo, sTipoCap,
                    Variables.ConIncRetorno.ListaIncidencias[fila]));
                modalCargando.IsVisible = false;
            }
            #endregion
        }
        /// <summary>
        /// Reloads from the server with the new range, then recomputes both bounds from the dates
        /// just chosen.
        /// </summary>
        private void Evento_CambioFecha(object sender, EventArgs e)
        {
            if (!bFirstTime)
            {
                CargaGrid();
                this.datepickerFechaIni.MaximumDate = datepickerFechaFin.Date.AddDays(-1);
                this.datepickerFechaFin.MinimumDate = datepickerFechaIni.Date.AddDays(1);
            }
        }
        /// <summary>
        /// A switch change only redraws from the list already loaded; no new query is made.
        /// </summary>
        private void Evento_CambioSwitch(object sender, EventArgs e)
        {
            if (!bFirstTime)
            {
                PintaComponents();
            }
        }
        /// <summary>
        /// With filters the dates are sent as dd/MM/yyyy strings; without filters both are empty.
        /// If the query returns false the existing grid is left in place, and the overlay is hidden
        /// in either case.
        /// </summary>
        private async void CargaGrid()
        {
            this.modalCargando.IsVisible = true;
            string sFechaIni = "";
            string sFechaFin = "";
            if (this.bConFiltros)
            {
                sFechaIni = datepickerFechaIni.Date.ToString("dd/MM/yyyy");
                sFechaFin = datepickerFechaFin.Date.ToString("dd/MM/yyyy");
            }

            if (await Utils.CargaConsultaIncidenciasPeriodo(oPlan.Codigo, oCapitulo.Codigo, sFechaIni, sFechaFin))
            {
                PintaComponents();
            }
            
            this.modalCargando.IsVisible = false;
        }
        /// <summary>
        /// Works in two passes over the shared list. The first adds a 65-unit row and a 1-unit
        /// separator row for each incident that passes the switches; the second fills those rows.
        /// Example: 3 items of which 2 match give 4 row definitions.
        /// </summary>
        private void PintaComponents()
        {
            #region codi
            this.ScrollGrid.Content = null;
            CreaGrid();
            // The static counters are reset here because InsertaFila uses them for grid row and
            // list index.
            iNumFila = 0; iCount = 0;
            bool bAbiertas = this.switchAbiertas.IsToggled;
            bool bCerradas = this.switchCerradas.IsToggled;
            // With a null list an empty grid is still attached to the scroll view.
            if (Variables.ConIncRetorno.ListaIncidencias != null)
            {
                foreach (Clases.Cls_ConsultaIncidencia oIncidencia in Variables.ConIncRetorno.ListaIncidencias)
                {
                    if ((oIncidencia.sii_estat == "O" && bAbiertas) || (oIncidencia.sii_estat == "T" && bCerradas))
                    {
                        grdTareas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(65) });
                        grdTareas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                    }
                }

                foreach (Clases.Cls_ConsultaIncidencia oIncidencia in Variables.ConIncRetorno.ListaIncidencias)
                {
                    if ((oIncidencia.sii_estat == "O" && bAbiertas) || (oIncidencia.sii_estat == "T" && bCerradas))
                    {
                        this.InsertaFila(oIncidencia.Inc_Fecha + " " + oIncidencia.Inc_Procedencia, oIncidencia.sii_estat == "O");
                    }
                    // iCount advances for every item, including skipped ones, so it always equals
                    // the item's list index.
                    iCount++;
                }
            }
            ScrollGrid.Content = grdTareas;
            this.modalCargando.IsVisible = false;
            // From here on, date and switch changes trigger reloads or redraws.
            bFirstTime = false;
            #endregion
        }
        /// <summary>
        /// Two columns: a fixed 50-unit column for the status icon and a star column for the text.
        /// </summary>
        private void CreaGrid()
        {
            #region codi
            this.grdTareas = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(15, 0, 15, 0)
            };
            this.grdTareas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
            this.grdTareas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
            #endregion
        }
        /// <summary>
        /// The first appearance only clears bFirstTime, because Inicialitza has already loaded.
        /// Later appearances, such as returning from the detail page, reload the data unless the
        /// help menu flag is set, in which case the flag is cleared instead.
        /// </summary>
        protected override void OnAppearing()
        {
            #region codi
            base.OnAppearing();
            if (bFirstTime)
            {
                bFirstTime = false;
            }
            else
            {
                if (Variables.bMenuUsuAyudaAbierto)
                {
                    //Se esta cargando el menu
                    Variables.bMenuUsuAyudaAbierto = false;
                }
                else
                {
                    CargaGrid();
                }
            }
            #endregion
        }
        #endregion
        
        #region Métodos Genéricos
        /// <summary>
        /// Each incident takes two grid rows: icon and text in row iNumFila, then a separator in
        /// the next row, matching the pair of rows added in PintaComponents. A pencil icon marks an
        /// open incident and a padlock any other state.
        /// </summary>
        private void InsertaFila(string sDesc, bool bAbierta)
        {
            #region Comentario
            string sIcono = "";
            if (bAbierta)
            {
                sIcono = "icono_lapiz.png";
            }
            else
            {
                sIcono = "icono_candado.png";
            }
            this.grdTareas.Children.Add(CreaImatge(iCount.ToString() + ";0", sIcono, Evento_PulsarGrid, true, 20, 20), 0, iNumFila);
            this.grdTareas.Children.Add(CreaLabel(iCount.ToString() + ";1", sDesc, Color.Black, TextAlignment.Start, Evento_PulsarGrid), 1, iNumFila);
            iNumFila++;
            // The span arguments run from column 0 up to 2 and from iNumFila to iNumFila + 1, so
            // the separator covers both columns of a single row.
            this.grdTareas.Children.Add(Utils.CreaFrameSeparador(1, System.Drawing.Color.LightGray), 0, 2, iNumFila, iNumFila + 1);
            iNumFila++;
            #endregion
        }
        /// <summary>
        /// A tap handler is attached only when EventoPulsar is not null; long text is cut at three
        /// lines with tail truncation.
        /// </summary>
        private Label CreaLabel(string codigo, string textoDesc, Color colorTexto, TextAlignment centradoTexto, EventHandler EventoPulsar)
        {
            #region Comentario
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            Label lbl = new Label
            {
                ClassId = codigo,
                Text = textoDesc,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(0, 0, 0, 0),
                FontSize = Variables.FontSizeGrid,
                HorizontalTextAlignment = centradoTexto,
                TextColor = colorTexto,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 3
            };
            if (EventoPulsar != null)
            {
                tapGestureRecognizer.Tapped += EventoPulsar;
                lbl.GestureRecognizers.Add(tapGestureRecognizer);
            }
            return lbl;
            #endregion
        }
        /// <summary>
        /// Builds a fixed-size image and attaches a tap handler only when EventoPulsar is not null,
        /// as CreaLabel does.
        /// </summary>
        private Image CreaImatge(string sCodi, string sSource, EventHandler EventoPulsar, bool visible, int iAlto, int iAncho)
        {
            #region Comentario
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            var image = new Image
            {
                ClassId = sCodi,
                Source = sSource,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = visible,
                BackgroundColor = Color.White,
                HeightRequest = iAlto,
                WidthRequest = iAncho
            };
            if (EventoPulsar != null)
            {
                tapGestureRecognizer.Tapped += EventoPulsar;
                image.GestureRecognizers.Add(tapGestureRecognizer);
            }
            return image;
            #endregion
        }
        /// <summary>
        /// The first press runs the default back handling and starts a one-shot timer, whose false
        /// return stops it repeating, to clear FlagSalir. Presses that arrive while the flag is set
        /// return true and are consumed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            #region Comentario
            if (!(FlagSalir))
            {
                FlagSalir = true;
                Device.StartTimer(TimeSpan.FromMilliseconds(Variables.TiempoFlagBotonAtras),
                                () =>
                                {
                                    this.FlagSalir = false;
                                    return false;
                                });
                return base.OnBackButtonPressed();
            }
            else
            {
                return true;
            }
            #endregion
        }

        #endregion


    }
}
