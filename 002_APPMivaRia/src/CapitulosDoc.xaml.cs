/*
 * Shows the chapters of a documentation plan as a tappable list and opens the chosen chapter's
 * items page. The constructor stores the plan and builds the grid. CargaGrid has Utils load the
 * chapters for the plan code into the shared Variables.lDocumentacionCapitulos list, then adds a
 * label row and a separator row for each chapter. Each label's ClassId holds "index;0", which the
 * tap handler splits to find the chapter in that same shared list. On later appearances the grid
 * is reloaded, and repeated back presses within a timed window are ignored.
 */
using System;
using Xamarin.Forms;
using APP_MivaRia.Clases;

namespace APP_MivaRia
{
    public partial class CapitulosDoc : ContentPage
    {
        /// <summary>
        /// The constructor already loads the grid, so the first OnAppearing uses this flag to skip
        /// a second load.
        /// </summary>
        bool firstTime = true;
        /// <summary>
        /// Next free grid row. It advances by two per chapter and is reset at the start of each
        /// load.
        /// </summary>
        private int iNumFila = 0;
        /// <summary>
        /// Chapter index written into each label's ClassId. It must match the chapter's position in
        /// Variables.lDocumentacionCapitulos for taps to open the right chapter.
        /// </summary>
        private int iCount = 0;
        private Cls_Planes_Doc oPlan;

        /// <summary>
        /// Stays true during the timed window after a back press that was let through.
        /// </summary>
        bool FlagSalir; //P-29872:Control BackButton

        public CapitulosDoc(Cls_Planes_Doc tmpPlan)
        {
            InitializeComponent();
            oPlan = tmpPlan;
            Inicitalitza();

        }

        #region Inicializaciones

        private void Inicitalitza()
        {
            //P-28960:Permitir pasar página menú
            Variables.bPuedoPasarONOFF = true;

            NavigationPage.SetHasNavigationBar(this, false);
            MenuPestanas.Nav = Navigation;
            MenuPestanas.ModalCargando = modalCargando;
            MenuPestanas.OpcionMenu = "DOCUMENTACION";

            //Identificam el projecte
            lblTituloPlan.Text = oPlan.Descripcion;
            lblTituloPlan.FontSize = Variables.FontSizeGrid + 1;
            CargaGrid(); 
        }

        #endregion

        #region Eventos

        /// <summary>
        /// Only a StackLayout whose ClassId is "stackTituloPlan" closes the page. Any other sender
        /// leaves control empty, so nothing happens.
        /// </summary>
        private async void Evento_Pulsar(object sender, EventArgs e)
        {
            string control = "";
            if (sender.GetType() == typeof(StackLayout))
            {
                control = (sender as StackLayout).ClassId;
            }

            if (control == "stackTituloPlan")
            {
                await Navigation.PopAsync();
            }
        }

        private async void Evento_Pulsar_Grid(object sender, EventArgs e)
        {
            string control = "";
            if (sender.GetType() == typeof(Label))
            {
                control = (sender as Label).ClassId;
            }

            // For a ClassId of "3;0", tmpRow is 3 and iTipo is 0, so the chapter at list index 3
            // opens. This is the chapter index, not the grid row, which would be 6.
            int tmpRow = int.Parse(control.Split(';')[0]);
            int iTipo = int.Parse(control.Split(';')[1]);

                if (iTipo == 0)
                {
                    await Navigation.PushAsync(new ItemsDoc(oPlan, Variables.lDocumentacionCapitulos[tmpRow]));
                }
        }
        #endregion

        #region Función Carga Listado Capitulos/Items

        private async void CargaGrid()
        {
            modalCargando.IsVisible = true;
            grdTareas.Children.Clear();
            grdTareas.RowDefinitions.Clear();
            iNumFila = 0;
            iCount = 0;

            // If the load fails, an error is shown and the grid stays empty because it was cleared
            // above.
            if (await Utils.CargaDocCapitulos(oPlan.Codigo))
            {
                foreach (var item in Variables.lDocumentacionCapitulos)
                {
                    // Two rows are added per chapter: 50 units for the label and 1 unit for the
                    // separator. With 3 chapters this gives 6 rows, with labels at rows 0, 2 and
                    // 4.
                    grdTareas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                    grdTareas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                }

                foreach (Cls_Capitulo_Documentacion item in Variables.lDocumentacionCapitulos)
                {
                    InsertaFila(item.Cap_Desc);
                }
                ScrollGrid.HeightRequest = grdTareas.Height;
            }
            else
            {
                Utils.GestionaError(Utils.Mensaje("E_ErrorDatosWs"));
            }
            modalCargando.IsVisible = false;
        }
        #endregion

        #region Creación controles Grid y funciones auxiliares

        private void InsertaFila(string sDesc)
        {
            //******************* Capítulos/Items ********************
            grdTareas.Children.Add(CreaLabel(iCount + ";0", sDesc, System.Drawing.Color.Black, TextAlignment.Start, FontAttributes.None), 
                0, 3, iNumFila, iNumFila + 1);
            iNumFila++;

            grdTareas.Children.Add(Utils.CreaFrameSeparador(1, Color.LightGray), 0, 3, iNumFila, iNumFila + 1);
            iNumFila++;

            iCount++;
        }

        private Label CreaLabel(string codigo, string textoDesc, System.Drawing.Color colorTexto, TextAlignment centradoTexto, FontAttributes tipoFuente)
        {
            TapGestureRecognizer TGR_Label = new TapGestureRecognizer();
            TGR_Label.Tapped += new EventHandler(Evento_Pulsar_Grid);

            Label tmpLabel = new Label { Text = textoDesc };

            tmpLabel.ClassId = codigo;
            tmpLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            tmpLabel.VerticalOptions = LayoutOptions.FillAndExpand;
            tmpLabel.VerticalTextAlignment = TextAlignment.Center;
            tmpLabel.Padding = new Thickness(0, 0, 0, 0);
            tmpLabel.FontSize = Variables.FontSizeGrid;
            tmpLabel.HorizontalTextAlignment = centradoTexto;
            tmpLabel.TextColor = colorTexto;
            tmpLabel.FontAttributes = tipoFuente;
            tmpLabel.LineBreakMode = LineBreakMode.TailTruncation;
            tmpLabel.MaxLines = 2;

            // A description of "-" gets no tap recognizer, so that row cannot open an items page.
            if (textoDesc != "-")
            {
                tmpLabel.GestureRecognizers.Add(TGR_Label);
            }
            return tmpLabel;
        }

        #endregion

        #region Eventos PAGE

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (firstTime)
            {
                firstTime = !firstTime;
            }
            else
            {
                // Coming back from the open user help menu clears the flag instead of reloading
                // the grid. Any other return reloads the chapters.
                if (Variables.bMenuUsuAyudaAbierto)
                    Variables.bMenuUsuAyudaAbierto = false;
                else
                {
                    CargaGrid();
                }
            }
            //P-28960:Permitir pasar página menú
            Variables.bPuedoPasarONOFF = true;
        }

        //P-29872:Control BackButton
        protected override bool OnBackButtonPressed()
        {
            if (FlagSalir == false)
            {
                FlagSalir = true;
                // The callback returns false, so the timer runs once and clears the flag after
                // Variables.TiempoFlagBotonAtras milliseconds.
                Device.StartTimer(TimeSpan.FromMilliseconds(Variables.TiempoFlagBotonAtras), () =>
                {
                    FlagSalir = false;
                    return (false);
                });
                return base.OnBackButtonPressed();
            }
            else
            {
                //Nada porque es el flag de botón atrás pulsado
                return (true);
            }
        }

        #endregion
    }
}
