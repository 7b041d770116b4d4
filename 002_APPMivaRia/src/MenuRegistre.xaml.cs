/*
 * Shows every record of one chapter of a plan as a row in a grid, lets the user fill each row by
 * its type letter, keeps formula fields up to date, sends out-of-range or flagged values to the
 * Incidencias page, and saves either through Utils online or through UtilsSQLite offline. The
 * records live in Variables.lRegistrosCapitulo, and every row control carries its record's index
 * as a string in ClassId, which the tap and change handlers parse back to find the record. The
 * constructor stores plan, chapter and chapter type in static fields, CargaGrid loads the data,
 * and RePintaComponents rebuilds the grid through InsertaFila or InsertaFila_Doble. Value changes
 * go through CanviaValor, which reruns OperaLooping and Opera for the computed fields. Pushing
 * Incidencias sets bIncidenciaAbierta, so OnAppearing repaints on return and may resume a save.
 */
using APP_MivaRia.Clases;
using APP_MivaRia.Clases.ConexionSqlite;
using static APP_MivaRia.Clases.ConexionSqlite.ElementosSQLite;
using APP_MivaRia.Interficies;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using APP_MivaRia.UserControls;

namespace APP_MivaRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuRegistre : ContentPage
    {
        /// <summary>
        /// Next free grid row. Each record takes two rows, one for its content and one for the
        /// separator, so this grows by two per drawn record. It is static, so every instance of the
        /// page shares it; RePintaComponents resets it to 0 before drawing.
        /// </summary>
        static int iNumFila = 0;
        static int iCount = 0;
        /// <summary>
        /// Chapter type, compared against the E_TipoCapitulo values. It picks the loader in
        /// CargaGrid, the layout in RePintaComponents and the save routine in GuardaRegistros.
        /// </summary>
        static int iTipoCap;
        /// <summary>
        /// Set just before any Incidencias page is pushed. OnAppearing checks it on return to
        /// repaint the grid and possibly resume a save, then clears it.
        /// </summary>
        static bool bIncidenciaAbierta = false;
        /// <summary>
        /// Tick image tapped in Evento_PulsarGrid_32 while popup_img_tick is open. The popup
        /// handler reads its ClassId and source and then sets it back to null.
        /// </summary>
        static Image tmpImatge;
        /// <summary>
        /// ClassId of the record whose tick popup is open; the red choice in the popup uses it to
        /// find the record for the incident page.
        /// </summary>
        static string sCodiRegistre;
        /// <summary>
        /// Result labels of every type E row, each with its record index in ClassId. OperaLooping
        /// walks this list to recompute and range-check formulas. RePintaComponents clears it
        /// before redrawing, so it only holds labels of the current grid.
        /// </summary>
        static List<Label> lListaOperadores = new List<Label>();
        /// <summary>
        /// Numeric row tapped last (placeholder image at child 0, value label at child 1).
        /// PosaNumCalculadora writes the returned number into it.
        /// </summary>
        static StackLayout tmpStack;
        /// <summary>
        /// Group line chosen in the grouped selector. -1 means none chosen, and the code then falls
        /// back to the first entry of Variables.lSelectorMultiPeriodico.
        /// </summary>
        static int iLinSelector = -1;
        /// <summary>
        /// Plan whose Codigo is passed to every load and save call and to the incident page.
        /// </summary>
        static Cls_StrCodigo_Descripcion oPlan;
        static Cls_StrCodigo_Descripcion oCapitulo;
        /// <summary>
        /// Title shown on the grouped selector row ("SA"), taken from the TituloItem of the current
        /// group.
        /// </summary>
        static string sDescAgrupado;
        /// <summary>
        /// While true, OnBackButtonPressed ignores further presses; a one-shot timer clears it
        /// again.
        /// </summary>
        bool FlagSalir = false;

        #region Inicializador
        /// <summary>
        /// All state goes into static fields, so building a new page overwrites the plan, chapter
        /// and type of any earlier instance. The phase is set to 1 before loading because CargaGrid
        /// passes Variables.iFaseActual to the PAUS_INCICENTS value loader.
        /// </summary>
        public MenuRegistre(Cls_StrCodigo_Descripcion Plan, Cls_StrCodigo_Descripcion Capitulo, int TipoCapitulo)
        {
            oPlan = Plan;
            oCapitulo = Capitulo;
            iTipoCap = TipoCapitulo;
            Variables.iFaseActual = 1;
            // Has to come before Inicialitza, which writes to lblPlan, lblCap and the other
            // controls created from the XAML.
            InitializeComponent();
            Inicialitza();
        }
        /// <summary>
        /// Fills the header labels, keeping each code in ClassId and scaling the font from
        /// Variables.FontSizeGrid. It also resets the timer and incident flags. CargaGrid is async
        /// void, so the constructor returns before the data has loaded.
        /// </summary>
        private void Inicialitza()
        {
            Variables.bPuedoPasarONOFF = false;
            NavigationPage.SetHasNavigationBar(this, false);
            lblPlan.ClassId = oPlan.Codigo;
            lblPlan.Text = oPlan.Descripcion;
            lblPlan.FontSize = Variables.FontSizeGrid + 1;
            lblCap.ClassId = oCapitulo.Codigo;
            lblCap.Text = oCapitulo.Descripcion;
            lblCap.FontSize = Variables.FontSizeGrid;
            lblPlanmodal.FontSize = Variables.FontSizeGrid;
            Variables.bTimerActivo = false;
            // Starting from NOTIENE keeps OnAppearing from acting on an incident state left over
            // from another page.
            Variables.estadoIncidencia = E_EstGuardInciObli.NOTIENE;
            CargaGrid();
        }
        #endregion
        #region Eventos
        /// <summary>
        /// Handles taps on the header stacks, identified by ClassId. Back or title taps close the
        /// page, after a confirmation when bCanvis finds entered data. The save tap confirms first,
        /// then saves with the stored collaborator or with one picked in a modal. The page is
        /// popped only when bCierraPantalla ends up true.
        /// </summary>
        private async void Evento_Pulsar(object sender, EventArgs e)
        {
            bool bCierraPantalla = false;

            // Exact type comparison, so a sender of any other type, a subclass of StackLayout
            // included, does nothing.
            if (sender.GetType() == typeof(StackLayout))
            {
                StackLayout tmpStack = (StackLayout)sender;

                switch (tmpStack.ClassId)
                {
                    case "stackTitulo":
                    case "StackVolver":
                        if (bCanvis())
                        {
                            String pregunta = await Utils.ModalPregunta(this, "SORTIRSENSEGUARDAR");
                            // The modal returns the text of the pressed button, or null when
                            // dismissed, so only the localized "T_Si" text counts as agreement.
                            if (pregunta != null && pregunta.Equals(Utils.Mensaje("T_Si")))
                            {
                                bCierraPantalla = true;
                            }
                        }
                        else
                        {
                            bCierraPantalla = true;
                        }
                        break;
                    case "img_guardar":
                        String guardar = await Utils.ModalPregunta(this, "GUARDARREGISTRES");
                        if (guardar != null && guardar.Equals(Utils.Mensaje("T_Si")))
                        {
                            // When the general setting SW03GEN is "U", a collaborator is asked for
                            // on every save; for any other value the saved Variables.colaborador
                            // is used as it is.
                            if (await Utils.ValorInfoGenUCS("SW03GEN") != "U")
                            {
                                modalCargando.Text = Utils.Mensaje("I_Cargando");
                                modalCargando.IsVisible = true;

                                // OK closes the page. PAUSADO means GuardaRegistros pushed a
                                // mandatory incident page, so no error is shown and saving resumes
                                // from OnAppearing. Any other result shows the save error.
                                E_EstadoGuardarRegistros Resultado = await GuardaRegistros(Variables.colaborador);
                                if (Resultado == E_EstadoGuardarRegistros.OK)
                                {
                                    bCierraPantalla = true;
                                }
                                else if (Resultado != E_EstadoGuardarRegistros.PAUSADO)
                                {
                                    Utils.GestionaError(Utils.Mensaje("E_ErrorGuardaItem"));
                                }
                                modalCargando.IsVisible = false;
                            }
                            else
                            {
                                // A null code means the collaborator modal was cancelled; nothing
                                // is saved and the page stays open.
                                String sCodColab = await Utils.AbreModalColaborador();
                                if (sCodColab != null)
                                {
                                    // The chosen collaborator is kept in Variables, so a save
                                    // resumed later by GuardaRegistrosColab uses the same code.
                                    Variables.colaborador = sCodColab;
                                    E_EstadoGuardarRegistros Resultado = await GuardaRegistros(Variables.colaborador);
                                    if (Resultado == E_EstadoGuardarRegistros.OK)
                                    {
                                        Variables.bTimerActivo = false;
                                        bCierraPantalla = true;
                                    }
                                    else if (Resultado != E_EstadoGuardarRegistros.PAUSADO)
                                    {
                                        Utils.GestionaError(Utils.Mensaje("E_ErrorGuardaItem"));
                                    }
                                }
                            }
                        }
                        break;
                }
            }

            // Clearing the timer flag before popping stops the timer work tied to this page.
            if (bCierraPantalla)
            {
                Variables.bTimerActivo = false;
                await Navigation.PopAsync();
            }
        }
        /// <summary>
        /// Opens the selection popup with the title set and modalSelec refilled. Rotation stays
        /// locked while it is open; OnBackButtonPressed unlocks it when the popup is closed with
        /// the back key.
        /// </summary>
        private void Evento_Pulsar_Grid_Lista(object sender, EventArgs e)
        {
            modalSelec.titulo = Utils.Mensaje("T_SelProducto");

            modalSelec.CargaStacks();

            popup_selecciona.IsVisible = true;
            DependencyService.Get<IScreenOrientation>().BlockRotation();
        }        
        /// <summary>
        /// Opens item help for a description label whose ClassId is the record index. It works out
        /// a centre code and an article code from the record, loads help through
        /// Utils.CargaAyudaItem, and shows popup_info only when that load succeeds.
        /// </summary>
        private async void Evento_Pulsar_Grid_Info(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(Label))
            {
                Label tmpLabel = (Label)sender;
                int intCodiRegistre = int.Parse(tmpLabel.ClassId);                
                int Cod_Centro, Cod_Articulo;

                modalCargando.Text = Utils.Mensaje("I_Cargando");
                modalCargando.IsVisible = true;
                                
                // Which record fields stand for centre and article depends on the chapter type.
                // For PERIODICOS they are Lin_Consulta and Item_Cod. For the grouped types Linea
                // becomes the article and Item_Cod the centre. Every other type uses Linea as
                // centre and Item_Cod as article.
                switch (iTipoCap)
                {
                    case (int)E_TipoCapitulo.PERIODICOS:
                        Cod_Centro = Variables.lRegistrosCapitulo[intCodiRegistre].Lin_Consulta;
                        Cod_Articulo = Variables.lRegistrosCapitulo[intCodiRegistre].Item_Cod;
                        break;
                    case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALCONGELADOS:
                    case (int)E_TipoCapitulo.MASTERPLANNING_CONTROLTEMPERATURAS2HORAS:
                    case (int)E_TipoCapitulo.PERIODICOS_MULTIVALOR:
                    case (int)E_TipoCapitulo.PAUS_INCICENTS:
                        Cod_Articulo = Variables.lRegistrosCapitulo[intCodiRegistre].Linea;
                        Cod_Centro = Variables.lRegistrosCapitulo[intCodiRegistre].Item_Cod;
                        break;
                    default:
                        Cod_Centro = Variables.lRegistrosCapitulo[intCodiRegistre].Linea;
                        Cod_Articulo = Variables.lRegistrosCapitulo[intCodiRegistre].Item_Cod;
                        break;
                }

                // oCapitulo.Codigo is parsed as an int here, so a non-numeric chapter code throws.
                if (await Utils.CargaAyudaItem(oPlan.Codigo, int.Parse(oCapitulo.Codigo), Cod_Articulo, Cod_Centro, iTipoCap))
                {
                    modalInfo.CargaStacks();
                    popup_info.IsVisible = true;
                    DependencyService.Get<IScreenOrientation>().BlockRotation();
                }
                // The loading overlay is hidden whether or not help was found.
                modalCargando.IsVisible = false;
            }
        }
        /// <summary>
        /// Opens the stopwatch popup for a type C row. The tapped stack must hold the image as
        /// child 0 and the label as child 1. Both are handed to modalcrono so it can update the
        /// row; the popup title is the record's description.
        /// </summary>
        private void Evento_Pulsar_Grid_Cronometro(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(StackLayout))
            {
                StackLayout tmpStack = (StackLayout)sender;
                Image tmpImage = (Image)tmpStack.Children[0];
                Label tmpLabel = (Label)tmpStack.Children[1];
                string sTitulo = Variables.lRegistrosCapitulo[int.Parse(tmpStack.ClassId)].Valor;

                modalcrono.Inicialitza("MenuRegistre", tmpLabel, tmpImage, sTitulo);
                
                popup_cronometre.IsVisible = true;
                DependencyService.Get<IScreenOrientation>().BlockRotation();
            }
        }
        /// <summary>
        /// Opens the text editor popup for a type O row, seeded with the label's current text and
        /// titled with the record's description. The label and image go to modaltext so it can
        /// write the result back to the row.
        /// </summary>
        private void Evento_Pulsar_Grid_Texto(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(StackLayout))
            {
                StackLayout tmpStack = (StackLayout)sender;
                Image tmpImage = (Image)tmpStack.Children[0];
                Label tmpLabel = (Label)tmpStack.Children[1];
                modaltext.titulo = Variables.lRegistrosCapitulo[int.Parse(tmpStack.ClassId)].Valor;
                modaltext.texto = tmpLabel.Text;

                //Margenes pantalla pequeña
                modaltext.Margin = new Thickness(0, 250, 0, 15);

                modaltext.Inicialitza("MenuRegistre", tmpLabel, tmpImage);
                popup_modaltext.IsVisible = true;
            }
        }
        /// <summary>
        /// Cycles a type B tick by its stored value. "S" opens popup_img_tick to choose again, "N"
        /// opens the record's incident page, and any other value, empty included, becomes "S" at
        /// once. That last change goes through CanviaValor, so formulas are recomputed.
        /// </summary>
        private async void Evento_PulsarGrid_32(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(Image))
            {
                tmpImatge = (Image)sender;
                int intCodigo = int.Parse(tmpImatge.ClassId);
                string sValor = BuscarValor(intCodigo);
       
                switch (sValor)
                {
                    //Si es TICK VERDE -> Mostrar Popup para seleccionar TICK ROJO, TICK VERDE o TICK BLANCO
                    case "S":
                        // Kept for the popup's red option, which needs the record even after the
                        // popup has hidden.
                        sCodiRegistre = tmpImatge.ClassId;
                        popup_img_tick.IsVisible = true;
                        lblPlanmodal.Text = Variables.lRegistrosCapitulo[int.Parse(tmpImatge.ClassId)].Valor;
                        break;
                    //Si es TICK ROJO -> Comentario Imagen Incidencia
                    case "N":
                        modalCargando.Text = Utils.Mensaje("T_AbrirIncidencia");
                        modalCargando.IsVisible = true;
                        // The record's current value goes with it, so the incident page shows what
                        // was entered.
                        Cls_Param_Incidencia tmpClsParam = new Cls_Param_Incidencia
                        {
                            Plan = oPlan,
                            Capitulo = oCapitulo,
                            TipoCap = iTipoCap,
                            Valor = Variables.lRegistrosCapitulo[int.Parse(tmpImatge.ClassId)].ValorContingut,
                            Registre = Variables.lRegistrosCapitulo[int.Parse(tmpImatge.ClassId)]
                        };
                        // Tells OnAppearing to repaint when the incident page closes, so the tick
                        // shows the new state.
                        bIncidenciaAbierta = true;
                        await this.Navigation.PushAsync(new Incidencias(tmpClsParam));
                        break;
                    //Si es TICK BLANCO -> Cambiar a TICK VERDE
                    default:
                        //Cabio de imagen
                        CanviaValor(intCodigo, "S");
                        // Image and stored value are changed together so the row matches the
                        // record without a repaint.
                        tmpImatge.Source = Utils.SeleccionaImagenTick("S");
                        break;
                }
            }
        }
        /// <summary>
        /// Handles the tick popup. Its option images are told apart by ClassId, a tap on the
        /// ContentView background closes it and drops the pending image, and a StackLayout with
        /// ClassId ImgCancelar only hides it. tmpImatge must have been set by Evento_PulsarGrid_32
        /// before an option is tapped.
        /// </summary>
        private async void Evento_PulsarGrid_32_Modal(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(Image))
            {
                // Reads the record index from the pending image before the popup hides.
                int intCodigo = int.Parse(tmpImatge.ClassId);
                popup_img_tick.IsVisible = false;

                if (tmpImatge != null)
                {
                    switch (((Image)sender).ClassId)
                    {
                        case "ImgCancelar":
                            popup_img_tick.IsVisible = false;
                            break;
                        //Si es TICK VERDE -> Cambiar a TICK VERDE
                        case "popVerde":
                            popup_img_tick.IsVisible = false;

                            //Cabio de imagen
                            CanviaValor(intCodigo, "S");
                            tmpImatge.Source = Utils.SeleccionaImagenTick("S");
                            break;
                        //Si es TICK BLANCO -> Cambiar a TICK BLANCO
                        case "popBlanco":
                            popup_img_tick.IsVisible = false;

                            //Cabio de imagen
                            CanviaValor(intCodigo, "");
                            tmpImatge.Source = Utils.SeleccionaImagenTick("");
                            break;
                        //Si es TICK ROJO -> Abrir Comentario Imagen Incidencia
                        case "popRojo":
                            modalCargando.Text = Utils.Mensaje("T_AbrirIncidencia");
                            modalCargando.IsVisible = true;
                            // Unlike the direct red tap, this passes no Valor; the record is found
                            // through sCodiRegistre.
                            Cls_Param_Incidencia tmpClsParam = new Cls_Param_Incidencia
                            {
                                Plan = oPlan,
                                Capitulo = oCapitulo,
                                TipoCap = iTipoCap,
                                Registre = Variables.lRegistrosCapitulo[int.Parse(sCodiRegistre)]
                            };

                            bIncidenciaAbierta = true;
                            await this.Navigation.PushAsync(new Incidencias(tmpClsParam));
                            break;
                    }
                    // Clearing the image stops a later tap from reusing a row that has already
                    // been handled.
                    tmpImatge = null;
                }
            }
            else if (sender.GetType() == typeof(ContentView))
            {
                popup_img_tick.IsVisible = false;
                tmpImatge = null;
            }
            else if (sender.GetType() == typeof(StackLayout))
            {
                // Only a stack whose ClassId is ImgCancelar reacts; tmpImatge is left as it is.
                if (((StackLayout)sender).ClassId == "ImgCancelar")
                {
                    popup_img_tick.IsVisible = false;
                }
            }
        }
        /// <summary>
        /// Closing the keypad without a value clears the shared calculator result, so the next
        /// keypad opens empty.
        /// </summary>
        private void Evento_PulsarGrid_31_Modal(object sender, EventArgs e)
        {
            Variables.sResultCalculadora = "";
            popup_teclado_num.IsVisible = false;
        }
        /// <summary>
        /// Switches a type P or T row from its placeholder image to the entry. The stack must hold
        /// the image as child 0 and the entry as child 1, whether the image or the stack was
        /// tapped. After a 100 ms wait the entry takes focus, and Actualitza_Text is attached so
        /// every keystroke is written into the record.
        /// </summary>
        private async void Evento_PulsarGrid_Entry(object sender, EventArgs e)
        {
            Entry entry;
            StackLayout stack;

            if (sender.GetType() == typeof(Image))
            {
                Image img = (Image)sender;
                stack = (StackLayout)img.Parent;
                entry = (Entry)stack.Children[1];

                entry.IsVisible = true;
                img.IsVisible = false;
                // The entry has only just become visible; focus is asked for after this short
                // wait.
                await Task.Delay(100);
                entry.Focus();
                // Attached on each tap, so the handler runs once for every attachment when the
                // text changes.
                entry.TextChanged += Actualitza_Text;
            }
            else if (sender.GetType() == typeof(StackLayout))
            {
                stack = (StackLayout)sender;
                Image img = (Image)stack.Children[0];
                entry = (Entry)stack.Children[1];

                entry.IsVisible = true;
                img.IsVisible = false;
                await Task.Delay(100);
                entry.Focus();
                entry.TextChanged += Actualitza_Text;
            }
        }
        /// <summary>
        /// Handles a tap on the italic value label of a double row. It climbs from the label to its
        /// vertical stack and then to the outer horizontal stack, whose child 1 is the picker built
        /// in InsertaFila_Doble. The picker's list is then opened the same way focusing it would.
        /// </summary>
        private void Evento_PulsarGrid_35(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(Label))
            {
                Label tmpLbl = (Label)sender;
                StackLayout tmpStclV = (StackLayout)tmpLbl.Parent;
                StackLayout tmpStc = (StackLayout)tmpStclV.Parent;
                CustomControlPicker ccpTMP = (CustomControlPicker)tmpStc.Children[1];
                CcpTMP_OnFocus(ccpTMP, e);
                DependencyService.Get<IScreenOrientation>().BlockRotation();
            }
        }
        /// <summary>
        /// Only a Frame sender opens the popup; modalSelec is filled by CreaListaEjemplo(22) before
        /// its stacks are loaded.
        /// </summary>
        private void Evento_PulsarGrid_Selector(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(Frame))
            {
                modalSelec.titulo = Utils.Mensaje("T_SelProducto");

                modalSelec.CreaListaEjemplo(22);
                modalSelec.CargaStacks();

                popup_selecciona.IsVisible = true;
                DependencyService.Get<IScreenOrientation>().BlockRotation();
            }
        }
        /// <summary>
        /// Handles a tap on a type N or Z row. A visible value label means the record has a value.
        /// A value with no incident (Incidencia_Tipo -1), or no value at all, opens the numeric
        /// keypad; a value that already has an incident opens the incident page instead. The keypad
        /// gets the record's range and title, and this page as PagRet.
        /// </summary>
        private async void Evento_PulsarGrid_31(object sender, EventArgs e)
        {
            StackLayout tmpStack = (StackLayout)sender;
            int intCodigo = int.Parse(tmpStack.ClassId);
            if (((Label)tmpStack.Children[1]).IsVisible)
            {
                if (Variables.lRegistrosCapitulo[intCodigo].Incidencia_Tipo == -1)
                {
                    // Remembered so PosaNumCalculadora knows which row gets the number.
                    MenuRegistre.tmpStack = tmpStack;
                    cTecladoNum.Titulo = Variables.lRegistrosCapitulo[intCodigo].Valor;
                    cTecladoNum.RangoMinimo = Variables.lRegistrosCapitulo[intCodigo].MinValue;
                    cTecladoNum.RangoMaximo = Variables.lRegistrosCapitulo[intCodigo].MaxValue;
                    cTecladoNum.PagRet = this;
                    // Type Z rows are percentages, so the keypad is set to sinSigno for them;
                    // every other type allows a sign.
                    if (Variables.lRegistrosCapitulo[intCodigo].Tipo == "Z")
                    {
                        cTecladoNum.sinSigno = true;
                    }
                    else
                    {
                        cTecladoNum.sinSigno = false;
                    }
                    // In PERIODICOS each numeric field sits at the odd index after its list field
                    // (see InsertaFila_Doble). The subtitle is therefore the list choice at
                    // intCodigo - 1. For example, tapping the field at index 5 uses the value of
                    // record 4.
                    if (iTipoCap == (int)E_TipoCapitulo.PERIODICOS)
                    {
                        cTecladoNum.SubTitulo = Variables.lRegistrosCapitulo[intCodigo - 1].ValorContingut;
                    }
                    popup_teclado_num.IsVisible = true;
                    DependencyService.Get<IScreenOrientation>().BlockRotation();
                }
                else
                {
                    // Only the overlay is shown here; its text is whatever an earlier step set.
                    modalCargando.IsVisible = true;

                    Cls_Param_Incidencia tmpClsParam = new Cls_Param_Incidencia
                    {
                        Plan = oPlan,
                        Capitulo = oCapitulo,
                        TipoCap = iTipoCap,
                        Registre = Variables.lRegistrosCapitulo[intCodigo],
                        Valor = Variables.lRegistrosCapitulo[intCodigo].ValorContingut
                    };

                    bIncidenciaAbierta = true;
                    await this.Navigation.PushAsync(new Incidencias(tmpClsParam));
                }
            }
            else
            {
                // No value yet, so the keypad opens whatever the incident state.
                MenuRegistre.tmpStack = tmpStack;
                cTecladoNum.Titulo = Variables.lRegistrosCapitulo[intCodigo].Valor;
                cTecladoNum.RangoMinimo = Variables.lRegistrosCapitulo[intCodigo].MinValue;
                cTecladoNum.RangoMaximo = Variables.lRegistrosCapitulo[intCodigo].MaxValue;
                cTecladoNum.PagRet = this;
                if (Variables.lRegistrosCapitulo[intCodigo].Tipo == "Z")
                {
                    cTecladoNum.sinSigno = true;
                }
                else
                {
                    cTecladoNum.sinSigno = false;
                }
                // Same pairing as above: the list choice is the record just before.
                if (iTipoCap == (int)E_TipoCapitulo.PERIODICOS)
                {
                    cTecladoNum.SubTitulo = Variables.lRegistrosCapitulo[intCodigo - 1].ValorContingut;
                }
                popup_teclado_num.IsVisible = true;
                DependencyService.Get<IScreenOrientation>().BlockRotation();
            }
        }
        /// <summary>
        /// Type E results are computed, not typed. A tap therefore only reopens an existing
        /// incident for that record and does nothing when Incidencia_Tipo is -1.
        /// </summary>
        private async void Evento_PulsarGrid_Operacion(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(StackLayout))
            {
                StackLayout tmpStack = (StackLayout)sender;
                int intCodi = int.Parse(tmpStack.ClassId);

                if (Variables.lRegistrosCapitulo[intCodi].Incidencia_Tipo != -1)
                {
                    Cls_Param_Incidencia tmpClsParam = new Cls_Param_Incidencia
                    {
                        Plan = oPlan,
                        Capitulo = oCapitulo,
                        TipoCap = iTipoCap,
                        Registre = Variables.lRegistrosCapitulo[intCodi],
                        Valor = Variables.lRegistrosCapitulo[intCodi].ValorContingut
                    };
                    
                    bIncidenciaAbierta = true;
                    await this.Navigation.PushAsync(new Incidencias(tmpClsParam));
                }
            }
        }
        /// <summary>
        /// Handles a type A row. The stored value has the form "name^base64" or
        /// "name^base64^ambito". Chapter parameter "20" decides the source: when it is empty the
        /// user picks a camera or gallery photo, otherwise the attachment modal opens with the
        /// parsed document. A null result leaves the record untouched.
        /// </summary>
        private async void Evento_PulsarGrid_Adjunto(object sender, EventArgs e)
        {
            string sValor = "";
            Cls_Documento_Adjunto cDocAdj = new Cls_Documento_Adjunto();

            if (sender.GetType() == typeof(StackLayout))
            {
                StackLayout tmpStack = (StackLayout)sender;
                int iIndex = int.Parse(tmpStack.ClassId);

                if (Variables.lRegistrosCapitulo[iIndex].ValorContingut != "")
                {
                    string[] stringSeparators = new string[] { "^" };
                    // Splitting a value such as "doc.pdf^QUJD^X" gives three parts, so Ambito is
                    // filled; "doc.pdf^QUJD" gives two. A stored value without "^" would leave
                    // only one part, and reading result[1] would then throw.
                    string[] result = Variables.lRegistrosCapitulo[iIndex].ValorContingut.Split(stringSeparators, StringSplitOptions.None);
                    cDocAdj.NomDoc = result[0];
                    cDocAdj.Base64Doc = result[1];

                    if (result.Length == 3)
                    {
                        //Si hay un valor más es porque tiene un ambito guardado. 
                        cDocAdj.Ambito = result[2];
                    }
                }

                // Looks up chapter parameter "20" for this plan and chapter; only whether it is
                // empty matters here.
                string sTemp = await Utils.DevuelveValorCapituloParametroTCS(oPlan.Codigo, oCapitulo.Codigo, "20");
                if (sTemp == "")
                {
                    //No hay definido ningún parámetro por lo que usaremos el seleccionador de foto de la cámara
                    cDocAdj = await PideFotoUsuario_DocAdj();

                }
                else
                {
                    cDocAdj = await Utils.AbreModalAdjunto(oPlan.Codigo, oCapitulo.Codigo,
                                           Variables.lRegistrosCapitulo[iIndex].Linea, Variables.lRegistrosCapitulo[iIndex].Item_Cod,
                                           cDocAdj);
                }

                // The row stack must hold the attachment image as child 0 and the name label as
                // child 1.
                Image tmpImatge = (Image)tmpStack.Children[0];
                Label tmpLabel = (Label)tmpStack.Children[1];


                if (cDocAdj != null)
                {
                    // Rebuilds the "name^base64" form, adding "^ambito" only when Ambito has text,
                    // so the split at the top reads it back the same way.
                    sValor = cDocAdj.NomDoc + "^" + cDocAdj.Base64Doc;

                    if (cDocAdj.Ambito != "" && cDocAdj.Ambito != null)
                    {
                        sValor = sValor + "^" + cDocAdj.Ambito;
                    }

                    Variables.lRegistrosCapitulo[iIndex].ValorContingut = sValor;
                    // The label shows the name up to its first dot: "foto.v2.jpg" shows "foto".
                    // Because it is written straight to the record, no formula recalculation runs.
                    tmpLabel.Text = cDocAdj.NomDoc.Split('.')[0];
                    tmpLabel.IsVisible = true;
                    tmpImatge.IsVisible = false;
                }
            }
        }
        #endregion
        #region Metodos
        /// <summary>
        /// Loads the chapter's records into Variables.lRegistrosCapitulo through the Utils loader
        /// that matches iTipoCap. For grouped types it first loads the groups into
        /// Variables.lSelectorMultiPeriodico and then the values of the first group. The grid is
        /// drawn only when loading succeeded and the list is not null; a failure shows the web
        /// service error. This is async void, so callers go on before it finishes.
        /// </summary>
        private async void CargaGrid()
        {
            bool bCont = true;
            modalCargando.Text = Utils.Mensaje("I_Cargando");
            modalCargando.IsVisible = true;
            // Reset here, so in the grouped cases below the -1 branch is always the one taken, and
            // sDescAgrupado comes from the first group.
            iLinSelector = -1;
            switch (iTipoCap)
            {
                case (int)E_TipoCapitulo.MASTERPLANNING_INSPECCIONSENSORIAL: //Entrada Valores
                case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALREFRIGERADOS: //Entrada Valores Check
                    bCont = await Utils.CargaItemsEntradaValores(oPlan.Codigo, oCapitulo.Codigo);
                    break;
                case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALCONGELADOS: //Esporadicas
                case (int)E_TipoCapitulo.MASTERPLANNING_CONTROLTEMPERATURAS2HORAS: //Esporadicas check (No Implementado)
                    // The last argument is false in this call; CargaItemsValorEsporadicas then
                    // loads the values of the group at index 0.
                    bCont = await Utils.CargaItemsEsporadicas(oPlan.Codigo, oCapitulo.Codigo, iTipoCap, false);
                    if (bCont)
                    {
                        if(iLinSelector == -1)
                        {
                            // Assumes the loader returned at least one group; index 0 on an empty
                            // list throws.
                            sDescAgrupado = Variables.lSelectorMultiPeriodico[0].TituloItem;
                        }
                        else
                        {
                            sDescAgrupado = Variables.lSelectorMultiPeriodico[iLinSelector].TituloItem;
                        }
                        bCont = await Utils.CargaItemsValorEsporadicas(oPlan.Codigo, oCapitulo.Codigo, Variables.lSelectorMultiPeriodico[0].Linea, iTipoCap);
                    }
                    break;
                // Chapter types not named in this switch keep bCont true and are drawn from
                // whatever list is already in Variables.
                case (int)E_TipoCapitulo.PERIODICOS: //Entrada Valores Doble
                    bCont = await Utils.CargaItems35(oPlan.Codigo, oCapitulo.Codigo);
                    break;
                case (int)E_TipoCapitulo.PERIODICOS_MULTIVALOR: //Periodicos multi valor
                case (int)E_TipoCapitulo.PAUS_INCICENTS: //Periodicos 2 fases
                    bCont = await Utils.CargaItemsPeriodicosMultiValor(oPlan.Codigo, oCapitulo.Codigo, iTipoCap);
                    if (bCont)
                    {
                        if (iLinSelector == -1)
                        {
                            sDescAgrupado = Variables.lSelectorMultiPeriodico[0].TituloItem;
                        }
                        else
                        {
                            sDescAgrupado = Variables.lSelectorMultiPeriodico[iLinSelector].TituloItem;
                        }
                        switch (iTipoCap)
                        {
                            case (int)E_TipoCapitulo.PERIODICOS_MULTIVALOR:
                                bCont = await Utils.CargaItemsValorPeriodicosMultiValor(oPlan.Codigo, oCapitulo.Codigo, Variables.lSelectorMultiPeriodico[0].Linea);
                                break;
                            case (int)E_TipoCapitulo.PAUS_INCICENTS:
                                // -1 and the current phase (1 from the constructor) are passed as
                                // they are; the group is again the first one.
                                bCont = await Utils.CargaItemsValorStandBy(oPlan.Codigo, oCapitulo.Codigo, -1, Variables.lSelectorMultiPeriodico[0].Linea, Variables.iFaseActual);
                                break;
                        }
                    }
                    break;
            }

            if (bCont)
            {
                // A successful load with a null list simply hides the overlay, leaving an empty
                // grid.
                if (Variables.lRegistrosCapitulo == null)
                {
                    modalCargando.IsVisible = false;
                }
                else
                {
                    RePintaComponents();
                }
            }
            else
            {
                Utils.GestionaError(Utils.Mensaje("E_ErrorDatosWs"));
            }
            modalCargando.IsVisible = false;
        }
        /// <summary>
        /// Rebuilds the whole grid from Variables.lRegistrosCapitulo: it clears children, rows and
        /// operator labels, resets both counters, adds two row definitions (65 and 1 high) per grid
        /// line, and draws each record by chapter type. iEspacioColumnas is how many records share
        /// one grid line: 2 for PERIODICOS and 1 otherwise.
        /// </summary>
        private void RePintaComponents()
        {
            bool bIsMulti = false;

            int iEspacioColumnas = 0;

            modalCargando.IsVisible = true;
            grdTareas.Children.Clear();
            grdTareas.RowDefinitions.Clear();
            lListaOperadores.Clear();
            iNumFila = 0;
            iCount = 0;

            switch (iTipoCap)
            {
                case (int)E_TipoCapitulo.MASTERPLANNING_INSPECCIONSENSORIAL: //Entrada Valores
                case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALREFRIGERADOS: //Entrada Valores Check
                    iEspacioColumnas = 1;
                    break;
                case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALCONGELADOS: //Esporadicas
                case (int)E_TipoCapitulo.MASTERPLANNING_CONTROLTEMPERATURAS2HORAS: //Esporadicas check (No Implementado)
                case (int)E_TipoCapitulo.PERIODICOS_MULTIVALOR: //Periodicos multi valor
                case (int)E_TipoCapitulo.PAUS_INCICENTS: //Periodicos 2 fases
                    iEspacioColumnas = 1;
                    // Grouped types put the "SA" selector row above the records, so extra row
                    // definitions are added for it.
                    bIsMulti = true;                  
                    break;
                case (int)E_TipoCapitulo.PERIODICOS: //Entrada Valores Doble
                    iEspacioColumnas = 2;
                    break;
            }
            if (bIsMulti)
            {
                grdTareas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(65) });
                grdTareas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            }
            // Example: PERIODICOS with 6 records steps i through 0, 2 and 4, adding 3 pairs (6
            // rows); the same 6 records with step 1 would add 6 pairs.
            for (int i = 0; i < Variables.lRegistrosCapitulo.Count; i+=iEspacioColumnas)
            {
                grdTareas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(65) });
                grdTareas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            }

            switch (iTipoCap)
            {
                case (int)E_TipoCapitulo.MASTERPLANNING_INSPECCIONSENSORIAL: //Entrada Valores
                    // This type draws every record as a numeric row, whatever its own Tipo.
                    foreach (Cls_Item item in Variables.lRegistrosCapitulo)
                    {
                        InsertaFila(item.Valor, item.ValorContingut, "N");
                    }
                    break;
                case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALREFRIGERADOS: //Entrada Valores Check
                    foreach (Cls_Item item in Variables.lRegistrosCapitulo)
                    {
                        // Any record that already has an incident is shown as a red tick by
                        // forcing "N", and every record is drawn as a tick.
                        if (item.Incidencia_Tipo != -1)
                        {
                            item.ValorContingut = "N";
                        }
                        InsertaFila(item.Valor, item.ValorContingut, "B");
                    }
                    break;
                case (int)E_TipoCapitulo.PERIODICOS: //Entrada Valores Doble
                    // Records come in pairs: record i gives the description and list value, and
                    // record i + 1 gives the second value and its type. An odd count makes i + 1
                    // go past the end on the last step.
                    for (int i = 0; i < Variables.lRegistrosCapitulo.Count; i += 2)
                    {
                        InsertaFila_Doble(Variables.lRegistrosCapitulo[i].Valor, Variables.lRegistrosCapitulo[i].ValorContingut, Variables.lRegistrosCapitulo[i + 1].ValorContingut, Variables.lRegistrosCapitulo[i + 1].Tipo);
                    }
                    break;

                case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALCONGELADOS: //Esporadicas
                case (int)E_TipoCapitulo.MASTERPLANNING_CONTROLTEMPERATURAS2HORAS: //Esporadicas check (No Implementado)
                case (int)E_TipoCapitulo.PERIODICOS_MULTIVALOR: //Periodicos multi valor
                case (int)E_TipoCapitulo.PAUS_INCICENTS: //Periodicos 2 fases
                    grdTareas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(65) });
                    grdTareas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                    if(iLinSelector == -1)
                    {
                        // With no group chosen, the selector shows the first group's stored
                        // description.
                        InsertaFila("", Variables.lSelectorMultiPeriodico[0].ValorContingut, "SA");
                    }
                    else
                    {
                        foreach (Cls_Item item in Variables.lSelectorMultiPeriodico)
                        {
                            if(item.Linea == iLinSelector)
                            {
                                InsertaFila("", item.ValorContingut, "SA");
                            }
                        }
                    }
                    // The selector row advanced iCount in InsertaFila, but it is not a record.
                    // Stepping back makes the first record get index 0 again, so ClassId still
                    // matches the list. Example: the selector takes 0, iCount becomes 1, then back
                    // to 0.
                    iCount--;

                    foreach (Cls_Item item in Variables.lRegistrosCapitulo)
                    {
                        // Type B records that have an incident are drawn red by forcing "N", as in
                        // the check chapter above.
                        if(item.Tipo == "B" && item.Incidencia_Tipo != -1)
                        {
                            item.ValorContingut = "N";
                        }

                        // Type V rows are informational; their shown value is copied from IO every
                        // time the grid is drawn.
                        if(item.Tipo == "V")
                        {
                            item.ValorContingut = item.IO;
                        }

                        InsertaFila(item.Valor, item.ValorContingut, item.Tipo);
                    }
                    break;
            }

            //Calculo Altura del scrollview del grid
            ScrollGrid.HeightRequest = grdTareas.Height;
            // Clears the overlay shown at the start, which also covers calls from CargaGrid.
            modalCargando.IsVisible = false;
        }
        private async Task<E_EstadoGuardarRegistros> GuardaRegistros(string colaborador)
        {
            Cls_Item cItemTMP;
            string sDescLin = "";
            DependencyService.Get<IKeyboardHelper>().HideKeyBoard();
            bool bCont = Utils.CompruebaItems(Variables.lRegistrosCapitulo, iTipoCap);
            E_EstadoGuardarRegistros Resultado = E_EstadoGuardarRegistros.NOTOK;

            if (bCont)
            {
                Resultado = E_EstadoGuardarRegistros.OK;
                cItemTMP = null;
                //Comprobar si falta alguna incidencia
                foreach (Cls_Item item in Variables.lRegistrosCapitulo)
                {
                    if(item.Tipo == "I" || item.Tipo == "Y")
                    {
                        if(item.Incidencia_Tipo == -1)
                        {
                            // With several such records, the last one in the list is the one
                            // opened.
                            cItemTMP = item;
                        }
                    }
                }

                if(cItemTMP != null)
                {
                    modalCargando.Text = Utils.Mensaje("T_Guardant")+ " " +Utils.Mensaje("T_items");
                    modalCargando.IsVisible = true;
                    Cls_Param_Incidencia tmpParam = new Cls_Param_Incidencia
                    {
                        Plan = oPlan,
                        Capitulo = oCapitulo,
                        TipoCap = iTipoCap,
                        Registre = cItemTMP,
                        Valor = cItemTMP.ValorContingut
                    };

                    bIncidenciaAbierta = true;
                    // ABIERTA marks the mandatory incident page. OnAppearing sets it back to
                    // NOTIENE, or saves again through GuardaRegistrosColab when the state comes
                    // back as CREADA.
                    Variables.estadoIncidencia = E_EstGuardInciObli.ABIERTA;
                    await this.Navigation.PushAsync(new Incidencias(tmpParam, false));

                    // Stops the save here; the caller shows no error for PAUSADO.
                    Resultado = E_EstadoGuardarRegistros.PAUSADO;
                }
            }
            if (Resultado == E_EstadoGuardarRegistros.OK)
            {
                // Variables.Conexion picks web service calls (ONLINE) or local SQLite storage for
                // any other value.
                if (Variables.Conexion == E_Conexion.ONLINE)
                {
                    switch (iTipoCap)
                    {
                        case (int)E_TipoCapitulo.MASTERPLANNING_INSPECCIONSENSORIAL: //Entrada Valores
                        case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALREFRIGERADOS: //Entrada Valores Check
                            if (!await Utils.GuardarValoresItems(Variables.lItemsAGuardar, oPlan.Codigo, oCapitulo.Codigo, iTipoCap, colaborador))
                            {
                                Resultado = E_EstadoGuardarRegistros.NOTOK;
                            }
                            break;
                        case (int)E_TipoCapitulo.PERIODICOS: //Entrada Valores Doble
                            if (!await Utils.GuardarValoresItems35(Variables.lItemsAGuardar, oPlan.Codigo, oCapitulo.Codigo, colaborador))
                            {
                                Resultado = E_EstadoGuardarRegistros.NOTOK;
                            }
                            break;
                        case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALCONGELADOS: //Esporadicas
                        case (int)E_TipoCapitulo.MASTERPLANNING_CONTROLTEMPERATURAS2HORAS: //Esporadicas check (No Implementado)
                            // The description of the group being saved is the ValorContingut of
                            // the selector entry whose Linea matches the first item to save. This
                            // needs lItemsAGuardar to hold at least one item.
                            foreach (Cls_Item item in Variables.lSelectorMultiPeriodico)
                            {
                                if (item.Linea == Variables.lItemsAGuardar[0].Linea)
                                {
                                    sDescLin = item.ValorContingut;
                                }
                            }
                            // An empty string is passed as the fifth argument, and the group
                            // description goes last.
                            if (!await Utils.GuardaValoresItemsEsporadicos(Variables.lItemsAGuardar, 
                                oPlan.Codigo, oCapitulo.Codigo, colaborador, "", sDescLin))
                            {
                                Resultado = E_EstadoGuardarRegistros.NOTOK;
                            }
                            break;
                        case (int)E_TipoCapitulo.PERIODICOS_MULTIVALOR: //Periodicos Multi valor
                            if (!await Utils.GuardaValoresItemsPeriodicoMultiValor(Variables.lItemsAGuardar,
                                oPlan.Codigo, oCapitulo.Codigo, colaborador))
                            {
                                Resultado = E_EstadoGuardarRegistros.NOTOK;
                            }
                            break;
                        case (int)E_TipoCapitulo.PAUS_INCICENTS: //Periodicos 2 Pasos
                            // Same group lookup as above; the current phase goes with the two-step
                            // save.
                            foreach (Cls_Item item in Variables.lSelectorMultiPeriodico)
                            {
                                if (item.Linea == Variables.lItemsAGuardar[0].Linea)
                                {
                                    sDescLin = item.ValorContingut;
                                }
                            }
                            if (!await Utils.GuardaValoresItems2Pasos(Variables.lItemsAGuardar,
                                oPlan.Codigo, oCapitulo.Codigo, colaborador, Variables.iFaseActual, sDescLin))
                            {
                                Resultado = E_EstadoGuardarRegistros.NOTOK;
                            }
                            break;
                    }
                }
                else
                {
                    // Offline path: open the connection, update the items, record any error and
                    // always close the connection.
                    Cls_RetornoString_SQLite cRetorno = new Cls_RetornoString_SQLite();

                    cRetorno = await UtilsSQLite.AbreConexion();

                    // RESP_Status 0 means success; only an opened connection goes on to
                    // UpdateItems.
                    if (cRetorno.RESP_Status == 0)
                    {
                        // Only PAUS_INCICENTS needs the group description; for other types
                        // sDescLin stays empty.
                        if(iTipoCap == (int)E_TipoCapitulo.PAUS_INCICENTS)
                        {
                            foreach (Cls_Item item in Variables.lSelectorMultiPeriodico)
                            {
                                if (item.Linea == Variables.lItemsAGuardar[0].Linea)
                                {
                                    sDescLin = item.ValorContingut;
                                }
                            }
                        }
                        cRetorno = await UtilsSQLite.UpdateItems(Variables.lItemsAGuardar, iTipoCap, colaborador, Variables.iFaseActual, sDescLin, false);
                    }

                    // A failed open or update keeps its status and description in
                    // Variables.RESP_Status and RESP_Desc.
                    if(cRetorno.RESP_Status == 0)
                    {
                        Resultado = E_EstadoGuardarRegistros.OK;
                    }
                    else
                    {
                        Resultado = E_EstadoGuardarRegistros.NOTOK;
                        Variables.RESP_Status = cRetorno.RESP_Status;
                        Variables.RESP_Desc = cRetorno.RESP_Desc;
                    }
                    await UtilsSQLite.CierraConexion();
                }
            }
            return Resultado;
        }
        private void InsertaFila(string sDesc, string sValor, string sTipoCamp)
        {
            if (sTipoCamp != "Y" && sTipoCamp != "I")
            {
                switch (sTipoCamp)
                {
                    case "A": //ADJUNTO (IMAGEN)
                        // Attachment: the description spans column 0 and the attachment control
                        // spans columns 1 and 2.
                        grdTareas.Children.Add(
                            CreaLabel(iCount.ToString(), sDesc, Color.Black, TextAlignment.Start, Evento_Pulsar_Grid_Info),
                            0, 1, iNumFila, iNumFila + 1);

                        grdTareas.Children.Add(Utils.CreaAdjunto(iCount.ToString(), sValor, Evento_PulsarGrid_Adjunto),
                            1, 3, iNumFila, iNumFila + 1);
                        break;
                    case "B": //TICK VERDE-ROJO-BLANCO
                        grdTareas.Children.Add(
                            CreaLabel(iCount.ToString(), sDesc, Color.Black, TextAlignment.Start, Evento_Pulsar_Grid_Info),
                            0, 2, iNumFila, iNumFila + 1);

                        // Tick: the description spans two columns and the 37 by 37 tick fills
                        // column 2; its source comes from the stored value.
                        grdTareas.Children.Add(
                            Utils.CreaImatge(iCount.ToString(), Utils.SeleccionaImagenTick(sValor), Evento_PulsarGrid_32, true, 37, 37),
                            2, iNumFila);
                        break;
                    case "C":
                        grdTareas.Children.Add(
                            CreaLabel(iCount.ToString(), sDesc, Color.Black, TextAlignment.Start, Evento_Pulsar_Grid_Info),
                            0, 2, iNumFila, iNumFila + 1);
                        // Stopwatch: the control spans columns 1 and 2; taps open popup_cronometre
                        // through Evento_Pulsar_Grid_Cronometro.
                        grdTareas.Children.Add(Utils.CreaCronometro(iCount.ToString(), sValor, Evento_Pulsar_Grid_Cronometro),
                            1, 3, iNumFila, iNumFila + 1);
                        break;
                    case "D": //REGISTRO FECHA
                        grdTareas.Children.Add(
                                CreaLabel(iCount.ToString(), sDesc, Color.Black, TextAlignment.Start, Evento_Pulsar_Grid_Info),
                                0, 1, iNumFila, iNumFila + 1);
                        // The date picker's changes are stored as dd/MM/yyyy by
                        // EventoFechaChanged.
                        grdTareas.Children.Add(
                            Utils.CreaRegistroFecha(iCount.ToString(), sValor, LayoutOptions.EndAndExpand, EventoFechaChanged),
                            1, 3, iNumFila, iNumFila + 1);
                        break;
                    case "E": //REGISTRO OPERACION
                        grdTareas.Children.Add(
                           CreaLabel(iCount.ToString(), sDesc, Color.Black, TextAlignment.Start, Evento_Pulsar_Grid_Info),
                           0, 1, iNumFila, iNumFila + 1);
                        // The result label has no tap handler of its own; the surrounding stack
                        // takes the tap. Adding it to lListaOperadores lets OperaLooping update
                        // it.
                        Label lblTMP = CreaLabel(iCount.ToString(), sValor, Color.Black, TextAlignment.End, null);
                        lblTMP.Margin = new Thickness(0, 0, 10, 0);
                        grdTareas.Children.Add(CreaLayoutOperacion(iCount.ToString(), lblTMP, Evento_PulsarGrid_Operacion),
                            1, 3, iNumFila, iNumFila + 1);
                        lListaOperadores.Add(lblTMP);
                        break;
                    case "F": //REGISTRO FECHA HORA EN AUTOMATICO
                        grdTareas.Children.Add(
                                CreaLabel(iCount.ToString(), sDesc, Color.Black, TextAlignment.Start, Evento_Pulsar_Grid_Info),
                                0, 1, iNumFila, iNumFila + 1);
                        // The page itself is passed to the automatic date-time control.
                        grdTareas.Children.Add(Utils.CreaFechaHoraAutomatico(iCount.ToString(), Color.Black, TextAlignment.End, this), 1, 3, iNumFila, iNumFila + 1);
                        break;
                    case "G": //REGISTRO LISTA
                        grdTareas.Children.Add(
                                CreaLabel(iCount.ToString(), sDesc, Color.Black, TextAlignment.Start, Evento_Pulsar_Grid_Info),
                                0, 1, iNumFila, iNumFila + 1);
                        // The picker loads its options in CcpTMP_OnFocus and stores the choice
                        // through RegistroListaChanged.
                        grdTareas.Children.Add(
                            Utils.CreaRegistroLista(iCount.ToString(), sDesc, sValor, CcpTMP_OnFocus, RegistroListaChanged),
                            1, 3, iNumFila, iNumFila + 1);
                        break;
                    case "H": //REGISTRO HORA EN AUTOMATICO
                        grdTareas.Children.Add(
                                CreaLabel(iCount.ToString(), sDesc, Color.Black, TextAlignment.Start, Evento_Pulsar_Grid_Info),
                                0, 1, iNumFila, iNumFila + 1);
                        grdTareas.Children.Add(Utils.CreaHoraAutomatico(iCount.ToString(), Color.Black, TextAlignment.End, this),
                            1, 3, iNumFila, iNumFila + 1);
                        break;
                    case "J": //REGISTRO LISTA MULTI
                        grdTareas.Children.Add(
                                CreaLabel(iCount.ToString(), sDesc, Color.Black, TextAlignment.Start, Evento_Pulsar_Grid_Info),
                                0, 1, iNumFila, iNumFila + 1);
                        // Same handlers as the single list; RegistroListaChanged stores
                        // MultiSelectedString when the modal is LISTAMULTI.
                        grdTareas.Children.Add(
                            Utils.CreaRegistroListaMulti(iCount.ToString(), sDesc, sValor, CcpTMP_OnFocus, RegistroListaChanged),
                            1, 3, iNumFila, iNumFila + 1);
                        break;
                    case "M": //REGISTRO HORATIPOZERO
                        grdTareas.Children.Add(
                                CreaLabel(iCount.ToString(), sDesc, Color.Black, TextAlignment.Start, Evento_Pulsar_Grid_Info),
                                0, 1, iNumFila, iNumFila + 1);
                        grdTareas.Children.Add(Utils.CreaRegistroHoraManual(iCount.ToString(), sValor), 1, 3, iNumFila, iNumFila + 1);
                        break;
                    case "N": //REGISTRO NUMERICO
                        grdTareas.Children.Add(
                            CreaLabel(iCount.ToString(), sDesc, Color.Black, TextAlignment.Start, Evento_Pulsar_Grid_Info),
                            0, 1, iNumFila, iNumFila + 1);
                        // Numeric: the keypad row goes in column 2 only, and taps go to
                        // Evento_PulsarGrid_31.
                        grdTareas.Children.Add(Utils.CreaTecladoNum(iCount.ToString(), sValor, Evento_PulsarGrid_31),
                            2, iNumFila);
                        break;
                    case "O": //REGISTRO TEXTO
                        grdTareas.Children.Add(CreaLabel(iCount.ToString(), sDesc, Color.Black, TextAlignment.Start, Evento_Pulsar_Grid_Info),
                            0, 1, iNumFila, iNumFila + 1);
                        grdTareas.Children.Add(Utils.CreaRegistroEditor(iCount.ToString(), sValor, Evento_Pulsar_Grid_Texto),
                            1, 3, iNumFila, iNumFila + 1);
                        break;
                    case "P": //REGISTRO ENTRY
                        grdTareas.Children.Add(CreaLabel(iCount.ToString(), sDesc, Color.Black, TextAlignment.Start, Evento_Pulsar_Grid_Info),
                            0, 1, iNumFila, iNumFila + 1);
                        grdTareas.Children.Add(Utils.CreaRegistroEntry(iCount.ToString(), sValor,Evento_PulsarGrid_Entry),
                            1, 3, iNumFila, iNumFila + 1);
                        break;
                    case "S": //SELECTOR
                        // Selector rows have no description label and span all three columns.
                        grdTareas.Children.Add(Utils.CreaRegistroSelector(iCount.ToString(), sDesc, sValor, CcpTMP_OnFocus, RegistroSelectorChanged), 
                            0, 3, iNumFila, iNumFila + 1);
                        break;
                    case "SA": //SELECTOR Agrupado
                        // The grouped selector shows sDescAgrupado instead of the record
                        // description, and its change reloads the values of the chosen group.
                        grdTareas.Children.Add(Utils.CreaRegistroSelectorAgrupado(iCount.ToString(), sDescAgrupado, sValor, RegistroSelectorAgrupadoChanged),
                            0, 3, iNumFila, iNumFila + 1);
                        break;
                    case "T": //REGISTRO ENTRY TelfoPosi
                        grdTareas.Children.Add(CreaLabel(iCount.ToString(), sDesc, Color.Black, TextAlignment.Start, Evento_Pulsar_Grid_Info),
                            0, 1, iNumFila, iNumFila + 1);
                        // Built the same way as type P, with the same entry handler.
                        grdTareas.Children.Add(Utils.CreaRegistroEntry(iCount.ToString(), sValor, Evento_PulsarGrid_Entry),
                            1, 3, iNumFila, iNumFila + 1);
                        break;
                    case "V": //REGISTRO TEXTO INFORMATIVO
                        grdTareas.Children.Add(
                            CreaLabel(iCount.ToString(), sDesc, Color.Black, TextAlignment.Start, Evento_Pulsar_Grid_Info),
                            0, 2, iNumFila, iNumFila + 1);
                        // The value label gets no tap handler, so it cannot be edited from the
                        // grid.
                        grdTareas.Children.Add(
                            CreaLabel(iCount.ToString(), sValor, Color.Black, TextAlignment.Center, null),
                            2, 3, iNumFila, iNumFila + 1);
                        break;
                    case "Z": //REGISTRO NUMERICO EN %
                        grdTareas.Children.Add(
                            CreaLabel(iCount.ToString(), sDesc, Color.Black, TextAlignment.Start, Evento_Pulsar_Grid_Info),
                            0, 2, iNumFila, iNumFila + 1);
                        // Same keypad as N; Evento_PulsarGrid_31 sets sinSigno for type Z.
                        grdTareas.Children.Add(Utils.CreaTecladoNum(iCount.ToString(), sValor, Evento_PulsarGrid_31),
                            2, iNumFila);
                        break;
                }
                // Moves past the content row so the separator goes on the next row.
                iNumFila++;

                grdTareas.Children.Add(Utils.CreaFrameSeparador(1, Color.LightGray), 0, 3, iNumFila, iNumFila + 1);
                iNumFila++;
            }
            // Advances for every call, drawn or not, so indexes stay aligned with the list.
            iCount++;
        }
        /// <summary>
        /// Draws two consecutive records on one grid line for PERIODICOS. Record iCount gives the
        /// description and a list value: a picker when the value is empty, otherwise an italic
        /// label that reopens the list when tapped. Record iCount + 1 gives a tick or a numeric
        /// keypad in column 2, chosen by its type. Both indexes are used, so iCount goes up by two.
        /// </summary>
        private void InsertaFila_Doble(string sDesc, string sValorPrincipal, string sValorSecundario, string sTipoCampSecundario)
        {
            //Valor Principal
            StackLayout stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Spacing = 0
            };

            StackLayout stack1 = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };
            // Tapping the description opens item help for the first record of the pair.
            Label lblDesc = CreaLabel(iCount.ToString(), sDesc, Color.Black, TextAlignment.Start, Evento_Pulsar_Grid_Info);
            lblDesc.VerticalOptions = LayoutOptions.FillAndExpand;
            lblDesc.HorizontalOptions = LayoutOptions.FillAndExpand;

            // This label's tap goes to Evento_PulsarGrid_35, which finds the picker next to it and
            // reopens its list.
            Label lblResult = CreaLabel(iCount.ToString(), sValorPrincipal, Color.Black, TextAlignment.Start, Evento_PulsarGrid_35);
            lblResult.VerticalOptions = LayoutOptions.FillAndExpand;
            lblResult.Margin = new Thickness(10, 0, 0, 3);
            lblResult.FontAttributes = FontAttributes.Italic;
            lblResult.FontSize = Variables.FontSizeGrid - 3;
            lblResult.HorizontalOptions = LayoutOptions.FillAndExpand;

            // The picker's customClassId holds the first record's index, which CcpTMP_OnFocus and
            // RegistroLista35_Changed parse back.
            CustomControlPicker ccpTMP = new CustomControlPicker
            {
                tipoControl = E_TipoPicker.CORTOSINLABEL,
                tipoModal = E_TipoModal.LISTA,
                tituloModal = Variables.lRegistrosCapitulo[iCount].Valor,
                customClassId = iCount.ToString(),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = Variables.FontSizeGrid
            };
            ccpTMP.OnFocus += CcpTMP_OnFocus;
            ccpTMP.OnIndexChanged += RegistroLista35_Changed;

            // Only one of picker and label is visible: an empty or null value shows the picker,
            // and any value shows the label.
            if (sValorPrincipal == null || sValorPrincipal == "")
            {
                lblResult.IsVisible = false;
            }
            else
            {
                ccpTMP.IsVisible = false;
            }
            stack1.Children.Add(lblDesc);
            stack1.Children.Add(lblResult);
            stack.Children.Add(stack1);
            stack.Children.Add(ccpTMP);
            // The composed stack spans columns 0 and 1, leaving column 2 for the second value.
            grdTareas.Children.Add(
                    stack,
                    0, 2, iNumFila, iNumFila + 1);
            // Advanced before the second widget, so it gets the odd index of the pair.
            iCount++;
            // A second-value type other than B or N gets no widget, but the line and index are
            // still used.
            switch (sTipoCampSecundario)
            {
                case "B": //TICK VERDE-ROJO-BLANCO
                    grdTareas.Children.Add(
                        Utils.CreaImatge(iCount.ToString(), Utils.SeleccionaImagenTick(sValorSecundario), 
                        Evento_PulsarGrid_32, true, 37, 37),
                        2, iNumFila);
                    break;
                case "N": //REGISTRO NUMERICO
                    grdTareas.Children.Add(Utils.CreaTecladoNum(iCount.ToString(), sValorSecundario, Evento_PulsarGrid_31),
                        2, iNumFila);
                    break;
            }

            iNumFila++;
            grdTareas.Children.Add(Utils.CreaFrameSeparador(1, Color.LightGray), 0, 3, iNumFila, iNumFila + 1);
            iCount++;
            iNumFila++;
        }
        /// <summary>
        /// Returns the stored value of the record at that list index; an index outside the list
        /// throws.
        /// </summary>
        private string BuscarValor(int iCodi)
        {
            return Variables.lRegistrosCapitulo[iCodi].ValorContingut;
        }
        /// <summary>
        /// Every edit of a value that feeds formulas goes through here, so all type E results are
        /// recomputed after each change.
        /// </summary>
        private void CanviaValor(int iCodi, string sNouValor)
        {
            Variables.lRegistrosCapitulo[iCodi].ValorContingut = sNouValor;

            OperaLooping();
        }
        /// <summary>
        /// Recomputes every type E result with Opera, repeating full passes until a pass changes
        /// nothing, because one formula can read another formula's result. A changed result clears
        /// that record's incident fields and image. Afterwards each result outside its MinValue to
        /// MaxValue range with no incident is queued, cleared from record and label, and the queue
        /// opens one Incidencias page for all of them.
        /// </summary>
        public async void OperaLooping()
        {
            string res;
            List<Cls_Param_Incidencia> lListaParam = new List<Cls_Param_Incidencia>();
            bool bCanvis = false;
            bool bExisteix = false;


            if (lListaOperadores.Count > 0)
            {
                do
                {
                    // Example: a result is listed before the result it reads; the first pass uses
                    // the old value, the second pass picks up the new one, and a third pass finds
                    // no change.
                    bCanvis = false;
                    foreach (Label lbl in lListaOperadores)
                    {
                        int iCodi = int.Parse(lbl.ClassId);
                        res = Opera(iCodi);
                        lbl.Text = res;
                        if (res != Variables.lRegistrosCapitulo[iCodi].ValorContingut)
                        {
                            // A new result invalidates any earlier incident, so type, action,
                            // comment and image are reset.
                            Variables.lRegistrosCapitulo[iCodi].ValorContingut = res;
                            Variables.lRegistrosCapitulo[iCodi].Incidencia_Tipo = -1;
                            Variables.lRegistrosCapitulo[iCodi].Incidencia_Accion = -1;
                            Variables.lRegistrosCapitulo[iCodi].Incidencia_Comentario = null;
                            Variables.lRegistrosCapitulo[iCodi].sImagen = "";
                            bCanvis = true;
                            lbl.TextColor = Color.Black;
                            lbl.Text = res;
                            // Recolours the label by incident state; after the reset above this is
                            // black.
                            PintaLabelOperacion(lbl, Variables.lRegistrosCapitulo[iCodi]);
                        }
                    }
                } while (bCanvis);

                // Range check runs only after all results have settled.
                foreach (Label lbl in lListaOperadores)
                {
                    int iCodi = int.Parse(lbl.ClassId);
                    try
                    {
                        // An empty result makes double.Parse throw, and the catch below skips that
                        // label. Example: range 2 to 8 with a result of 9.5 queues an incident and
                        // clears the value.
                        if (double.Parse(lbl.Text) < Variables.lRegistrosCapitulo[iCodi].MinValue ||
                            double.Parse(lbl.Text) > Variables.lRegistrosCapitulo[iCodi].MaxValue)
                        {
                            if (Variables.lRegistrosCapitulo[iCodi].Incidencia_Tipo == -1)
                            {
                                bExisteix = false;
                                foreach (Cls_Param_Incidencia item in lListaParam)
                                {
                                    if (item.Equals(Variables.lRegistrosCapitulo[iCodi]))
                                    {
                                        item.Valor = lbl.Text;
                                        bExisteix = true;
                                    }
                                }
                                if (!bExisteix)
                                {
                                    //Conformar lista para abrir incidencias en cadena
                                    Cls_Param_Incidencia tmpClsParam = new Cls_Param_Incidencia
                                    {
                                        Plan = oPlan,
                                        Capitulo = oCapitulo,
                                        TipoCap = iTipoCap,
                                        Valor = lbl.Text,
                                        Registre = Variables.lRegistrosCapitulo[iCodi],
                                        lblResultat = lbl
                                    };

                                    lListaParam.Add(tmpClsParam);
                                }
                                // The out-of-range value is cleared here; it travels only in the
                                // incident parameter's Valor.
                                Variables.lRegistrosCapitulo[iCodi].ValorContingut = "";
                                lbl.Text = "";
                            }
                        }
                    }
                    catch (Exception e) { }
                }
                // Opened once with the whole list, so several out-of-range results are handled in
                // one visit.
                if (lListaParam.Count > 0)
                {
                    //Abrir incidencias
                    await Navigation.PushAsync(new Incidencias(lListaParam));
                }
            }
        }
        /// <summary>
        /// Evaluates an arithmetic expression with DataTable.Compute, which reads "." as the
        /// decimal point: "2.5*4" gives 10.
        /// </summary>
        static double Evaluar(string expression)
        {
            DataTable table = new DataTable();
            return Convert.ToDouble(table.Compute(expression, string.Empty));
        }
        /// <summary>
        /// Computes the formula in the record's sOperacion, whose tokens are separated by single
        /// spaces and whose fields appear as "#number". Any referenced type D record turns on date
        /// mode, otherwise any referenced type Z record turns on percentage mode, and anything else
        /// is treated as plain arithmetic. Detection and numeric mode match "#number" against
        /// Item_Cod, while date and percentage modes use number minus 1 as a list index. Any
        /// failure returns an empty string.
        /// </summary>
        public static string Opera(int iNumListaReg)
        {
            string sOperacion = Variables.lRegistrosCapitulo[iNumListaReg].sOperacion;
            string[] result;
            int iCampIniOp;
            int iPrimerSigno = 1;
            int iPasoSigno = 2;
            string sTipCamp="";
            string sSigno;
            string sResult = "";
            int iPosReg;
            bool bHayRestaFecha = false;
            bool bHayPorcentaje = false;

            //Comprobar si es una operacion de fecha o una operacion normal
            foreach (Cls_Item item in Variables.lRegistrosCapitulo)
            {
                // The single & evaluates both sides, so sOperacion must not be null here; any record of
                // type "D" named in the formula switches the whole formula into date mode.
                if (item.Tipo.Equals("D") & Regex.IsMatch(sOperacion, "#" + item.Item_Cod.ToString() + @"(?!\d)"))
                {
                    // The first date field found is enough to stop the search.
                    bHayRestaFecha = true;
                    break;
                }
            }

            if(!bHayRestaFecha)
            {
                //Comprobar si es una operacion de porcentaje
                foreach (Cls_Item item in Variables.lRegistrosCapitulo)
                {
                    // Same match as the date check: "#1" matches "#1 " but not "#12".
                    if (item.Tipo.Equals("Z") & Regex.IsMatch(sOperacion, "#" + item.Item_Cod.ToString() + @"(?!\d)"))
                    {
                        bHayPorcentaje = true;
                        break;
                    }
                }
            }

            if (bHayRestaFecha)
            {
                if (sOperacion != "")
                {
                    //Separa los campos de la operacion
                    string[] stringSep = new string[] { " " };
                    result = sOperacion.Split(stringSep, StringSplitOptions.None);

                    //Buscar campo actual
                    iCampIniOp = int.Parse(result[0].Replace("#", "")) - 1;
                    sResult = Variables.lRegistrosCapitulo[iCampIniOp].ValorContingut;

                    sTipCamp = Variables.lRegistrosCapitulo[iCampIniOp].Tipo;
                    try
                    {
                        // Date fields come as a date token followed by a time token, so the sign
                        // sits two tokens in and repeats every four. For "#1 #2 - #3 #4" the loop
                        // starts at i = 2 with the sign "-".
                        if (sTipCamp == "D")
                        {
                            iPasoSigno = 4;
                            iPrimerSigno = 2;
                        }

                        for (int i = iPrimerSigno; i < result.Length; i += iPasoSigno)
                        {
                            sSigno = result[i];
                            // Number minus 1 of the token after the sign is the list index of the
                            // field being subtracted.
                            iPosReg = int.Parse(result[i + 1].Replace("#", "")) - 1;
                            // Starting fields of any other type leave sResult at their stored
                            // value.
                            switch (sTipCamp)
                            {
                                case "H":
                                case "M":
                                case "F":
                                    switch (sSigno)
                                    {
                                        case "-":

                                            DateTime dtFecha1, dtFecha2;
                                            TimeSpan tsDif;

                                            dtFecha1 = DateTime.Parse(sResult);
                                            dtFecha2 = DateTime.Parse(Variables.lRegistrosCapitulo[iPosReg].ValorContingut);
                                            tsDif = dtFecha1.Subtract(dtFecha2);

                                            // Differences above 99 hours are capped at "99:59:59".
                                            // Otherwise whole hours, minutes and seconds are
                                            // written: 26 h 5 min 3 s gives "26:05:03".
                                            if (tsDif.TotalHours > 99)
                                            {
                                                sResult = "99:59:59";
                                            }
                                            else
                                            {
                                                sResult = Math.Truncate(tsDif.TotalHours).ToString("00") + ":" + tsDif.Minutes.ToString("00") + ":" + tsDif.Seconds.ToString("00");
                                            }
                                            break;
                                    }
                                    break;
                                case "D":
                                    int iIniDif, iFinDif;

                                    // With "#1 #2 - #3 #4" at i = 2, iIniDif comes from "#2"
                                    // (first time) and iFinDif from "#4" (second time).
                                    iIniDif = int.Parse(result[i - 1].Replace("#", "")) - 1;
                                    iFinDif = int.Parse(result[i + 2].Replace("#", "")) - 1;

                                    // Joins date and time into one string, so DateTime.Parse reads
                                    // both together.
                                    sResult = sResult + " " + Variables.lRegistrosCapitulo[iIniDif].ValorContingut;

                                    switch (sSigno)
                                    {
                                        case "-":

                                            DateTime dtFecha1, dtFecha2;
                                            TimeSpan tsDif;

                                            dtFecha1 = DateTime.Parse(sResult);
                                            // The second point is likewise date plus time, taken
                                            // from the tokens after the sign.
                                            dtFecha2 = DateTime.Parse(Variables.lRegistrosCapitulo[iPosReg].ValorContingut + " " + Variables.lRegistrosCapitulo[iFinDif].ValorContingut);
                                            tsDif = dtFecha1.Subtract(dtFecha2);

                                            if (tsDif.TotalHours > 99)
                                            {
                                                sResult = "99:59:59";
                                            }
                                            else
                                            {
                                                sResult = Math.Truncate(tsDif.TotalHours).ToString("00") + ":" + tsDif.Minutes.ToString("00") + ":" + tsDif.Seconds.ToString("00");
                                            }
                                            break;
                                    }
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A bad date, a missing token or an index out of range all end up as an
                        // empty result.
                        sResult = "";
                    }
                }
            }else if(bHayPorcentaje){
                //Si la operación es de porcentajes
                if (sOperacion != "")
                {
                    //Se separa la operación en el tipo de campo a cambiar(Valor principal ó Fijo), 
                    //El valor a calcular del porcentaje(Secundario) y su operador (%,+,-,*,/)
                    string[] stringSep = new string[] { " " };
                    result = sOperacion.Split(stringSep, StringSplitOptions.None);

                    //Buscar campo actual
                    iCampIniOp = int.Parse(result[0].Replace("#", "")) - 1;
                    // The starting field's stored value is the percentage being compared.
                    sResult = Variables.lRegistrosCapitulo[iCampIniOp].ValorContingut;

                    //Si el campo de la evaluación es de tipo porcentaje (Z)
                    sTipCamp = Variables.lRegistrosCapitulo[iCampIniOp].Tipo;
                    try
                    {
                        // Kept the same as date mode; it only applies when the starting field is
                        // type D.
                        if (sTipCamp == "D")
                        {
                            iPasoSigno = 4;
                            iPrimerSigno = 2;
                        }

                        for (int i = iPrimerSigno; i < result.Length; i += iPasoSigno)
                        {
                            sSigno = result[i];
                            iPosReg = int.Parse(result[i + 1].Replace("#", "")) - 1;
                            //Para cada campo se comprueba si 
                            //lo que hay calcular es el principal (sResult) o el secundario(lRegistrosCapitulo[iPosReg])

                            //De momento la app solo es usable para cambiar el Campo Principal (sResult)
                            if (sTipCamp == "Z")
                            {
                                // Only the "%" operator is computed; other signs leave sResult at
                                // the starting value.
                                switch (sSigno)
                                {
                                    case "%":
                                        double dPorcentaje = double.Parse(sResult);
                                        double dCampoSec = double.Parse(Variables.lRegistrosCapitulo[iPosReg].ValorContingut);
                                        // Gives how far the first value is below the second, as a
                                        // percentage of the second. Example: first 75 and second
                                        // 90 give (90 - 75) / 90 * 100 = 16.666..., written as
                                        // "16.67%".
                                        double resultado = ((dCampoSec - dPorcentaje) / dCampoSec) * 100;
                                        sResult = string.Format("{0:0.##}", resultado) + "%";
                                        break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Also catches a second value of zero or a non-numeric value.
                        sResult = "";
                    }
                }
            }
            else
            {
                //Operaciones Numericas
                // Each "#code" (not followed by another digit, so #1 leaves #12 alone) is replaced
                // by that record's value. Empty values are skipped, so any reference left
                // unreplaced keeps its "#" and produces an empty result.
                foreach (Cls_Item item in Variables.lRegistrosCapitulo)
                {
                    if (item.ValorContingut == "") { continue; }
                    sOperacion = Regex.Replace(sOperacion, "#" + item.Item_Cod.ToString() + @"(?!\d)", m => item.ValorContingut);
                }
                // Any "#" left means a field was empty or unknown, so no number is produced.
                if (!sOperacion.Contains("#"))
                {
                    try
                    {
                        // Commas become dots for DataTable. Example: "#1 + #2" with values 1.5 and
                        // 2,25 gives "1.5 + 2.25", which is 3.75.
                        double dblResult = Evaluar(sOperacion.Replace(",", "."));
                        // Whole results are written without decimals (4 gives "4"); others are
                        // rounded to two places. ToString uses the current culture, so the decimal
                        // mark may be a comma.
                        if (dblResult != Math.Floor(dblResult))
                        {
                            sResult = Math.Round(Convert.ToDecimal(dblResult), 2).ToString();
                        }
                        else
                        {
                            sResult = dblResult.ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        sResult = "";
                    }
                }
                else
                {
                    sResult = "";
                }
            }
            return sResult;
        }
        /// <summary>
        /// Loads the options of the record's list (Sgc_Cod) into Variables.lListaSel and refills
        /// the picker with them, each with an empty code. The modal opens only when the load
        /// succeeds; the overlay is hidden either way.
        /// </summary>
        private async void CcpTMP_OnFocus(object sender, EventArgs e)
        {
            CustomControlPicker cPicker = (CustomControlPicker)sender;
            int intCodi = int.Parse(cPicker.customClassId);
            modalCargando.Text = Utils.Mensaje("I_Cargando");
            modalCargando.IsVisible = true;

            if (await Utils.CargaLista(Variables.lRegistrosCapitulo[intCodi].Sgc_Cod))
            {
                cPicker.ClearList();
                foreach (string item in Variables.lListaSel)
                {
                    cPicker.Add(item, "");
                }
                cPicker.Abre_Modal();
            }
            modalCargando.IsVisible = false;
        }
        /// <summary>
        /// Fills the picker with the groups from Variables.lSelectorMultiPeriodico, using each
        /// Linea as code. RegistroSelectorAgrupadoChanged parses that code back. With no groups the
        /// modal does not open.
        /// </summary>
        private void CcpTMP_OnFocusAgrupa(object sender, EventArgs e)
        {
            CustomControlPicker cPicker = (CustomControlPicker)sender;
            modalCargando.Text = Utils.Mensaje("I_Cargando");
            modalCargando.IsVisible = true;

            if (Variables.lSelectorMultiPeriodico.Count > 0)
            {
                cPicker.ClearList();
                foreach (Cls_Item item in Variables.lSelectorMultiPeriodico)
                {
                    cPicker.Add(item.Valor, item.Linea.ToString());
                }
                cPicker.Abre_Modal();
            }
            modalCargando.IsVisible = false;
        }
        /// <summary>
        /// Reports whether the user has entered anything: true as soon as a record of any type
        /// other than F, H, D or M has a value other than "". A null value also counts as entered.
        /// An empty list returns false.
        /// </summary>
        private bool bCanvis()
        {
            foreach (Cls_Item item in Variables.lRegistrosCapitulo)
            {
                switch (item.Tipo)
                {
                    case "F":
                    case "H":
                    case "D":
                    case "M": //Cronometros
                        break;
                    default:
                        if(item.ValorContingut != "")
                        {
                            return true;
                        }
                        break;
                }
            }
            return false;
        }
        #endregion

        #region public Metodos
        /// <summary>
        /// Builds the grid's standard text label, with the code in ClassId, the grid font size and
        /// at most three lines before the tail is cut. A tap recognizer is added only when a
        /// handler is given, so a null handler gives a plain label.
        /// </summary>
        public static Label CreaLabel(string codigo, string textoDesc, Color colorTexto, TextAlignment centradoTexto, EventHandler EventoPulsar)
        {
            TapGestureRecognizer gestureReconizerPulsado = new TapGestureRecognizer();
            Label tmpLabelDesc = new Label
            {
                Text = textoDesc,
                ClassId = codigo,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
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
                gestureReconizerPulsado.Tapped += EventoPulsar;
                tmpLabelDesc.GestureRecognizers.Add(gestureReconizerPulsado);
            }

            return tmpLabelDesc;
        }
        /// <summary>
        /// Wraps a type E result label in a white stack that takes the tap, setting the label's
        /// width to 50 and aligned to the end. sCodi must be a valid list index, because the colour
        /// is read from that record.
        /// </summary>
        public static StackLayout CreaLayoutOperacion(string sCodi, Label lbl, EventHandler EventoPulsar)
        {
            TapGestureRecognizer gestureReconizerPulsado = new TapGestureRecognizer();
            gestureReconizerPulsado.Tapped += new EventHandler(EventoPulsar);

            lbl.HorizontalOptions = LayoutOptions.End;
            lbl.VerticalOptions = LayoutOptions.CenterAndExpand;
            lbl.BackgroundColor = Color.White;
            lbl.WidthRequest = 50; 
            
            PintaLabelOperacion(lbl, Variables.lRegistrosCapitulo[int.Parse(sCodi)]);

            StackLayout stack = new StackLayout
            {
                ClassId = sCodi,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };

            stack.GestureRecognizers.Add(gestureReconizerPulsado);
            stack.Children.Add(lbl);

            return stack;
        }
        /// <summary>
        /// Red text marks a result with an incident (Incidencia_Tipo other than -1); black means
        /// none.
        /// </summary>
        public static void PintaLabelOperacion(Label lbl, Cls_Item item)
        {
            if (item.Incidencia_Tipo != -1)
            {
                lbl.TextColor = Color.Red;
            }
            else
            {
                lbl.TextColor = Color.Black;
            }
        }
        #endregion

        #region Control de Cambios en Componentes
        /// <summary>
        /// Stores a list choice: the joined multiple selection for LISTAMULTI, the selected
        /// description otherwise. A single LISTA choice then runs CargaProductoDeProveedor, which
        /// may fill another field and always repaints the grid.
        /// </summary>
        private void RegistroListaChanged(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(CustomControlPicker))
            {
                CustomControlPicker ccpTMP = (CustomControlPicker)sender;
                string Codi = ccpTMP.customClassId;
                if (ccpTMP.tipoModal == E_TipoModal.LISTAMULTI)
                {
                    Variables.lRegistrosCapitulo[int.Parse(Codi)].ValorContingut =
                        ccpTMP.MultiSelectedString;
                }
                else
                {
                    Variables.lRegistrosCapitulo[int.Parse(Codi)].ValorContingut =
                        ccpTMP.getDescSeleccionado();
                }

                if (ccpTMP.tipoModal == E_TipoModal.LISTA)
                {
                    CargaProductoDeProveedor(Codi);
                }
            }
        }
        /// <summary>
        /// Stores the selected description directly in the record, without recomputing formulas.
        /// </summary>
        private void RegistroSelectorChanged(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(CustomControlPicker))
            {
                CustomControlPicker ccpTMP = (CustomControlPicker)sender;
                string Codi = ccpTMP.customClassId;
                Variables.lRegistrosCapitulo[int.Parse(Codi)].ValorContingut =
                    ccpTMP.getDescSeleccionado();
            }
        }
        /// <summary>
        /// The selected code is a group Linea. It marks that group's description, makes it the
        /// current group in iLinSelector, reloads the records for that group by chapter type, and
        /// repaints on success. An empty code only clears the picker list.
        /// </summary>
        private async void RegistroSelectorAgrupadoChanged(object sender, EventArgs e)
        {
            bool bCont = true;
            if (sender.GetType() == typeof(CustomControlPicker))
            {
                CustomControlPicker ccpTMP = (CustomControlPicker)sender;
                string Codi = ccpTMP.getCodigoSeleccionado();

                if (Codi != "")
                {
                    foreach (Cls_Item item in Variables.lSelectorMultiPeriodico)
                    {
                        if (item.Linea == int.Parse(Codi))
                        {
                            item.ValorContingut = ccpTMP.getDescSeleccionado();
                        }
                    }
                    iLinSelector = int.Parse(Codi);
                    switch (iTipoCap)
                    {
                        case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALCONGELADOS:
                        case (int)E_TipoCapitulo.MASTERPLANNING_CONTROLTEMPERATURAS2HORAS:
                            bCont = await Utils.CargaItemsValorEsporadicas(oPlan.Codigo, oCapitulo.Codigo, int.Parse(Codi), iTipoCap);
                            break;
                        case (int)E_TipoCapitulo.PERIODICOS_MULTIVALOR:
                            bCont = await Utils.CargaItemsValorPeriodicosMultiValor(oPlan.Codigo, oCapitulo.Codigo, int.Parse(Codi));
                            break;
                        case (int)E_TipoCapitulo.PAUS_INCICENTS:
                            // Unlike CargaGrid, phase 1 is passed as a literal here, not
                            // Variables.iFaseActual.
                            bCont = await Utils.CargaItemsValorStandBy(oPlan.Codigo, oCapitulo.Codigo, -1, int.Parse(Codi), 1);
                            break;
                    }

                    if (bCont)
                    {
                        RePintaComponents();
                    }
                    else
                    {
                        Utils.GestionaError(Utils.Mensaje("E_ErrorGuardaItem"));
                    }
                }
                // Cleared after every change, so CcpTMP_OnFocusAgrupa or CcpTMP_OnFocus refills it
                // on the next open.
                ccpTMP.ClearList();
            }
        }
        /// <summary>
        /// Stores the double row's list choice and shows it in the italic label next to the picker.
        /// The path follows InsertaFila_Doble: the picker's parent is the outer stack, its child 0
        /// is the vertical stack, and that stack's child 1 is the label. The picker itself stays
        /// visible here.
        /// </summary>
        private void RegistroLista35_Changed(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(CustomControlPicker))
            {
                CustomControlPicker ccpTMP = (CustomControlPicker)sender;
                string Codi = ccpTMP.customClassId;
                Variables.lRegistrosCapitulo[int.Parse(Codi)].ValorContingut =
                    ccpTMP.getDescSeleccionado();

                Label lbl = (Label)((StackLayout)((StackLayout)ccpTMP.Parent).Children[0]).Children[1];
                lbl.Text = ccpTMP.getDescSeleccionado();
                lbl.IsVisible = true;

                ccpTMP.ClearList();
            }
        }
        /// <summary>
        /// The ClassId holds the record index, and the date is stored as dd/MM/yyyy. It is written
        /// straight to the record, so formulas are not recomputed.
        /// </summary>
        private void EventoFechaChanged(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(CustomDatePicker))
            {
                CustomDatePicker cDate = (CustomDatePicker)sender;
                int intTMP = int.Parse(cDate.ClassId);
                Variables.lRegistrosCapitulo[intTMP].ValorContingut = cDate.Date.ToString("dd/MM/yyyy");
            }
        }
        /// <summary>
        /// Only an exact CustomEntry sender is stored; the text goes straight into the record
        /// without recomputing formulas.
        /// </summary>
        private void Actualitza_Text(object sender, TextChangedEventArgs e)
        {
            if (sender.GetType() == typeof(CustomEntry))
            {
                CustomEntry tmpEntry = (CustomEntry)sender;
                Variables.lRegistrosCapitulo[int.Parse(tmpEntry.ClassId)].ValorContingut = tmpEntry.Text;
            }
        }
        /// <summary>
        /// Saves with the stored collaborator, as the save button does, and closes the page on OK.
        /// PAUSADO stays silent, since another mandatory incident page is open. OnAppearing calls
        /// it when an incident comes back as CREADA.
        /// </summary>
        public async void GuardaRegistrosColab()
        {
            modalCargando.Text = Utils.Mensaje("I_Cargando");
            modalCargando.IsVisible = true;

            E_EstadoGuardarRegistros Resultado = await GuardaRegistros(Variables.colaborador);            
            if (Resultado == E_EstadoGuardarRegistros.OK)
            {
                Variables.bTimerActivo = false; 
                await Navigation.PopAsync();
            }
            else if(Resultado != E_EstadoGuardarRegistros.PAUSADO)
            {
                Utils.GestionaError(Utils.Mensaje("E_ErrorGuardaItem"));
            }
            modalCargando.IsVisible = false;
        }
        /// <summary>
        /// Receives the keypad's result for the row kept in tmpStack and shows it in the row's
        /// label. An empty string or "-" clears the record and shows the placeholder again. A value
        /// inside the record's range is stored through CanviaValor in green; a value outside it
        /// opens the incident page instead.
        /// </summary>
        public async void PosaNumCalculadora(string numero)
        {
            Label lblRetorno = (Label)tmpStack.Children[1];
            lblRetorno.Text = numero;

            int intCodi = int.Parse(lblRetorno.ClassId);
            // Both cases count as no value; tmpStack is released, since this row is done.
            if (numero.Equals("") || numero.Equals("-"))
            {
                CanviaValor(intCodi, "");
                tmpStack.Children[0].IsVisible = true;
                tmpStack.Children[1].IsVisible = false;
                MenuRegistre.tmpStack = null;
                return;
            }
            else
            {
                tmpStack.Children[0].IsVisible = false;
                tmpStack.Children[1].IsVisible = true;
            }
            //Comprovar si està fora de rang o no
            double minimo = Variables.lRegistrosCapitulo[intCodi].MinValue;
            double maximo = Variables.lRegistrosCapitulo[intCodi].MaxValue;
            // When MinValue equals MaxValue there is no upper limit. Example: range 0 to 0 accepts
            // 12, while range 2 to 8 sends 9 to an incident. A non-numeric string makes
            // double.Parse throw.
            if (double.Parse(numero) < minimo || (double.Parse(numero) > maximo && minimo != maximo))
            {
                modalCargando.IsVisible = true;

                //Cargar incidencia
                Cls_Param_Incidencia tmpClsParam = new Cls_Param_Incidencia
                {
                    Plan = oPlan,
                    Capitulo = oCapitulo,
                    TipoCap = iTipoCap,
                    Registre = Variables.lRegistrosCapitulo[intCodi],
                    Valor = numero
                };
                // In PERIODICOS the list choice of the pair (index minus 1) goes as the incident
                // subtitle.
                if (iTipoCap == (int)E_TipoCapitulo.PERIODICOS)
                {
                    tmpClsParam.SubTitulo = Variables.lRegistrosCapitulo[intCodi - 1].ValorContingut;
                }
                bIncidenciaAbierta = true;
                // The number reaches the incident only as Valor; the record keeps its old value.
                await Navigation.PushAsync(new Incidencias(tmpClsParam));
            }
            else
            {
                CanviaValor(intCodi, numero);
                lblRetorno.TextColor = Color.Green;
            }
        }
        #endregion

        #region Modal Proveedor-Item
        /// <summary>
        /// Chapter parameter "32" must split on "#" into exactly three parts, such as "x#5#7".
        /// Parts 1 and 2 name the source and target Item_Cod values; part 0 is not used. Only when
        /// the changed record has Item_Cod 5 does the first record with Item_Cod 7 get
        /// Utils.CargaProveedor of the changed value. The grid is repainted in every case.
        /// </summary>
        public async void CargaProductoDeProveedor(string sClassId)
        {
            int iCampoLista1 = -1, iCampoLista2 = -1;
            bool bCont = true;
            Cls_Item cItem1 = new Cls_Item();

            modalCargando.Text = Utils.Mensaje("I_Cargando");
            modalCargando.IsVisible = true;

            string sValorTMP = await Utils.DevuelveValorCapituloParametroTCS(oPlan.Codigo, oCapitulo.Codigo, "32");
            // An empty parameter splits into one part, so the three-part check below also fails.
            if (sValorTMP == "")
            {
                bCont = false;
            }

            if (sValorTMP.Split('#').Length == 3)
            {
                iCampoLista1 = int.Parse(sValorTMP.Split('#')[1]);
                iCampoLista2 = int.Parse(sValorTMP.Split('#')[2]);

                // The changed record is found by the picker's customClassId, which is its list
                // index.
                cItem1 = Variables.lRegistrosCapitulo[int.Parse(sClassId)];
            }
            else
            {
                bCont = false;
            }

            if (bCont)
            {
                if (cItem1.Item_Cod == iCampoLista1)
                {
                    bCont = true;
                }
                else
                {
                    bCont = false;
                }
            }

            if(bCont)
            {
                foreach (Cls_Item item in Variables.lRegistrosCapitulo)
                {
                    if (item.Item_Cod == iCampoLista2)
                    {
                        // Only the first record with the target code is filled; the loop stops
                        // there.
                        item.ValorContingut = await Utils.CargaProveedor(cItem1.ValorContingut);
                        break;
                    }
                }
            }

            // Runs even when nothing changed, so the chosen list value is redrawn from the record.
            RePintaComponents();
            modalCargando.IsVisible = false;
        }

        #endregion

        #region Botón atrás
        /// <summary>
        /// Ignores repeated presses until the timer clears FlagSalir. Otherwise it closes the first
        /// visible popup in a fixed order and unlocks rotation. With no popup open it asks before
        /// leaving if data was entered, or runs the default back action when nothing was. Every
        /// path except that last one returns true, so the press is consumed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!FlagSalir)
            {
                FlagSalir = true;
                // Returning false from the callback makes the timer fire only once, after
                // Variables.TiempoFlagBotonAtras milliseconds.
                Device.StartTimer(TimeSpan.FromMilliseconds(Variables.TiempoFlagBotonAtras), () =>
                {
                    FlagSalir = false;
                    return (false);
                });
                if (this.popup_teclado_num.IsVisible)
                {
                    this.popup_teclado_num.IsVisible = false;
                    DependencyService.Get<IScreenOrientation>().EnableRotation();
                }
                else if (this.popup_img_tick.IsVisible)
                {
                    this.popup_img_tick.IsVisible = false;
                    DependencyService.Get<IScreenOrientation>().EnableRotation();
                }
                else if (this.popup_info.IsVisible)
                {
                    DependencyService.Get<IScreenOrientation>().EnableRotation();
                    this.popup_info.IsVisible = false;
                }
                else if (this.popup_selecciona.IsVisible)
                {
                    DependencyService.Get<IScreenOrientation>().EnableRotation();
                    this.popup_selecciona.IsVisible = false;
                }
                else if (this.popup_modaltext.IsVisible)
                {
                    DependencyService.Get<IScreenOrientation>().EnableRotation();
                    this.popup_modaltext.IsVisible = false;
                }
                else if (this.popup_cronometre.IsVisible)
                {
                    DependencyService.Get<IScreenOrientation>().EnableRotation();
                    this.popup_cronometre.IsVisible = false;
                }
                else if (this.popup_modalentry.IsVisible)
                {
                    DependencyService.Get<IScreenOrientation>().EnableRotation();
                    this.popup_modalentry.IsVisible = false;
                }
                else
                {
                    if (bCanvis())
                    {
                        // The question is asynchronous while this override must return at once, so
                        // it runs on the main thread after true has been returned.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            string pregunta = await Utils.ModalPregunta(this, "SORTIRSENSEGUARDAR");
                            if (pregunta != null && pregunta.Equals(Utils.Mensaje("T_Si")))
                            {
                                Variables.bTimerActivo = false;
                                await this.Navigation.PopAsync();
                            }
                        });
                    }
                    else
                    {
                        return base.OnBackButtonPressed();
                    }
                }
            }
            return true;
        }
        #endregion

        #region Volver atrás sistema
        /// <summary>
        /// After an Incidencias page closes, this resumes or cancels the pending save by
        /// Variables.estadoIncidencia and repaints the grid so colours and ticks show the new
        /// incident data. On first display bIncidenciaAbierta is false and nothing of this runs.
        /// </summary>
        protected override void OnAppearing()
        {
            if(bIncidenciaAbierta)
            {
                //Lanzar Guardar...
                if(Variables.estadoIncidencia == E_EstGuardInciObli.CREADA)
                {
                    // GuardaRegistrosColab is async void, so the repaint below runs while the save
                    // is still going on.
                    GuardaRegistrosColab();
                }
                else if(Variables.estadoIncidencia == E_EstGuardInciObli.ABIERTA)
                {
                    //Quitar variable incidencia abierta
                    Variables.estadoIncidencia = E_EstGuardInciObli.NOTIENE;
                }

                // Needed because the incident page may have changed values or incident fields of
                // records shown here.
                RePintaComponents();
                bIncidenciaAbierta = false;
            }
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Also runs when an Incidencias page is pushed over this one, not only when the page
            // is closed.
            Variables.bTimerActivo = false;
        }
        #endregion

        #region Metodos Utiles
        /// <summary>
        /// Asks for camera or gallery and returns the photo as Base64 with its file name. On cancel
        /// or failure it returns null, so the caller leaves the stored value as it was.
        /// </summary>
        private async Task<Cls_Documento_Adjunto> PideFotoUsuario_DocAdj()
        {
            // Returned only if a file was obtained; otherwise the method returns null.
            Cls_Documento_Adjunto cDocAdj = new Cls_Documento_Adjunto();
            MediaFile file = null;

            string sEleccFoto = await Utils.ModalPregunta(this, "CAMERAGALERIA");
            string sRuta = "";
            if (sEleccFoto != null)
            {
                // Only the localized camera text picks the camera; any other answer from the modal
                // picks the gallery.
                if (sEleccFoto.Equals(Utils.Mensaje("T_Camara")))
                {
                    // Errors from the media plugin are caught and leave file null, which the
                    // caller sees as a cancel.
                    try {
                        file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            SaveMetaData = false, //no guardar los datos meta del archivo (Posicion, etc)
                            PhotoSize = PhotoSize.Custom,
                            CustomPhotoSize = 20 //Calidad de la imagen a comprimir
                        });
                    }
                    catch (Exception ex) { }
                }
                else {
                    try {
                        file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                        {
                            SaveMetaData = false, //no guardar los datos meta del archivo (Posicion, etc)
                            PhotoSize = PhotoSize.Custom,
                            CustomPhotoSize = 20 //Calidad de la imagen a comprimir
                        });
                    }
                    catch (Exception ex) { }
                }

                if (file != null)
                {
                    // The whole picture is read into memory before Base64 encoding, so the stored
                    // value grows with the file size.
                    byte[] imageAsByte = File.ReadAllBytes(file.Path);
                    sRuta = file.Path;
                    // The name is the last path segment after "/": "a/b/foto.jpg" gives
                    // "foto.jpg", which Evento_PulsarGrid_Adjunto later shows as "foto".
                    sRuta = sRuta.Split('/')[sRuta.Split('/').Length - 1];

                    cDocAdj.Base64Doc = Convert.ToBase64String(imageAsByte);
                    cDocAdj.NomDoc = sRuta;
                }
            }
            return file == null ? null : cDocAdj;
        }
        #endregion
    }
}
