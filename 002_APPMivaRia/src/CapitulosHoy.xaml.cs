/*
 * Shows one plan's chapters in a grid, each with a count of records and a count of incidents, and
 * opens the record menu or the incident list when a non-zero cell is tapped. The constructor sets
 * shared menu state and calls CargaGrid, which has Utils.CargaCapitulos fill the shared
 * Variables.lTareasCapitulos list and then builds the rows through InsertaFila and CreaLabel. Each
 * tappable cell stores an "index;column" ClassId, and Evento_Pulsar_Grid parses it to look the
 * chapter up in that same list. OnAppearing rebuilds the grid each time the page appears again,
 * except on a return from the user help menu.
 */
using APP_MivaRia.Clases;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CapitulosHoy : ContentPage
    {
        /// <summary>
        /// Grid row cursor. It advances by two per chapter: one content row, then one separator
        /// row.
        /// </summary>
        int iNumFila;
        /// <summary>
        /// Chapter index written into each ClassId. Rows are inserted in list order, so it matches
        /// the chapter's position in Variables.lTareasCapitulos.
        /// </summary>
        int iCount;
        Cls_StrCodigo_Descripcion oPlan;
        /// <summary>
        /// Set on the first back press and cleared by a one-shot timer in OnBackButtonPressed.
        /// </summary>
        bool FlagSalir;
        bool firstTime = true; //Con esto sabré si es la primera vez que se entra por esta página o no

        public CapitulosHoy(Cls_StrCodigo_Descripcion tmpPlan)
        {
            InitializeComponent();
            oPlan = tmpPlan;
            Inicitalitza();
        }

        #region METODES - EVENTS

        private void Inicitalitza() 
        {
            Variables.bPuedoPasarONOFF = true;
            NavigationPage.SetHasNavigationBar(this, false);
            MenuPestanas.Nav = Navigation;
            MenuPestanas.ModalCargando = modalCargando;
            // The same "HOY" option is passed to Utils.CargaCapitulos when the chapters are
            // loaded.
            MenuPestanas.OpcionMenu = "HOY";
            lblTituloPlan.Text = oPlan.Descripcion;
            lblTituloPlan.FontSize = Variables.FontSizeGrid + 1;

            CargaGrid();
        }

        private async void Evento_Pulsar(object sender, System.EventArgs e)
        {
            string sCodigo = "";
            // Only a StackLayout sender yields a code. Any other sender leaves the code empty and
            // nothing happens.
            if (sender.GetType() == typeof(StackLayout)) sCodigo = ((StackLayout)sender).ClassId;

            if (sCodigo == "stackTituloPlan") await Navigation.PopAsync();

        }        

        private async void Evento_Pulsar_Grid(object sender, System.EventArgs e)
        {
            // Miro a quin tipo d'objecte he clicat per obtenir el classid i poder saber que ha passat
            // He de contemplar que pot ser una imatge, un label o un frame
            string sCodigo = "";
            // Types are matched exactly, not through inheritance. Labels arrive from their own tap
            // recognizer, and frames from the circle built by Utils.CreaFrameCirculo.
            if (sender.GetType() == typeof(Label)) sCodigo = ((Label)sender).ClassId;
            else if (sender.GetType() == typeof(Frame)) sCodigo = ((Frame)sender).ClassId;
            else if (sender.GetType() == typeof(Image)) sCodigo = ((Image)sender).ClassId;

            // Example: ClassId "3;2" gives iPos 3, the fourth chapter in the list, and iCol 2, the
            // incidents column.
            int iPos = int.Parse(sCodigo.Split(new[] { ";" }, System.StringSplitOptions.None)[0]);
            int iCol = int.Parse(sCodigo.Split(new[] { ";" }, System.StringSplitOptions.None)[1]);

            switch (iCol)
            {
                // Tapping the description (column 0) or the record count (column 1) opens the
                // record menu. A chapter with zero records does nothing.
                case 0:
                case 1: //Columna centre que és els registres
                    if (int.Parse(Variables.lTareasCapitulos[iPos].NumItems) == 0) break;

                    modalCargando.IsVisible = true;
                    modalCargando.Text = Utils.Mensaje("I_Cargando");

                    var oCap = new Cls_StrCodigo_Descripcion
                    {
                        Codigo = Variables.lTareasCapitulos[iPos].Cap_Cod,
                        Descripcion = Variables.lTareasCapitulos[iPos].Cap_Desc
                    };
                    
                    await Navigation.PushAsync(new MenuRegistre(oPlan, oCap, Utils.BuscaTipoCap(oCap.Codigo)));
                    // The overlay is hidden only after PushAsync completes.
                    modalCargando.IsVisible = false;
                    break;

                // The incidents column opens ConsultaIncidenciasReg, passing the chapter type as
                // text. A zero incident count does nothing.
                case 2: //Columna dreta que és les incidències
                    if (int.Parse(Variables.lTareasCapitulos[iPos].NumIncidencias) == 0) break;
                    modalCargando.IsVisible = true;
                    modalCargando.Text = Utils.Mensaje("I_Cargando");

                    var oCap2 = new Cls_StrCodigo_Descripcion { Codigo = Variables.lTareasCapitulos[iPos].Cap_Cod, Descripcion = Variables.lTareasCapitulos[iPos].Cap_Desc };
                    await Navigation.PushAsync(new ConsultaIncidenciasReg(oPlan, oCap2, Utils.BuscaTipoCap(oCap2.Codigo).ToString(), false));
                    modalCargando.IsVisible = false;
                    break;
            }

        }

        private async void CargaGrid()
        {
            modalCargando.IsVisible = true;

            // Children and row definitions are both cleared, so a rebuild from OnAppearing does
            // not stack duplicate rows.
            grdTareas.Children.Clear();
            grdTareas.RowDefinitions.Clear();

            // Both counters restart at zero, so rows begin at grid row 0 and ClassId indices again
            // match list positions.
            iNumFila = 0;
            iCount = 0;

            if (await Utils.CargaCapitulos(MenuPestanas.OpcionMenu,oPlan.Codigo))
            {
                if (Variables.lTareasCapitulos.Count > 0)
                {

                    foreach (var item in Variables.lTareasCapitulos)
                    {
                        // Each chapter gets a 50-unit content row and a 1-unit separator row.
                        // Example: 3 chapters give 6 rows, with content in rows 0, 2 and 4 and
                        // separators in rows 1, 3 and 5.
                        grdTareas.RowDefinitions.Add(new RowDefinition
                        {
                            Height = new GridLength(50)
                        });
                        grdTareas.RowDefinitions.Add(new RowDefinition
                        {
                            Height = new GridLength(1)
                        });
                    }

                    foreach (var item in Variables.lTareasCapitulos)
                    {
                        InsertaFila(item.Cap_Cod, item.Cap_Desc, item.NumItems, item.NumIncidencias);
                    }

                    // The scroll view takes whatever Height the grid reports at this moment.
                    ScrollGrid.HeightRequest = grdTareas.Height;
                }
                else
                {
                    // If the load succeeds but returns no chapters, the page removes itself from
                    // the stack.
                    await Navigation.PopAsync();
                }
            }
            else
            {
                // On a failed load only an error is shown, and the grid stays empty.
                Utils.GestionaError(Utils.Mensaje("E_ErrorDatosWs"));
            }
            modalCargando.IsVisible = false;
        }

        private void InsertaFila(string sCodi, string sDesc, string sNumReg, string sNumInc)
        {
            grdTareas.Children.Add(CreaLabel(iCount + ";0", sDesc, System.Drawing.Color.Black, TextAlignment.Start, FontAttributes.None), 0, iNumFila);

            // A zero count shows a blank label, which the tap handler ignores. A non-zero count is
            // wrapped in a circle frame that also routes taps to Evento_Pulsar_Grid.
            if (int.Parse(sNumReg) == 0)
            {
                sNumReg = " ";
                grdTareas.Children.Add(CreaLabel(iCount + ";1", sNumReg, System.Drawing.Color.Black, TextAlignment.Center, FontAttributes.Bold), 1, iNumFila);
            }
            else
            {
                Label lblCirculoNumReg = CreaLabel(iCount + ";1", sNumReg, System.Drawing.Color.Black, TextAlignment.Center, FontAttributes.Bold);
                grdTareas.Children.Add(Utils.CreaFrameCirculo(lblCirculoNumReg, new System.EventHandler(Evento_Pulsar_Grid)), 1, iNumFila);
            }

            if (int.Parse(sNumInc) == 0)
            {
                sNumInc = " ";
                grdTareas.Children.Add(CreaLabel(iCount + ";2", sNumInc, System.Drawing.Color.Red, TextAlignment.Center, FontAttributes.Bold), 2, iNumFila);
            }
            else
            {
                Label lblCirculoNumInc = CreaLabel(iCount + ";2", sNumInc, System.Drawing.Color.Red, TextAlignment.Center, FontAttributes.Bold); 
                grdTareas.Children.Add(Utils.CreaFrameCirculo(lblCirculoNumInc, new System.EventHandler(Evento_Pulsar_Grid)), 2, iNumFila);
            }

            iNumFila++;
            // The separator goes in the row after the content row and spans columns 0 up to, but
            // not including, 4.
            grdTareas.Children.Add(Utils.CreaFrameSeparador(1, Color.LightGray), 0, 4, iNumFila, iNumFila + 1);

            iNumFila++;
            iCount++;
        }

        private Label CreaLabel(string codigo, string textoDesc, System.Drawing.Color colorTexto, TextAlignment centradoTexto, FontAttributes tipoFuente)
        {
            var tgr = new TapGestureRecognizer();
            // Each label gets its own recognizer, so the handler receives the label as the sender.
            // That is why Evento_Pulsar_Grid checks for Label.
            tgr.Tapped += Evento_Pulsar_Grid;

            var lblTarea = new Label()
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
            lblTarea.GestureRecognizers.Add(tgr);

            return lblTarea;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The constructor has already loaded the grid, so the first appearance only flips the
            // flag.
            if (firstTime)
            {
                firstTime = !firstTime;
            }
            else
            {
                // Returning from the user help menu just clears that flag and skips the reload.
                if (Variables.bMenuUsuAyudaAbierto)
                    Variables.bMenuUsuAyudaAbierto = false;
                else
                    CargaGrid();
            }
            Variables.bPuedoPasarONOFF = true;
        }

        protected override bool OnBackButtonPressed()
        {
            //Per si hi ha un altre flag
            if (!FlagSalir)
            {
                FlagSalir = true;
                // The first press starts a one-shot timer of Variables.TiempoFlagBotonAtras
                // milliseconds that clears the flag, then hands the press to the base behaviour.
                Device.StartTimer(System.TimeSpan.FromMilliseconds(Variables.TiempoFlagBotonAtras), () =>
                {
                    FlagSalir = false;
                    return false; // True = Repetiu; False = Aturat
                });
                return base.OnBackButtonPressed();
            }
            // Returning true consumes any further press made while the flag is still set.
            return true;
        }

        #endregion
    }
}
