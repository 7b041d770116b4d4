/*
 * Shows, for the plan passed in, one tappable row per entry of the shared list
 * Clases.Variables.lConsultaIncidencias, and opens ConsultaIncidenciasReg for the entry that is
 * tapped. The constructor hands navigation and the loading overlay to the tab menu, then calls
 * CargaGrid. CargaGrid awaits Clases.Utils.CargaConsultaIncidencias and then reads the shared list
 * to build two grid rows per entry: a label and a separator. Each label's ClassId carries the
 * entry's list position, and the tap handler uses it to find the entry. OnAppearing reloads the
 * grid when the page is shown again, and OnBackButtonPressed ignores repeated back presses for a
 * short time.
 */
using System;
using Xamarin.Forms;
using Color = System.Drawing.Color;

namespace APP_MivaRia
{
    public partial class ConsultaIncidenciasCap : ContentPage
    {
        /// <summary>
        /// Next free grid row. Each entry takes two rows, so this is even between entries and half
        /// of it is the entry's position in the list.
        /// </summary>
        int iNumFila;
        Clases.Cls_StrCodigo_Descripcion oPlan;
        /// <summary>
        /// Set by the first back press and cleared by a one-shot timer; while it is set, further
        /// back presses are swallowed.
        /// </summary>
        bool FlagSalir = false;

        /// <summary>
        /// The constructor already loads the grid, so the first OnAppearing must not load it again.
        /// </summary>
        bool firstTime = true;

        public ConsultaIncidenciasCap(Clases.Cls_StrCodigo_Descripcion tmpPlan)
        {
            InitializeComponent();

            oPlan = tmpPlan;

            /*** Inicialitza les dades de la pantalla */
            Inicitalitza();
        }

        /********************************************************************************************************************************************************************
         * Pocedimiento que inicializa las variables y carga los datos
         ********************************************************************************************************************************************************************/
        private void Inicitalitza()
        {
            Clases.Variables.bPuedoPasarONOFF = true;

            NavigationPage.SetHasNavigationBar(this, false);

            /*** Paso las variables al Menu de pestañas */
            MenuPestanas.Nav = this.Navigation;
            MenuPestanas.ModalCargando = modalCargando;
            MenuPestanas.OpcionMenu = "INCIDENCIAS";

            lblTituloPlan.Text = oPlan.Descripcion;
            lblTituloPlan.FontSize = Clases.Variables.FontSizeGrid + 1;

            CargaGrid();
        }

        private async void Evento_Pulsar(object sender, EventArgs e)
        {
            string sTexto = "";
            // Only a StackLayout sender supplies a ClassId; any other sender leaves the text empty
            // and nothing happens.
            if (sender.GetType() == typeof(StackLayout))
            {
                sTexto = ((StackLayout)sender).ClassId;
            }

            if (sTexto == "stackTituloPlan")
            {
                await Navigation.PopAsync();
            }

        }

        private async void Evento_Pulsar_Grid(object sender, EventArgs e)
        {
            string sTexto = "";
            if (sender.GetType() == typeof(Label))
            {
                sTexto = ((Label)sender).ClassId;
            }

            // ClassId has the form "position;kind", built in InsertaFila. For example, the third
            // entry's label holds "2;0", which gives iPos 2 and iPuls 0.
            Int32 iPos = Int32.Parse(sTexto.Split(';')[0]);
            Int32 iPuls = Int32.Parse(sTexto.Split(';')[1]);

            switch (iPuls)
            {
                // InsertaFila only produces kind 0; kind 1 opens the same page.
                case 0:
                case 1:
                    modalCargando.IsVisible = true;
                    // iPos indexes the shared list, so it matches the tapped row only while that
                    // list still holds the entries the grid was built from.
                    Clases.Cls_StrCodigo_Descripcion oCur = new Clases.Cls_StrCodigo_Descripcion() { Codigo = Clases.Variables.lConsultaIncidencias[iPos].PlaCap_Cod, Descripcion = Clases.Variables.lConsultaIncidencias[iPos].PlaCap_Desc };

                    //Get the instance of destination Page
                    await Navigation.PushAsync(new ConsultaIncidenciasReg(oPlan, oCur, Clases.Variables.lConsultaIncidencias[iPos].Tipo_Cap));
                    // The overlay is hidden once the push has been awaited.
                    modalCargando.IsVisible = false;
                    break;
            }
        }

        /********************************************************************************************************************************************************************
        * Procedimiento que carga el grid con la consulta de incidencias del plan
        *********************************************************************************************************************************************************************/
        private async void CargaGrid()
        {
            modalCargando.IsVisible = true;

            // Clears both the children and the row definitions so a reload from OnAppearing does
            // not stack new rows under old ones.
            grdTareas.Children.Clear();
            grdTareas.RowDefinitions.Clear();

            /***  FILA DONDE SE INSERTAN LOS DATOS DE LA BD */
            iNumFila = 0;

            /***  OBTENENEMOS LA LISTA DE CONSULTA DE INCIDENCIAS */
            bool bRes = await Clases.Utils.CargaConsultaIncidencias(oPlan.Codigo);
            if (bRes)
            {
                foreach (Clases.Cls_ConsultaIncidencias cat in Clases.Variables.lConsultaIncidencias)
                {
                    // Two rows per entry, 50 units high for the label and 1 unit for the
                    // separator. For example, 3 entries give 6 row definitions.
                    grdTareas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                    grdTareas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                }

                foreach (Clases.Cls_ConsultaIncidencias cat in Clases.Variables.lConsultaIncidencias)
                {
                    InsertaFila(cat.PlaCap_Cod, cat.PlaCap_Desc, cat.NumIncidencias);
                }

                // Uses the grid's Height as laid out at this moment.
                ScrollGrid.HeightRequest = this.grdTareas.Height;
            }
            else
            {
                // On a failed load the grid stays empty and an error message is shown instead.
                Clases.Utils.GestionaError(Clases.Utils.Mensaje("E_ErrorDatosWs"));
            }

            modalCargando.IsVisible = false;
        }

        private void InsertaFila(string sCodi, string sDesc, string sNumInc)
        {
            // The label goes in column 0 at the current row. For the second entry iNumFila is 2,
            // so the ClassId is "1;0".
            grdTareas.Children.Add(CreaLabel(iNumFila / 2 + ";0", sDesc, Color.Black, TextAlignment.Start, FontAttributes.None), 0, iNumFila);
            iNumFila += 1;

            // The separator spans columns 0 to 2 and occupies only the single row after the label.
            grdTareas.Children.Add(Clases.Utils.CreaFrameSeparador(1, Color.LightGray), 0, 3, iNumFila, iNumFila + 1);
            iNumFila += 1;
        }

        private Label CreaLabel(string codigo, string textoDesc, Color colorTexto, TextAlignment centradoTexto, FontAttributes tipoFuente)
        {
            //Create the tap gesture
            var tap_Gesture = new TapGestureRecognizer();

            //Tell the gesture to call a method when it's tapped
            tap_Gesture.Tapped += Evento_Pulsar_Grid;

            Label lbl = new Label
            {
                Text = textoDesc,
                ClassId = codigo,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(0, 0, 0, 0),
                FontSize = Clases.Variables.FontSizeGrid,
                HorizontalTextAlignment = centradoTexto,
                TextColor = colorTexto,
                FontAttributes = tipoFuente
            };

            lbl.GestureRecognizers.Add(tap_Gesture);
            // Long descriptions are cut at the end after two lines, so they fit the fixed 50-unit
            // row.
            lbl.LineBreakMode = LineBreakMode.TailTruncation;
            lbl.MaxLines = 2;

            return lbl;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (firstTime)
                firstTime = !firstTime;
            else
            {
                // Returning from the user help menu only clears its flag; any other return reloads
                // the grid so the counts are refreshed.
                if (Clases.Variables.bMenuUsuAyudaAbierto)
                    Clases.Variables.bMenuUsuAyudaAbierto = false;
                else
                    CargaGrid();
            }

            Clases.Variables.bPuedoPasarONOFF = true;
        }

        protected override bool OnBackButtonPressed()
        {
            if (FlagSalir)
                return true;
            else
            {
                FlagSalir = true;

                // The callback returns false, so the timer fires once and then re-enables exiting.
                Device.StartTimer(TimeSpan.FromMilliseconds(Clases.Variables.TiempoFlagBotonAtras), () =>
                {
                    FlagSalir = false;
                    return false;
                });

                // The first press in a window falls through to the default back handling.
                return base.OnBackButtonPressed();
            }
        }
    }
}
