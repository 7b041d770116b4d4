/*
 * Shows the "HOY" plan list as a tappable grid and opens a plan's chapters when a row is tapped.
 * The constructor either warns that the offline day has changed or calls CargaGrid. CargaGrid
 * fills Variables.lTareasPlanes through Utils.CargaPlanes and builds two grid rows per plan: the
 * plan text, then a separator. Each tappable view carries the plan's list index in its ClassId,
 * and Evento_Pulsar_Grid reads that index back to choose the plan. OnAppearing reloads the grid on
 * later appearances, and OnBackButtonPressed ignores repeated back presses for a short time.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using APP_MivaRia.Clases;
using APP_MivaRia.UserControls;

namespace APP_MivaRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanesHoy : ContentPage
    {
        /// <summary>
        /// Lets OnAppearing skip the page's first appearance, because the constructor has already
        /// started loading the grid.
        /// </summary>
        private bool firstTime = true;
        /// <summary>
        /// iNumFila is the next free grid row and iCount is the index of the plan in
        /// Variables.lTareasPlanes. CargaGrid resets both, and InsertaFila advances them.
        /// </summary>
        int iNumFila;
        int iCount;
        /// <summary>
        /// Stays true while the back-button timer is running, so further presses in that time are
        /// swallowed.
        /// </summary>
        bool FlagSalir;

        public PlanesHoy()
        {
            InitializeComponent();

            Inicitalitza();
        }

        private async void Inicitalitza()
        {
            Variables.bPuedoPasarONOFF = true;

            NavigationPage.SetHasNavigationBar(this, false);

            // eventos menu superior 
            Variables.bPuedoPasarONOFF = true;

            // CargaGrid passes this value to Utils.CargaPlanes when it loads the plans.
            MenuPestanas.OpcionMenu = "HOY";
            MenuPestanas.Nav = Navigation;
            MenuPestanas.ModalCargando = modalCargando;

            DateTime ahora = DateTime.Now;
            DateTime fConexion;
            try
            {
                // If dataConexio does not match Variables.formatofechahora, fConexion falls back
                // to now, so the day check below is false and the grid loads.
                fConexion = DateTime.ParseExact(Variables.cUsuario.dataConexio, Variables.formatofechahora, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                fConexion = DateTime.Now;
            }

			// Only the calendar dates are compared. For example, an offline connection at 23:50
			// yesterday and a current time of 00:10 today raise the alert, and the grid is not
			// loaded.
			if (Variables.Conexion == E_Conexion.OFFLINE && ahora.Date > fConexion.Date)
			{
				await Application.Current.MainPage.DisplayAlert(Utils.Mensaje("Audt_T_Atencion"), Utils.Mensaje("E_CanviDiaOFFLINE"), Utils.Mensaje("T_OK"));
			}
			else
            { // cargo los planes de trabajo
                CargaGrid();
            }
        }

        //=======================================================================================================
        private async void Evento_Pulsar_Grid(object sender, EventArgs e)
        {
            // obtengo la fila
            string celda = "-1";
            if (sender.GetType() == typeof(Label))
            {
                celda = ((Label)sender).ClassId;
            }
            else if (sender.GetType() == typeof(StackLayout))
            {
                celda = ((StackLayout)sender).ClassId;
            }
            // ClassId has the form "planIndex;column". For example, "3;2" gives iFila 3, which is
            // the index into Variables.lTareasPlanes and not the grid row; that plan sits on grid
            // row 6.
            int iFila = int.Parse(celda.Split(';')[0]);
            int iCol = int.Parse(celda.Split(';')[1]); 
            //--------------------------------------------
            //                PlanesActi
            //--------------------------------------------

            modalCargando.IsVisible = true;
            Cls_StrCodigo_Descripcion Plan = new Cls_StrCodigo_Descripcion { Codigo = Variables.lTareasPlanes[iFila].Pla_Cod, Descripcion = Variables.lTareasPlanes[iFila].Pla_Desc };

            // The loading overlay stays visible until the push completes, and it is hidden again
            // afterwards.
            await Navigation.PushAsync(new CapitulosHoy(Plan));
            modalCargando.IsVisible = false;
        }

       private async void CargaGrid()
        {
            modalCargando.IsVisible = true;

            // elimino toda la grid
            grdTareas.Children.Clear();
            // Rows, children and both counters are cleared so that each reload rebuilds the grid
            // from row 0 and ClassId indexes start again at 0.
            grdTareas.RowDefinitions.Clear();
            iNumFila = 0;
            iCount = 0; 

            // Both loops below read Variables.lTareasPlanes as it stands after this call. A false
            // result only shows an error and leaves the grid empty.
            if (await Utils.CargaPlanes(MenuPestanas.OpcionMenu, false))
            {
                foreach ( Cls_TareasPlanes linea in Variables.lTareasPlanes)
                {
                    // Each plan gets a 50-unit content row and a 1-unit separator row, so three
                    // plans produce rows 0 to 5.
                    grdTareas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                    grdTareas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                }

                foreach (Cls_TareasPlanes linea in Variables.lTareasPlanes)
                {
                    InsertaFila(linea.Pla_Cod, linea.Pla_Desc, linea.NumItems, linea.NumIncidencias);
                }
                ScrollGrid.HeightRequest = grdTareas.Height;
            } else
            {
                Utils.GestionaError(Utils.Mensaje("E_ErrorDatosWs"));
            }

            modalCargando.IsVisible = false;
        }

        private void InsertaFila(string sCodi, string sDesc, string sNumReg, string sNumInc)
        {
            // For example, with iCount 2 and iNumFila 4, the label "2;0" fills column 0 of row 4.
            // The stack "2;2" spans columns 1 and 2 of row 4, and the separator spans columns 0 to
            // 2 of row 5. Afterwards iNumFila is 6 and iCount is 3.
            grdTareas.Children.Add(CreaLabel(iCount.ToString() + ";0", sDesc, Color.Black, TextAlignment.Start, FontAttributes.None), 0, 1, iNumFila, iNumFila + 1);
            grdTareas.Children.Add(CreaStackDesc(iCount.ToString() + ";2", sNumReg, sNumInc), 1, 3, iNumFila, iNumFila + 1);

            iNumFila = iNumFila + 1;
            grdTareas.Children.Add(Utils.CreaFrameSeparador(1, Color.LightGray), 0, 3, iNumFila, iNumFila + 1);
            iNumFila = iNumFila + 1;
            iCount = iCount + 1;
        }

        private Label CreaLabel(string codigo, string textoDesc, Color colorTexto, TextAlignment centradoTexto, FontAttributes tipoFuente)
        {
            TapGestureRecognizer GestureRecognizer = new TapGestureRecognizer();
            GestureRecognizer.Tapped += Evento_Pulsar_Grid;

            Label oLabel = new Label
            {
                Text = textoDesc,
                ClassId = codigo,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(0, 0, 0, 0),
                FontSize = Variables.FontSizeGrid,
                HorizontalTextAlignment = centradoTexto,
                TextColor = colorTexto,
                FontAttributes = tipoFuente,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2
            };
            // A description of "-" produces a label that does not respond to taps.
            if (textoDesc != "-")
            {
                oLabel.GestureRecognizers.Add(GestureRecognizer);
            }

            return oLabel;
        }

        private StackLayout CreaStackDesc(string codigo, string sNumReg, string sNumInc)
        {
            TapGestureRecognizer GestureRecognizer = new TapGestureRecognizer();
            GestureRecognizer.Tapped += Evento_Pulsar_Grid;

            StackLayout oStack = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill, Spacing = 0, ClassId= codigo };
            // An empty expanding layout takes the free space, pushing the count labels to the
            // right end.
            oStack.Children.Add(new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand });

            // sNumReg and sNumInc are parsed as integers, and a count of 0 hides its label. Reg
            // "5" with inc "2" shows "5 | " followed by a red "2". Reg "5" with inc "0" shows only
            // "5", and reg "0" with inc "2" shows only "2".
            if (int.Parse(sNumReg) != 0)
            {
                Label oLabelReg = new Label
                {
                    Text = sNumReg,
                    ClassId = codigo,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.End,
                    Padding = new Thickness(0, 0, 0, 0),
                    FontSize = Variables.FontSizeGrid,
                    HorizontalTextAlignment = TextAlignment.End,
                    TextColor = Color.DarkGray,
                    FontAttributes = FontAttributes.Bold,
                    MaxLines = 1
                };

                if (int.Parse(sNumInc) != 0)
                {
                    oLabelReg.Text = oLabelReg.Text + " | "; ;
                }

                oStack.Children.Add(oLabelReg);
            }

            if (int.Parse(sNumInc) != 0)
            {
                Label oLabelInc = new Label
                {
                    Text = sNumInc,
                    ClassId = codigo,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.End,
                    Padding = new Thickness(0, 0, 0, 0),
                    Margin = new Thickness(0, 0, 0, 0),
                    FontSize = Variables.FontSizeGrid,
                    HorizontalTextAlignment = TextAlignment.End,
                    TextColor = Color.FromHex("#FF9393"), // Rojo
                    FontAttributes = FontAttributes.Bold,
                    MaxLines = 1

                };
                oStack.Children.Add(oLabelInc);
            }

            // The tap recognizer is on the whole stack, so a tap anywhere in it reaches
            // Evento_Pulsar_Grid with the stack as sender.
            oStack.GestureRecognizers.Add(GestureRecognizer);
            return oStack;
        }

        protected override void OnAppearing()
		{
			base.OnAppearing();
			// Later appearances, such as a return from CapitulosHoy, reload the grid so its counts
			// are refreshed.
			if (firstTime)
			{
 				firstTime = !firstTime;
				return;
			}
 			// After the user help menu closes, one reload is skipped and the flag is cleared.
 			if (Variables.bMenuUsuAyudaAbierto)
			{
                Variables.bMenuUsuAyudaAbierto = false;
                return;
			}
			CargaGrid();
		}

        protected override bool OnBackButtonPressed()
        {
            // ========================================================================
            // Evitar doble pulsación del boton de Android
            // ========================================================================
            if (!FlagSalir)
            {
                FlagSalir = true;
                // The callback returns false, so it runs once and clears FlagSalir after
                // Variables.TiempoFlagBotonAtras milliseconds. Until then, presses return true and
                // are consumed without navigating.
                Device.StartTimer(TimeSpan.FromMilliseconds(Variables.TiempoFlagBotonAtras), () =>
                {
                    FlagSalir = false;
                    return false;
                });

                return base.OnBackButtonPressed();
            }
            // ------------------------------------------
            return true;
        }
    }
}
