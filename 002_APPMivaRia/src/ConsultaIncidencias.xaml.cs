/*
 * Lists incident chapters as tappable rows in a grid and opens a detail page for the tapped
 * chapter. The constructor sets up the shared tab menu and fills the grid from
 * Variables.lConsultaIncidencias once Utils.CargaConsultaIncidencias reports success. Each item
 * takes two grid rows, a label and a one-unit separator. A tapped label's ClassId carries the
 * item's list index, which is used to build the chapter passed to ConsultaIncidenciasCap. Later
 * appearances reload the grid, and repeated back presses are debounced with a timer.
 */
#pragma warning disable CS0105
using APP_MivaRia.Clases;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsultaIncidencias : ContentPage
    {
        #region variables globales
        /// <summary>
        /// Skips the reload on the first OnAppearing, because the constructor has already loaded
        /// the grid.
        /// </summary>
        Boolean firstTime = true;
        /// <summary>
        /// Grid row cursor that advances by two per item, so even rows hold labels and odd rows
        /// hold separators.
        /// </summary>
        private int iNumFila;
        /// <summary>
        /// True while the back-press debounce window is open.
        /// </summary>
        bool FlagSalir = false;
        #endregion
        #region constructor

        public ConsultaIncidencias()
        {
            InitializeComponent();

            Inicialitza();
        }
        #endregion
        #region métodos
        private void Inicialitza()
        {
            // para poder realizar el primer ON/OFF
            Variables.bPuedoPasarONOFF = true;

            NavigationPage.SetHasNavigationBar(this, false);
            MenuPestanas.Nav = Navigation;
            MenuPestanas.ModalCargando = modalCargando;
            MenuPestanas.OpcionMenu = "INCIDENCIAS";

            CargaGrid();
        }
        private async void Evento_Pulsar_Grid(object sender, EventArgs e)
        {
            string codigo = "";

            if (sender.GetType() == typeof(Label))
                codigo = ((Label)(sender)).ClassId; //Nos viene de los gesture

            // ClassId has the form "index;column", for example "3;0" for the fourth item, and the
            // first part indexes Variables.lConsultaIncidencias.
            string sPos = codigo.Split(';')[0];
            int iNumFilaIncidencia = int.Parse(codigo.Split(';')[1]);

            int iPos = int.Parse(sPos);

            // The loading overlay stays visible until PushAsync completes.
            modalCargando.IsVisible = true;
            Clases.Cls_StrCodigo_Descripcion cap = new Cls_StrCodigo_Descripcion() { Codigo = Variables.lConsultaIncidencias[iPos].PlaCap_Cod, Descripcion = Variables.lConsultaIncidencias[iPos].PlaCap_Desc };

            await Navigation.PushAsync(new ConsultaIncidenciasCap(cap));
            modalCargando.IsVisible = false;
        }

        private async void CargaGrid()
        {
            modalCargando.IsVisible = true;

            // Clearing both the children and the row definitions keeps reloads from OnAppearing
            // from stacking duplicate rows.
            grdTareas.Children.Clear();
            grdTareas.RowDefinitions.Clear();

            iNumFila = 0;

            Boolean estado = await Clases.Utils.CargaConsultaIncidencias(null);

            if (estado) // obtenemos y buscamos los datos
            {
                // Adds two rows per item, 50 units for the label and 1 for the separator, so three
                // items give six row definitions.
                foreach (Clases.Cls_ConsultaIncidencias cat in Variables.lConsultaIncidencias)
                {
                    grdTareas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                    grdTareas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                }
                foreach (Clases.Cls_ConsultaIncidencias cat in Variables.lConsultaIncidencias)
                {
                    InsertaFila(cat.PlaCap_Cod, cat.PlaCap_Desc,cat.NumIncidencias);
                }
                ScrollGrid.HeightRequest = grdTareas.Height;
            }
            else
            {
                // When the load fails, the grid stays empty and the error message is reported.
                Clases.Utils.GestionaError(Clases.Utils.Mensaje("E_ErrorDatosWs"));
            }
            modalCargando.IsVisible = false;
        }

        private void InsertaFila(string sCodi, string sDesc, string sNumInc)
        {
            // iNumFila / 2 turns the grid row back into the item index, so the label placed at row
            // 4 gets ClassId "2;0".
            grdTareas.Children.Add(CreaLabel((iNumFila / 2).ToString() + ";0", sDesc, Color.Black, TextAlignment.Start, FontAttributes.None), 0, iNumFila);
            iNumFila++;

            // The separator spans columns 0 to 2 and occupies only the odd row that follows the
            // label.
            grdTareas.Children.Add(Utils.CreaFrameSeparador(1, Color.LightGray), 0, 2, iNumFila, iNumFila + 1);
            iNumFila++;
        }

        private Label CreaLabel(string codigo, string textoDesc, Color colorTexto, TextAlignment centradoTexto, FontAttributes tipoFuente)
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            // Each label gets its own recognizer, so a tap reaches Evento_Pulsar_Grid with that
            // label as the sender.
            tapGestureRecognizer.Tapped += Evento_Pulsar_Grid;
            Label oLabel = new Label { Text = textoDesc, ClassId = codigo, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

            oLabel.VerticalTextAlignment = TextAlignment.Center;
            oLabel.Padding = new Thickness(00, 0, 00, 00);
            oLabel.FontSize = Variables.FontSizeGrid;
            oLabel.HorizontalTextAlignment = centradoTexto;
            oLabel.TextColor = colorTexto;
            oLabel.FontAttributes = tipoFuente;

            oLabel.GestureRecognizers.Add(tapGestureRecognizer);

            // Long descriptions are cut after two lines with a trailing ellipsis.
            oLabel.LineBreakMode= LineBreakMode.TailTruncation;
            oLabel.MaxLines = 2;
            return oLabel;
        }
        #endregion

        #region Eventos Ciclo de vida de la página y control de la pula botón back
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (firstTime)
            {
                firstTime = !firstTime;
            }
            else
            {
                // Returning from the user or help menu only clears its flag, and any other return
                // reloads the grid from the service.
                if (Variables.bMenuUsuAyudaAbierto)
                    Variables.bMenuUsuAyudaAbierto = false;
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
                // The timer fires once after Variables.TiempoFlagBotonAtras milliseconds and
                // returns false to stop, which reopens the back button.
                Device.StartTimer(System.TimeSpan.FromMilliseconds(Variables.TiempoFlagBotonAtras), () =>
                {
                    FlagSalir = false;
                    return false;
                });

                return base.OnBackButtonPressed();
            }
            else
            {
                // Returning true consumes the press, so a second press inside the window does not
                // navigate.
                return true;
            }

        }
        #endregion
    }
}
