/*
 * Lists the documentation plans as tappable rows in a grid and opens the chapter page for the
 * tapped plan. CargaGrid asks Utils.CargaDocPlanes for the data, reads
 * Variables.lDocumentacionPlanes and builds two grid rows per plan. Each label's ClassId carries
 * the plan's index in that list, which the tap handler parses back. The grid is rebuilt when the
 * page reappears, except on its first appearance and after the help menu closes.
 */
using APP_MivaRia.Clases;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanesDoc : ContentPage
    {
        /// <summary>
        /// Next free grid row, advanced by two per plan: a label row plus a separator row.
        /// </summary>
        int iNumFila;
        int iCount;

        /// <summary>
        /// Skips the reload on the first OnAppearing, since the constructor has already loaded the
        /// grid.
        /// </summary>
        bool firstTime = true;

        bool FlagSalir;

        public PlanesDoc()
        {
            InitializeComponent();

            Inicitalitza();
        }

        private void Inicitalitza()
        {
            Variables.bPuedoPasarONOFF = true;
            NavigationPage.SetHasNavigationBar(this, false);
            // Shares this page's navigation and loading overlay with the tab menu, which is told
            // that the documentation option is active.
            MenuPestanas.OpcionMenu = "DOCUMENTACION";
            MenuPestanas.Nav = Navigation;
            MenuPestanas.ModalCargando = modalCargando;

            CargaGrid();
        }

        private async void Evento_Pulsar_Grid(System.Object sender, System.EventArgs e)
        {
            string sClassId = "-1";
            if (sender.GetType() == typeof(Label))
            {
                sClassId = ((Label)sender).ClassId;
            }
            else if (sender.GetType() == typeof(StackLayout))
            {
                sClassId = ((StackLayout)sender).ClassId;
            }

            //Obtengo la posicion del ClassIf (es posicion de la lista de Planes) y del VisibleElement
            int iPosicion_Plan = int.Parse(sClassId.Split(';')[0]);
            // ClassId has the form "index;0", for example "2;0" for the third plan, whose first
            // part indexes the plan list.
            int iElementoResumen = int.Parse(sClassId.Split(';')[1]);

            modalCargando.IsVisible = true;
            await Navigation.PushAsync(new APP_MivaRia.CapitulosDoc(Variables.lDocumentacionPlanes[iPosicion_Plan]));
            modalCargando.IsVisible = false;
            
        }

        private async void CargaGrid()
        {
            modalCargando.IsVisible = true;
            // Clearing children and rows first lets a reload replace the previous rows instead of
            // appending to them.
            grdTareas.Children.Clear();
            grdTareas.RowDefinitions.Clear();

            iNumFila = 0;
            iCount = 0;

            if (await Utils.CargaDocPlanes())
            {
                foreach (Cls_Planes_Doc Plan in Variables.lDocumentacionPlanes)
                {
                    // A 50-unit row for the label and a 1-unit row for the separator; with three
                    // plans this makes six rows, 0 to 5.
                    grdTareas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                    grdTareas.RowDefinitions.Add(new RowDefinition { Height = 1 });
                }

                foreach (Cls_Planes_Doc Plan in Variables.lDocumentacionPlanes)
                {
                    InsertaFila(Plan.Descripcion);
                }

                ScrollGrid.HeightRequest = grdTareas.Height;
            }
            else
            {
                Utils.GestionaError(Utils.Mensaje("E_ErrorDatosWs"));
            }

            modalCargando.IsVisible = false;
        }

        private void InsertaFila(string sDesc)
        {
            // Spans columns 0 to 2. For the third plan iCount is 2 and iNumFila is 4, giving row 4
            // and ClassId "2;0", with the separator going into row 5.
            grdTareas.Children.Add(CreaLabel(iCount.ToString() + ";" + 0, sDesc, Color.Black, TextAlignment.Start, FontAttributes.None), 0, 3, iNumFila, iNumFila + 1);
            iNumFila = iNumFila + 1;

            grdTareas.Children.Add(Utils.CreaFrameSeparador(1, Color.LightGray), 0, 3, iNumFila, iNumFila + 1);

            iNumFila = iNumFila + 1;
            iCount = iCount + 1;
        }

        private Label CreaLabel(string codigo, string textoDesc, Color colorTexto, TextAlignment centradoTexto, FontAttributes tipoFuente)
        {
            TapGestureRecognizer tapGestureLabel = new TapGestureRecognizer();//GESTIONA COMO RECONEIXER EL TAP AL LABEL
            tapGestureLabel.Tapped += Evento_Pulsar_Grid;

            Label lb_Temp = new Label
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
            //Si la descripcion es "-" no se puede pulsar
            if (textoDesc != "-")
            {
                lb_Temp.GestureRecognizers.Add(tapGestureLabel);
            }
           

            return lb_Temp;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (firstTime)
            {
                firstTime = !firstTime;
            }
            else
            {
                // Returning from the help menu only clears the flag and keeps the current grid;
                // any other return reloads it.
                if (Variables.bMenuUsuAyudaAbierto)
                {
                    Variables.bMenuUsuAyudaAbierto = false;
                }
                else
                {
                    CargaGrid();
                }
            }
        }
        protected override bool OnBackButtonPressed()
        {
            if (!FlagSalir)
            {
                FlagSalir = true;
                // The timer runs once, since its callback returns false, and reopens the window
                // after Variables.TiempoFlagBotonAtras milliseconds.
                Device.StartTimer(TimeSpan.FromMilliseconds(Variables.TiempoFlagBotonAtras), () =>
                {
                    FlagSalir = false;
                    return false;
                });
                return base.OnBackButtonPressed();
            }
            // Returning true marks the press as handled, so a repeat press inside the window does
            // not navigate back.
            return true;
        }
    }
}
