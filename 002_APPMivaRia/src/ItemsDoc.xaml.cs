using APP_MivaRia.Clases;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = System.Drawing.Color;

namespace APP_MivaRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsDoc : ContentPage
    {
        private int iNumFila;
        private int iCount;
        private Cls_Planes_Doc oPlan;
        private Cls_Capitulo_Documentacion oCapitulo;
        private bool FlagSalir;
        private bool firstTime = true;


        public ItemsDoc(Cls_Planes_Doc tmpPlan, Cls_Capitulo_Documentacion tmpCapitulo)
        {
            InitializeComponent();
            oPlan = tmpPlan;
            oCapitulo = tmpCapitulo;
            Inicitalitza();

        }

        /// <summary>
        /// Procediment que inicialitza les dades de la pantalla.
        /// </summary>
        private void Inicitalitza()
        {
            Variables.bPuedoPasarONOFF = false;
            NavigationPage.SetHasNavigationBar(this, false);

            // ClassId keeps the plan code next to the visible description, so the label carries
            // both.
            lblPlan.ClassId = oPlan.Codigo;
            lblPlan.Text = oPlan.Descripcion;
            lblPlan.FontSize = Variables.FontSizeGrid + 1;

            lblCap.ClassId = oCapitulo.Cap_Cod;
            lblCap.Text = oCapitulo.Cap_Desc;
            lblCap.FontSize = Variables.FontSizeGrid;

            if (Device.RuntimePlatform == Device.iOS)
            {
                stackBotones.Margin = new Thickness(0, 0, 0, 5);
            }

            CargaGrid();

        }

        /// <summary>
        /// Procediment que gestiona l'event de pulsar en algun stack.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Evento_Pulsar(object sender, EventArgs e)
        {
            //Obtenim tipus de control
            string cId = "";
            // Only tapped StackLayouts give a ClassId here. Any other sender leaves cId empty,
            // which matches neither id and does nothing.
            if (sender.GetType() == typeof(StackLayout))
            {
                cId = ((StackLayout)sender).ClassId;
            }

            if(cId == "stackTitulo" || cId == "StackVolver")
            {
                await Navigation.PopAsync();
            }

        }

        private async void Evento_Pulsar_Grid(object sender, EventArgs e)
        {
            //Obtenim tipus de control
            string cId = "";
            // Only labels built by CreaLabel carry a "row;column" ClassId. Any other sender leaves
            // cId empty, and int.Parse then throws.
            if (sender.GetType() == typeof(Label))
            {
                cId = ((Label)sender).ClassId;
            }

            //Obtenim codi de fila
            int codigofila = int.Parse(cId.Split(';')[0]); //De la fila
            int codigoCol = int.Parse(cId.Split(';')[1]); //De la columna

            // The header row is built while iCount is still -1, so its labels carry row -1 and
            // never open a link.
            if (codigofila != -1 && codigoCol >= 0 && codigoCol <= 1)
            {
                // The alert is awaited before the link opens. It only warns the user; it does not
                // stop the launch.
                if(Variables.Conexion == E_Conexion.OFFLINE)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Utils.Mensaje("I_ALERTA"), Utils.Mensaje("I_AvisoDocumentoOFFLINE"), Utils.Mensaje("T_OK"));
                }

                // ListaValores is one flat row-major list. The document link is the third value of
                // each record, and a record here is three values long. For row 2 the index is 2 +
                // 2*3 = 8.
                int iColDoc = 2;

                // codigofila is the iCount stored when the row was inserted. Data rows run 0, 1,
                // 2… in the same order as the records, so the index lines up with the list.
                await Launcher.OpenAsync(Variables.ItemsDocumentacion.ListaValores[iColDoc + (codigofila * (iColDoc + 1))].Valor);
            }

        }

        /// <summary>
        /// Procediment que carrega el contingut del grid.
        /// </summary>
        private async void CargaGrid()
        {
            //Abans de ficar res posem el modal per evitar que es pugui fer res
            modalCargando.IsVisible = true;

            // Clearing children and rows and resetting both counters lets a reload from
            // OnAppearing rebuild from scratch instead of appending.
            grdTareas.Children.Clear();
            grdTareas.RowDefinitions.Clear();
            iNumFila = 0;
            // iCount starts at -1 so the header row gets index -1 and the first document row gets
            // index 0.
            iCount = -1;
          
            //Carreguem els items de documentació del pla i capítol
            if (await Utils.CargaDocItems(oPlan.Codigo, oCapitulo.Cap_Cod))
            {
                string sQuestion = "";
                string sResposta = "";

                //Omplim els quadres de text.
                //Afegim les definicions de fila.
                grdTareas.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50) });
                //Afegim el separador
                grdTareas.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1) });
                // Each record takes one 50-unit text row and one 1-unit separator row, the same
                // pair InsertaFila fills. The pair added before the loop is for the header.
                for (int i = 0; i < Variables.ItemsDocumentacion.ListaValores.Count; i = i + Variables.ItemsDocumentacion.ListaCabeceras.Count)
                {
                    grdTareas.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50) });
                    //Afegim el separador
                    grdTareas.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1) });

                }
                //Afegim la primera fila
                sQuestion = Utils.Mensaje("T_ambit");
                sResposta = Utils.Mensaje("T_Documento");
                InsertaFila(sQuestion, sResposta, TextAlignment.Start, FontAttributes.Bold, 1);

                // The step is the header count, so each pass starts at the first value of a
                // record. The area is at offset 0 and the document at offset 1.
                for (int xTotalDoc = 0; xTotalDoc < Variables.ItemsDocumentacion.ListaValores.Count; xTotalDoc = xTotalDoc + Variables.ItemsDocumentacion.ListaCabeceras.Count)
                {
                    sQuestion = Variables.ItemsDocumentacion.ListaValores[xTotalDoc].Valor;
                    sResposta = Variables.ItemsDocumentacion.ListaValores[xTotalDoc + 1].Valor;

                    InsertaFila(sQuestion, sResposta, TextAlignment.Start);

                }




                // Each inserted row is 50 + 1 = 51 units tall, and iCount + 1 is the number of
                // rows including the header. Three documents give 51 * 4 = 204.
                ScrollGrid.HeightRequest = 51 * (iCount + 1);
            }
            else
            {
                Utils.GestionaError(Utils.Mensaje("E_ErrorDatosWs"));
            }

            // The loading modal is hidden on both paths, including after a failed load.
            modalCargando.IsVisible = false;


        }

        /// <summary>
        /// Each call uses two grid rows, text and then separator. It advances iNumFila by 2 and
        /// iCount by 1.
        /// </summary>
        private void InsertaFila(string sTitulo, string sDesc, TextAlignment txtAligment = TextAlignment.Start, FontAttributes AtributosFuente = FontAttributes.None, int TipusSeparador = 0)
        {
            grdTareas.Children.Add(CreaLabel($"{iCount.ToString()};0", sTitulo, Color.Black, txtAligment, AtributosFuente), 0, 1, iNumFila, iNumFila + 1);
            grdTareas.Children.Add(CreaLabel($"{iCount.ToString()};1", sDesc, Color.Black, txtAligment, AtributosFuente), 1, 3, iNumFila, iNumFila + 1);
            iNumFila = iNumFila + 1;
            if (TipusSeparador == 1)
            {
                // Type 1 draws the thicker black separator under the header. All other rows get a
                // thin light-gray line.
                grdTareas.Children.Add(Utils.CreaFrameSeparador(2, Color.Black), 0, 3, iNumFila, iNumFila + 1);
            }
            else
            {
                grdTareas.Children.Add(Utils.CreaFrameSeparador(1, Color.LightGray), 0, 3, iNumFila, iNumFila + 1);
            }
            iNumFila = iNumFila + 1;
            iCount = iCount + 1;

        }

        /// <summary>
        /// Creació del objecte Label.
        /// </summary>
        /// <param name="codigo">Codi del control</param>
        /// <param name="textoDesc">Text a mostrar</param>
        /// <returns></returns>
        private Label CreaLabel(string codigo, string textoDesc, Color colorTexto, TextAlignment centradoTexto, FontAttributes tipoFuente)
        {

            TapGestureRecognizer tapEvent = new TapGestureRecognizer();
            tapEvent.Tapped += Evento_Pulsar_Grid;

            Label lbl = new Label { Text = textoDesc };
            lbl.ClassId = codigo;
            lbl.HorizontalOptions = LayoutOptions.FillAndExpand;
            lbl.VerticalOptions = LayoutOptions.FillAndExpand;
            lbl.VerticalTextAlignment = TextAlignment.Center;
            lbl.Padding = new Thickness(0, 0, 0, 0);
            lbl.FontSize = Variables.FontSizeGrid;
            lbl.HorizontalTextAlignment = centradoTexto;
            lbl.TextColor = colorTexto;
            lbl.FontAttributes = tipoFuente;
            lbl.LineBreakMode = LineBreakMode.TailTruncation;
            lbl.MaxLines = 2;

            //Només afegim l'event si hi ha contingut.
            if (textoDesc != "-")
            {
                lbl.GestureRecognizers.Add(tapEvent);
            }

            return lbl;
        }

        /// <summary>
        /// Procediment que es crida al tornar a obrir una pàgina desde el cicle de vida de les pàgines.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            //La primera vegada no es recarrega, ja que ho fa el constructor
            if (firstTime)
            {
                firstTime = !firstTime;
                return;
            }

            // Coming back from the user or help menu reuses the current grid and clears the flag
            // for the next time.
            if (Variables.bMenuUsuAyudaAbierto)
            {
                Variables.bMenuUsuAyudaAbierto = false;
                return;
            }

            CargaGrid();
        }

        /// <summary>
        /// Procediment que gestionar el botó fisic de tornar enrera
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            // Only the first press within TiempoFlagBotonAtras milliseconds navigates back. Later
            // presses in that window are consumed, which stops repeated pops.
            if (!FlagSalir)
            {
                FlagSalir = true;

                Device.StartTimer(TimeSpan.FromMilliseconds(Variables.TiempoFlagBotonAtras), () => {
                    FlagSalir = false;
                    // Returning false runs the timer once, clearing the flag a single time.
                    return false; // True = Repetir. False = no repetir
                });

                return base.OnBackButtonPressed();
            }
            else
            {
                return true;
            }         
        }

    }
}
