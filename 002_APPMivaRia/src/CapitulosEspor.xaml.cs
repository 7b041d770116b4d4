/*
 * Shows the entries of a plan as a four-column grid and opens other pages when a cell is tapped.
 * The constructor sets shared MenuPestanas values and calls CargaGrid, which asks
 * Utils.CargaCapitulos to fill the static Variables.lTareasCapitulos and then adds a content row
 * and a separator row per entry through InsertaFila. Each tappable cell gets a ClassId of the form
 * "index;column", which Evento_Pulsar_Grid splits to find the list entry and the action to take.
 * OnAppearing reloads the grid on later appearances, and OnBackButtonPressed ignores repeated back
 * presses for a short time.
 */
using APP_MivaRia.Clases;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = System.Drawing.Color;

namespace APP_MivaRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CapitulosEspor : ContentPage
    {
        /// <summary>
        /// Grid row where the next view goes; it advances by two per entry, one for the content row
        /// and one for the separator row.
        /// </summary>
        private int iNumFila;
        /// <summary>
        /// Index into Variables.lTareasCapitulos of the entry being drawn, written into each cell's
        /// ClassId; CargaGrid resets it to 0 before each rebuild.
        /// </summary>
        private int iCount = 0;
        private Cls_StrCodigo_Descripcion oPlan;
        /// <summary>
        /// Lets OnAppearing skip a reload on the first appearance, because the constructor has
        /// already loaded the grid.
        /// </summary>
        private bool firstTime = true;
        /// <summary>
        /// Stays true for Variables.TiempoFlagBotonAtras milliseconds after a back press; further
        /// presses in that time are swallowed.
        /// </summary>
        private bool FlagSalir = false;

        public CapitulosEspor(Cls_StrCodigo_Descripcion tmpPlan)
        {
            InitializeComponent();
            oPlan = tmpPlan;
            Inicitalitza();
        }

        private void Inicitalitza()
        {
            NavigationPage.SetHasNavigationBar(this, false); // eliminamos barra y botones

            Variables.bPuedoPasarONOFF = true;

            MenuPestanas.Nav = Navigation;
            MenuPestanas.ModalCargando = modalCargando;
            MenuPestanas.OpcionMenu = "ESPORADICAS";

            lblTituloPlan.Text = oPlan.Descripcion;
            lblTituloPlan.FontSize = Variables.FontSizeGrid + 1;

            // Runs after the MenuPestanas setup because CargaGrid passes MenuPestanas.OpcionMenu
            // to Utils.CargaCapitulos.
            CargaGrid();
        }

        private async void Evento_Pulsar(object sender, EventArgs e)
        {
            string sClassId = "";

            // Only a StackLayout whose ClassId is "stackTituloPlan" pops the page; any other
            // sender leaves sClassId empty and does nothing.
            if (sender.GetType() == typeof(StackLayout))
                sClassId = ((StackLayout)sender).ClassId;

            if (sClassId == "stackTituloPlan")
            {
                await Navigation.PopAsync();
            }
        }

        private async void Evento_Pulsar_Grid(object sender, EventArgs e)
        {
            string sClassId = "";

            if (sender.GetType() == typeof(Label))
                sClassId = ((Label)sender).ClassId;
            else if (sender.GetType() == typeof(Frame))
                sClassId = ((Frame)sender).ClassId;
            else if (sender.GetType() == typeof(Image))
                sClassId = ((Image)sender).ClassId;

            // This local iCount hides the field of the same name. For example, ClassId "3;2"
            // selects list entry 3 and the record-count column.
            int iCount = int.Parse(sClassId.Split(';')[0]);
            int iColumna = int.Parse(sClassId.Split(';')[1]);

            switch (iColumna)
            {
                // The description label (column 0) and the add image (column 1) both open
                // MenuRegistre for the tapped entry, with the type taken from Utils.BuscaTipoCap.
                case 0:
                case 1: //Iconos añadir plus i añadir lista

                    Cls_StrCodigo_Descripcion tmpCap = new Cls_StrCodigo_Descripcion()
                    {
                        Codigo = Variables.lTareasCapitulos[iCount].Cap_Cod,
                        Descripcion = Variables.lTareasCapitulos[iCount].Cap_Desc,
                    };

                    await Navigation.PushAsync(new MenuRegistre(oPlan, tmpCap, Utils.BuscaTipoCap(tmpCap.Codigo)));
                    break;

                case 2: //click del numero de registros

                    // Entries whose Stc_Cod equals PAUS_INCICENTS open ConsultaStandBy. All other
                    // entries open the same MenuRegistre page as columns 0 and 1.
                    if (Variables.lTareasCapitulos[iCount].Stc_Cod == (int)E_TipoCapitulo.PAUS_INCICENTS)
                    {
                        Cls_StrCodigo_Descripcion tmpCap1 = new Cls_StrCodigo_Descripcion()
                        {
                            Codigo = Variables.lTareasCapitulos[iCount].Cap_Cod,
                            Descripcion = Variables.lTareasCapitulos[iCount].Cap_Desc,
                        };

                        await Navigation.PushAsync(new ConsultaStandBy(oPlan, tmpCap1));
                    }
                    else
                    {
                        Cls_StrCodigo_Descripcion tmpCap2 = new Cls_StrCodigo_Descripcion()
                        {
                            Codigo = Variables.lTareasCapitulos[iCount].Cap_Cod,
                            Descripcion = Variables.lTareasCapitulos[iCount].Cap_Desc,
                        };

                        //en este caso vamos al listado de registros utilizamos el metodo con el mismo nombre utilizado en tereas y adaptado para esporadicas
                        await Navigation.PushAsync(new MenuRegistre(oPlan, tmpCap2, Utils.BuscaTipoCap(tmpCap2.Codigo)));
                    }

                    break;
                case 3: //COLUMNA IMAGEN

                    //solo paso si hay incidencias en la capitulo
                    if (int.Parse(Variables.lTareasCapitulos[iCount].NumIncidencias) == 0)
                        break;

                    // The loading overlay stays visible until PushAsync finishes and is hidden
                    // after it.
                    modalCargando.IsVisible = true;
                    modalCargando.Text = Utils.Mensaje("I_Cargando");

                    Cls_StrCodigo_Descripcion tmpCap3 = new Cls_StrCodigo_Descripcion()
                    {
                        Codigo = Variables.lTareasCapitulos[iCount].Cap_Cod,
                        Descripcion = Variables.lTareasCapitulos[iCount].Cap_Desc,
                    };

                    await Navigation.PushAsync(new ConsultaIncidenciasReg(oPlan, tmpCap3, Utils.BuscaTipoCap(tmpCap3.Codigo).ToString(), false));

                    modalCargando.IsVisible = false;
                    break;
            }
        }

        private async void CargaGrid()
        {
            modalCargando.IsVisible = true;

            // Clearing the children and row definitions and resetting both counters keeps repeated
            // calls from OnAppearing from adding rows to the old grid.
            grdTareas.Children.Clear();
            grdTareas.RowDefinitions.Clear();
            iNumFila = 0;
            iCount = 0;

            if (await Utils.CargaCapitulos(MenuPestanas.OpcionMenu, oPlan.Codigo))
            {
                foreach (Cls_TareasCapitulos item in Variables.lTareasCapitulos)
                {
                    // Two rows per entry: 50 units for the content and 1 unit for the separator.
                    // For example, 3 entries give rows 0 to 5.
                    grdTareas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                    grdTareas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                }

                foreach (Cls_TareasCapitulos item in Variables.lTareasCapitulos)
                {
                    InsertaFila(item.Cap_Desc, item.NumItems, item.NumIncidencias);
                }

                // Uses grdTareas.Height as it is measured when this line runs.
                ScrollGrid.HeightRequest = grdTareas.Height;
            }
            else
            {
                // If the load fails, the grid stays empty because it was cleared above.
                Utils.GestionaError(Utils.Mensaje("E_ErrorDatosWs"));
            }
            modalCargando.IsVisible = false;
        }

        private void InsertaFila(string sDesc, string sNumReg, string sNumInc)
        {
            //columna 0
            grdTareas.Children.Add(CreaLabel(iCount + ";0", sDesc, Color.Black, TextAlignment.Start, FontAttributes.None), 0, iNumFila);

            //columna 1
            grdTareas.Children.Add(Utils.CreaImatge(iCount + ";1", "anadir_elemento.png", Evento_Pulsar_Grid, true, 37, 37), 1, iNumFila);

            //columna 2
            if (int.Parse(sNumReg) == 0)
            {
                // A zero count becomes a blank label that still carries the tap handler and
                // ClassId. A nonzero count is wrapped in a circular frame wired to the same
                // handler.
                sNumReg = " ";
                grdTareas.Children.Add(CreaLabel(iCount + ";2", sNumReg, Color.Black, TextAlignment.Center, FontAttributes.Bold), 2, iNumFila);
            }
            else
            {
                Label lblCol2 = CreaLabel(iCount + ";2", sNumReg, Color.Black, TextAlignment.Center, FontAttributes.Bold);
                grdTareas.Children.Add(Utils.CreaFrameCirculo(lblCol2, Evento_Pulsar_Grid), 2, iNumFila);
            }

            //columna 3
            if (int.Parse(sNumInc) == 0)
            {
                // Same rule as column 2, applied to the incident count shown in red.
                sNumInc = " ";
                grdTareas.Children.Add(CreaLabel(iCount + ";3", sNumInc, Color.Red, TextAlignment.Center, FontAttributes.Bold), 3, iNumFila);
            }
            else
            {
                Label lblCol3 = CreaLabel(iCount + ";3", sNumInc, Color.Red, TextAlignment.Center, FontAttributes.Bold);
                grdTareas.Children.Add(Utils.CreaFrameCirculo(lblCol3, Evento_Pulsar_Grid), 3, iNumFila);
            }

            // Moves to the separator row. Add(view, left, right, top, bottom) with 0, 4 spans
            // columns 0 to 3 across one row. For example, entry 0 uses rows 0 and 1, and entry 1
            // starts at row 2.
            iNumFila++;
            grdTareas.Children.Add(Utils.CreaFrameSeparador(1, Xamarin.Forms.Color.FromRgb(211, 211, 211)), 0, 4, iNumFila, iNumFila + 1);
            iNumFila++;
            // Both loops in CargaGrid walk the same list in the same order, so this index matches
            // the entry read later by Evento_Pulsar_Grid.
            iCount++;
        }

        private Label CreaLabel(string codigo, string textoDesc, Color colorTexto, TextAlignment centradoTexto, FontAttributes tipoFuente)
        {
            // Each label gets its own tap recognizer wired to Evento_Pulsar_Grid, so a plain label
            // with no frame can still be tapped.
            TapGestureRecognizer oTapSeleccionar = new TapGestureRecognizer();
            oTapSeleccionar.Tapped += Evento_Pulsar_Grid;

            Label lbl = new Label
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
            lbl.GestureRecognizers.Add(oTapSeleccionar);
            return lbl;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The first appearance only flips the flag, so the grid is not loaded a second time
            // right after the constructor.
            if (firstTime)
                firstTime = !firstTime;
            else
            {
                // When this flag is set, it is cleared and the reload is skipped once.
                if (Variables.bMenuUsuAyudaAbierto)
                    Variables.bMenuUsuAyudaAbierto = false;
                else
                {
                    // Any other return to the page rebuilds the grid from a fresh
                    // Utils.CargaCapitulos call.
                    CargaGrid();
                }
            }
            Variables.bPuedoPasarONOFF = true;

        }

        protected override bool OnBackButtonPressed()
        {
            if (FlagSalir == false)
            {
                FlagSalir = true;

                // The callback returns false, so the timer fires once and clears the flag after
                // Variables.TiempoFlagBotonAtras milliseconds.
                Device.StartTimer(TimeSpan.FromMilliseconds(Variables.TiempoFlagBotonAtras), () =>
                {
                    FlagSalir = false;
                    return false;
                });

                return base.OnBackButtonPressed();
            }
            // Returning true marks the press as handled, so the page stays while the flag is set.
            return true;
        }

    }
}
