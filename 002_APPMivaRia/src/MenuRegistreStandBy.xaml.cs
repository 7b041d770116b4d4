/*
 * Shows and edits one stand-by record of a plan and chapter. The constructor reads the step, line
 * and multi id. CargaGrid loads the chapter items into Variables.lRegistrosCapitulo, and
 * RePintaComponents draws them as read-only earlier steps, the editable current step and
 * calculated operations. Each row's controls carry their item's list index in ClassId, and
 * handlers write values back through that index. CanviaValor also reruns OperaLooping, which
 * recomputes results with Opera and opens incidents for out-of-range ones. Saving validates the
 * items, may pause for a pending incident, stores the step and, on the last step, converts the
 * record to values.
 */
using APP_MivaRia.Clases;
using APP_MivaRia.UserControls;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuRegistreStandBy : ContentPage
    {
        /// <summary>
        /// Plan and chapter of the record being edited, set by the constructor and read by every
        /// load, save and incident call. Because they are static, they always hold the values of
        /// the most recently constructed page.
        /// </summary>
        private static Cls_StrCodigo_Descripcion oPlan;
        private static Cls_StrCodigo_Descripcion oCapitulo;
        /// <summary>
        /// Result labels of "E" rows, rebuilt on every redraw. OperaLooping walks this list, and
        /// each label's ClassId is the index of its item in Variables.lRegistrosCapitulo.
        /// </summary>
        private static List<Label> lListaOperadores = new List<Label>();
        /// <summary>
        /// Set to true just before an incidents page is pushed from a tick, keypad or save.
        /// OnAppearing uses it to redraw the rows once on return, then clears it.
        /// </summary>
        private static bool bIncidenciaAbierta = false;
        /// <summary>
        /// Running list index used while rows are drawn. RePintaComponents resets it to 0, and it
        /// goes up by one per item, whether or not the item is drawn. Each control's ClassId
        /// therefore matches the item's position in Variables.lRegistrosCapitulo.
        /// </summary>
        private static int iCount = 0;
        /// <summary>
        /// Numeric stack whose keypad is open. Evento_PulsarGrid_31 sets it, and PosaNumCalculadora
        /// reads it when the keypad sends its result back.
        /// </summary>
        private static StackLayout tmpStack;
        /// <summary>
        /// Tick image whose choice popup is open. Evento_PulsarGrid_32 sets it, and
        /// Evento_PulsarGrid_32_Modal reads it and sets it back to null.
        /// </summary>
        private static Image tmpImatge;
        /// <summary>
        /// ClassId of the tick that opened the choice popup. The red option uses it to find the
        /// item for its incident.
        /// </summary>
        private static string sCodiRegistre;
        /// <summary>
        /// Multi id of the record. It is stamped on every item before saving and passed when the
        /// record is deleted or converted to values.
        /// </summary>
        private static int iMultiId;
        private static string sTituloStandBy;
        /// <summary>
        /// Line description. It forms part of the title and is sent again when the step is saved
        /// and when the record is converted.
        /// </summary>
        private static string sDescLin;
        /// <summary>
        /// Line number of the record. It is used by CargaGrid, the delete action and the final
        /// conversion to values.
        /// </summary>
        private static int iLinea;
        /// <summary>
        /// Back-button debounce flag. It stays true for Variables.TiempoFlagBotonAtras milliseconds
        /// after a press, so presses in that window are swallowed.
        /// </summary>
        private bool FlagSalir;

        /// <summary>
        /// Reads the parameter row by the positions in E_ColConsultaStandBy, and int.Parse throws
        /// on a non-numeric line, step or multi id. The static fields are filled before
        /// InitializeComponent and Inicialitza, because the load started there reads them.
        /// </summary>
        public MenuRegistreStandBy(Cls_StrCodigo_Descripcion Plan, Cls_StrCodigo_Descripcion Capitulo, List<string> ParametrosStandBy)
        {
            oPlan = Plan;
            oCapitulo = Capitulo;
            iLinea = int.Parse(ParametrosStandBy[(int)E_ColConsultaStandBy.SPPILIN]);
            // The stored step number is the last one completed, so the step being edited is one
            // higher. For example, NUMPASO "2" gives current step 3, and the title ends with the
            // T_fase text and 3.
            Variables.iFaseActual = int.Parse(ParametrosStandBy[(int)E_ColConsultaStandBy.NUMPASO]) + 1;
            iMultiId = int.Parse(ParametrosStandBy[(int)E_ColConsultaStandBy.MULTIID]);
            sDescLin = ParametrosStandBy[(int)E_ColConsultaStandBy.LINDESC];
            sTituloStandBy = ParametrosStandBy[(int)E_ColConsultaStandBy.FECHA] + " " + sDescLin;
            sTituloStandBy = sTituloStandBy + " " + Utils.Mensaje("T_fase") + " " + Variables.iFaseActual;
            InitializeComponent();
            Inicialitza();
        }
        
        #region Metodes
        /// <summary>
        /// Inicialitza la pantalla.
        /// </summary>
        private void Inicialitza()
        {
            Variables.bPuedoPasarONOFF = false;
            // The page has no navigation bar. Leaving goes through Evento_Pulsar or
            // OnBackButtonPressed, which both check for unsaved values first.
            NavigationPage.SetHasNavigationBar(this, false);

            //Plan
            lblPlan.ClassId = oPlan.Codigo;
            lblPlan.Text = oPlan.Descripcion;
            // Font sizes are relative to Variables.FontSizeGrid: the plan is one point larger, the
            // chapter uses the base size and the title is one point smaller.
            lblPlan.FontSize = Variables.FontSizeGrid + 1;
            //Capitulo
            lblCap.ClassId = oCapitulo.Codigo;
            lblCap.Text = oCapitulo.Descripcion;
            lblCap.FontSize = Variables.FontSizeGrid;
            lblTituloRegistro.Text = sTituloStandBy;
            lblTituloRegistro.FontSize = Variables.FontSizeGrid - 1;
            Variables.bTimerActivo = false;
            // CargaGrid is async void, so Inicialitza and the constructor return before the items
            // arrive, with the loading overlay still showing.
            CargaGrid();
        }

        /// <summary>
        /// Carga la lista de registros del capitulo y los representa al grid
        /// </summary>
        private async void CargaGrid()
        {
            // The overlay covers the whole load. On success the rows are redrawn first, then
            // OperaLooping runs, because it needs the result labels that RePintaComponents
            // collects into lListaOperadores. On failure an error is shown and the stacks keep
            // whatever they held.
            modalCargando.Text = Utils.Mensaje("I_Cargando");
            modalCargando.IsVisible = true;
            if (await Utils.CargaItemsValorStandBy(oPlan.Codigo, oCapitulo.Codigo, iMultiId, iLinea, Variables.iFaseActual))
            {
                RePintaComponents();
                OperaLooping();
            }
            else
            {
                Utils.GestionaError(Utils.Mensaje("E_ErrorDatosWs"));//error al cargar los registros
            }
            modalCargando.IsVisible = false;
        }

        /// <summary>
        /// Actualitza el grid.
        /// </summary>
        private void RePintaComponents()
        {
            // Becomes true at the first operation row (step -1), so the switch from current-step
            // rows to operation rows is handled only once.
            bool bOperaciones = false;
            // All three stacks and lListaOperadores are emptied and iCount is reset. InsertaFila
            // re-adds every row and every result label, so a redraw never duplicates controls or
            // shifts ClassIds.
            modalCargando.IsVisible = true;
            lListaOperadores.Clear();
            iCount = 0;
            stackFasesAnt.Children.Clear();
          
            stackFaseActual.Children.Clear();
            stackOperaciones.Children.Clear();
            
            foreach (Cls_Item item in Variables.lRegistrosCapitulo)
            {
                
                // A step number of -1 marks a calculated operation row. Lower step numbers are
                // earlier steps shown read-only, and an equal one is the current editable step.
                // Later steps are not drawn, but keep their index (iCount).
                if (item.iNumPaso == -1)
                {
                    if (bOperaciones == false)
                    {
                        // Removes the thin separator that InsertaFila put after the last
                        // current-step row and opens the operations section with a thicker one.
                        // This relies on at least one current-step row having been drawn before
                        // the first operation row.
                        stackFaseActual.Children.Remove(stackFaseActual.Children[stackFaseActual.Children.Count - 1]);
                        stackOperaciones.Children.Add(Utils.CreaFrameSeparador(3, Color.LightGray));
                        bOperaciones = true;
                    }
                    InsertaFila(item.Valor, item.ValorContingut, item.Tipo, 2);
                }
                else if (item.iNumPaso < Variables.iFaseActual)
                {
                    InsertaFila(item.Valor, item.ValorContingut, item.Tipo, 0);
                }
                else if (item.iNumPaso == Variables.iFaseActual)
                {
                    InsertaFila(item.Valor, item.ValorContingut, item.Tipo, 1);
                }
                else
                {
                    iCount++;
                }
            }
            if (bOperaciones)
            {
                // Swaps the trailing thin separator of the operations stack for a thick one, which
                // closes the section the same way it opened.
                stackOperaciones.Children.Remove(stackOperaciones.Children[stackOperaciones.Children.Count - 1]);
                stackOperaciones.Children.Add(Utils.CreaFrameSeparador(3, Color.LightGray));
            }

            modalCargando.IsVisible = false;
        }

        /// <summary>
        /// Inserta una fila.
        /// </summary>
        /// <param name="sDesc">descripcion</param>
        /// <param name="sValor">valor</param>
        /// <param name="sTipoCamp">tipo</param>
        /// <param name="iTipoCampo">0 fases anteriores, 1 actual, 2 operaciones</param>
        private void InsertaFila(string sDesc, string sValor, string sTipoCamp, int iTipoCampo)
        {
            // The target stack follows iTipoCampo: 0 is earlier steps, 1 is the current step and 2
            // is operations. Any other value leaves it null, so the row is built but never
            // attached.
            StackLayout stackCampos = null;
            StackLayout stackFila = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal, Spacing = 0 };
            switch (iTipoCampo)
            {
                case 0:
                    stackCampos = stackFasesAnt;
                    break;
                case 1:
                    stackCampos = stackFaseActual;
                    break;
                case 2:
                    stackCampos = stackOperaciones;
                    break;
            }
            //si es incidencia no la pintamos
            if (sTipoCamp != "Y" && sTipoCamp != "I" && sTipoCamp != "H" && sTipoCamp != "M")
            {
                // Every drawn row starts with the item's description. CreaLabel attaches the help
                // handler only when iTipoCampo is 1, so only rows of the current step open help
                // when tapped.
                stackFila.Children.Add(CreaLabel(iCount.ToString(), sDesc, Color.Black, LayoutOptions.StartAndExpand, TextAlignment.Start, Evento_Pulsar_Grid_Info, iTipoCampo));
                //dependiendo de sTipoCamp se crea un campo u otro
                switch (sTipoCamp)
                {
                    // An unknown type code shows only the description, with no value control. The
                    // item still takes its index because iCount is advanced after the switch.
                    default:
                        break;
                    case "D"://fecha
                        if (iTipoCampo == 1)
                        {
                            // In the current step a date becomes an editable picker, which writes
                            // back through EventoFechaChanged. In other sections the stored text
                            // is shown as it is.
                            stackFila.Children.Add(Utils.CreaRegistroFecha(iCount.ToString(), sValor, LayoutOptions.FillAndExpand, EventoFechaChanged));
                        }
                        else
                        {
                            stackFila.Children.Add(CreaLabelDesc(iCount.ToString(), sValor, Color.Black, LayoutOptions.CenterAndExpand, TextAlignment.Center, null, iTipoCampo));
                        }
                        //si el siguiente campo es la hora del día, la ponemos en la misma fila
                        if (iCount < Variables.lRegistrosCapitulo.Count - 1 &&
                            (Variables.lRegistrosCapitulo[iCount + 1].Tipo == "H" || Variables.lRegistrosCapitulo[iCount + 1].Tipo == "M"))
                        {
                            //le ponemos la hora, si tiene la hora puesta, la ponemos tal qual, sino, ponemos el texto tal qual.
                            string sTimeMostrar;
                            try
                            {
                                // The following item's time is reformatted as HH:mm:ss when
                                // DateTime.Parse accepts it under the current culture. Any text it
                                // rejects is shown unchanged.
                                DateTime dt = DateTime.Parse(Variables.lRegistrosCapitulo[iCount + 1].ValorContingut);
                                sTimeMostrar = dt.ToString("HH:mm:ss");
                            }
                            catch (Exception)
                            {
                                sTimeMostrar = Variables.lRegistrosCapitulo[iCount + 1].ValorContingut;
                            }
                            // The time control gets ClassId iCount + 1, so it reads and writes the
                            // following H or M item. That item is not drawn again in its own
                            // InsertaFila call, because H and M are skipped by the check above.
                            if (iTipoCampo == 1)
                            {
                                if (Variables.lRegistrosCapitulo[iCount + 1].Tipo == "H")
                                {
                                    stackFila.Children.Add(Utils.CreaHoraAutomatico((iCount + 1).ToString(), Color.Black, TextAlignment.End, this));
                                }
                                else
                                {
                                    stackFila.Children.Add(Utils.CreaRegistroHoraManual((iCount + 1).ToString(), sTimeMostrar));
                                }
                            }
                            else
                            {
                                stackFila.Children.Add(CreaLabelDesc((iCount + 1).ToString(), sTimeMostrar, Color.Black, LayoutOptions.End, TextAlignment.End, null, iTipoCampo));
                            }
                        }

                        break;
                    case "E":
                        // Calculated result label. It is never editable, is shown in every
                        // section, and is registered in lListaOperadores so OperaLooping can
                        // overwrite its text and colour.
                        Label label = CreaLabelDesc(iCount.ToString(), sValor, Color.Black, LayoutOptions.End, TextAlignment.End, null,iTipoCampo);
                        label.Margin = new Thickness(0, 0, 10, 0);
                        stackFila.Children.Add(label);
                        lListaOperadores.Add(label);
                        break;
                    case "F":
                        if (iTipoCampo == 1)
                        {
                            // In the current step an F item becomes an automatic date-time
                            // control, which ignores sValor. Elsewhere the stored text is centred.
                            stackFila.Children.Add(Utils.CreaFechaHoraAutomatico((iCount).ToString(), Color.Black, TextAlignment.End, this));
                        }
                        else
                        {
                            stackFila.Children.Add(CreaLabelDesc(iCount.ToString(), sValor, Color.Black, LayoutOptions.CenterAndExpand, TextAlignment.Center, null, iTipoCampo));
                        }

                        break;
                    case "G":
                        if (iTipoCampo == 1)
                        {
                            // A list field opens a picker. CcpTMP_OnFocus loads its options when
                            // it gains focus, and RegistroListaChanged stores the choice and may
                            // fill a supplier field.
                            stackFila.Children.Add(Utils.CreaRegistroLista(iCount.ToString(), sDesc, sValor, CcpTMP_OnFocus, RegistroListaChanged));
                        }
                        else
                        {
                            stackFila.Children.Add(CreaLabelDesc(iCount.ToString(), sValor, Color.Black, LayoutOptions.EndAndExpand, TextAlignment.End, null, iTipoCampo));
                        }

                        break;
                    case "J":
                        if (iTipoCampo == 1)
                        {
                            // Multi-select list. It uses the same focus handler, and
                            // RegistroListaChanged stores MultiSelectedString for it instead of a
                            // single description.
                            stackFila.Children.Add(Utils.CreaRegistroListaMulti(iCount.ToString(), sDesc, sValor, CcpTMP_OnFocus, RegistroListaChanged));
                        }
                        else
                        {
                            stackFila.Children.Add(CreaLabelDesc(iCount.ToString(), sValor, Color.Black, LayoutOptions.EndAndExpand, TextAlignment.End, null, iTipoCampo));
                        }

                        break;
                    case "N":
                        if (iTipoCampo == 1)
                        {
                            // Numeric keypad trigger, right-aligned. A tap goes to
                            // Evento_PulsarGrid_31, which opens the keypad with the item's range.
                            StackLayout stackRegNum = Utils.CreaTecladoNum(iCount.ToString(), sValor, Evento_PulsarGrid_31);
                            stackRegNum.HorizontalOptions = LayoutOptions.End;
                            stackFila.Children.Add(stackRegNum);
                        }
                        else
                        {
                            stackFila.Children.Add(CreaLabelDesc(iCount.ToString(), sValor, Color.Black, LayoutOptions.EndAndExpand, TextAlignment.End, null, iTipoCampo));
                        }

                        break;
                    case "O":
                        if (iTipoCampo == 1)
                        {
                            // Free-text field. A tap opens the text modal through
                            // Evento_Pulsar_Grid_Texto, which edits the label inside this stack.
                            stackFila.Children.Add(Utils.CreaRegistroEditor(iCount.ToString(), sValor, Evento_Pulsar_Grid_Texto));
                        }
                        else
                        {
                            stackFila.Children.Add(CreaLabelDesc(iCount.ToString(), sValor, Color.Black, LayoutOptions.EndAndExpand, TextAlignment.End, null, iTipoCampo));
                        }
                        break;
                    case "S":
                        if (iTipoCampo == 1)
                        {
                            // Selector picker. It shares the list focus handler, but its change
                            // handler only stores the selected description.
                            stackFila.Children.Add(Utils.CreaRegistroSelector(iCount.ToString(), sDesc, sValor, CcpTMP_OnFocus, RegistroSelectorChanged));
                        }
                        else
                        {
                            stackFila.Children.Add(CreaLabelDesc(iCount.ToString(), sValor, Color.Black, LayoutOptions.EndAndExpand, TextAlignment.End, null, iTipoCampo));
                        }

                        break;
                    case "B"://tick
                        if (iTipoCampo == 1)
                        {
                            // Tick image of 37 by 37, chosen from the stored value. Taps go to
                            // Evento_PulsarGrid_32, which decides between setting, choosing or
                            // opening an incident.
                            stackFila.Children.Add(Utils.CreaImatge(iCount.ToString(), Utils.SeleccionaImagenTick(sValor), Evento_PulsarGrid_32, true, 37,37));
                        }
                        else
                        {
                            stackFila.Children.Add(CreaLabelDesc(iCount.ToString(), sValor, Color.Black, LayoutOptions.EndAndExpand, TextAlignment.End, null, iTipoCampo));
                        }

                        break;
                    case "P":
                    case "T":
                        if (iTipoCampo == 1)
                        {
                            // P and T share the same inline entry. A tap shows the entry and wires
                            // Actualitza_Text to it.
                            stackFila.Children.Add(Utils.CreaRegistroEntry(iCount.ToString(), sValor, Evento_PulsarGrid_Entry));
                        }
                        else
                        {
                            stackFila.Children.Add(CreaLabelDesc(iCount.ToString(), sValor, Color.Black, LayoutOptions.EndAndExpand, TextAlignment.End, null, iTipoCampo));
                        }

                        break;
                    case "C":
                        if (iTipoCampo == 1)
                        {
                            // Chronometer field. A tap opens the chronometer modal, which updates
                            // the image and label of this stack.
                            stackFila.Children.Add(Utils.CreaCronometro(iCount.ToString(), sValor, Evento_Pulsar_Grid_Cronometro));
                        }
                        else
                        {
                            stackFila.Children.Add(CreaLabelDesc(iCount.ToString(), sValor, Color.Black, LayoutOptions.CenterAndExpand, TextAlignment.Center, null, iTipoCampo));
                        }
                        break;
                    case "V":
                        // A V item is shown as a read-only value in every section, including the
                        // current step.
                        stackFila.Children.Add(CreaLabelDesc(iCount.ToString(), sValor, Color.Black, LayoutOptions.EndAndExpand, TextAlignment.End, null, iTipoCampo));
                        break;
                    case "Z":
                        if (iTipoCampo == 1)
                        {
                            // Same keypad as N but without the right alignment.
                            // Evento_PulsarGrid_31 opens it unsigned for Z items.
                            stackFila.Children.Add(Utils.CreaTecladoNum(iCount.ToString(), sValor, Evento_PulsarGrid_31));
                        }
                        else
                        {
                            stackFila.Children.Add(CreaLabelDesc(iCount.ToString(), sValor, Color.Black, LayoutOptions.EndAndExpand, TextAlignment.End, null, iTipoCampo));
                        }
                        break;
                }
                if (stackCampos != null)
                {
                    // Each attached row is followed by a thin separator. RePintaComponents later
                    // removes the last one when a section ends or operations begin.
                    stackCampos.Children.Add(stackFila);
                    stackCampos.Children.Add(Utils.CreaFrameSeparador(1, Color.LightGray));
                }



            }
            // The index advances for every item, drawn or skipped, which keeps ClassIds aligned
            // with list positions.
            iCount++;
        }

        /// <summary>
        /// Crea un label con los parametros enviados.
        /// </summary>
        /// <param name="codigo">codigo</param>
        /// <param name="textoDesc">descripcion</param>
        /// <param name="colorTexto">color</param>
        /// <param name="Horizontal">alineacion horizontal</param>
        /// <param name="centradoTexto">alineacion del texto en el label</param>
        /// <param name="EventoPulsar">evento onpress</param>
        /// <param name="tipoCampo">tipo d campo</param>
        /// <returns></returns>
        public static Label CreaLabel(string codigo, string textoDesc, Color colorTexto, LayoutOptions Horizontal, TextAlignment centradoTexto, EventHandler EventoPulsar, int tipoCampo)
        {   // crea un label con texto
            // Description label. Operation rows are bold at FontSizeGrid + 1, and other rows use
            // FontSizeGrid - 1. The tap recognizer is attached only for current-step rows with a
            // handler.
            TapGestureRecognizer tapHistRegistre = new TapGestureRecognizer();
            Label label = new Label()
            {
                Text = textoDesc,
                ClassId = codigo,
                HorizontalOptions = Horizontal,
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(0, 0, 5, 0),
                FontSize = Variables.FontSizeGrid - 1,
                HorizontalTextAlignment = centradoTexto,
                TextColor = colorTexto,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 3
            };
            if (tipoCampo == 2)
            {
                label.FontAttributes = FontAttributes.Bold;
                label.FontSize = Variables.FontSizeGrid + 1;
            }

            if (EventoPulsar != null && tipoCampo==1)
            {
                tapHistRegistre.Tapped += EventoPulsar;
                label.GestureRecognizers.Add(tapHistRegistre);
            }
            return label;
        }
        /// <summary>
        /// Crea un label con los parametros enviados.
        /// </summary>
        /// <param name="codigo">codigo</param>
        /// <param name="textoDesc">descripcion</param>
        /// <param name="colorTexto">color</param>
        /// <param name="Horizontal">alineacion horizontal</param>
        /// <param name="centradoTexto">alineacion del texto en el label</param>
        /// <param name="EventoPulsar">evento onpress</param>
        /// <param name="tipoCampo">tipo d campo</param>
        /// <returns></returns>
        public static Label CreaLabelDesc(string codigo, string textoDesc, Color colorTexto, LayoutOptions Horizontal, TextAlignment centradoTexto, EventHandler EventoPulsar, int tipoCampo)
        {   // crea un label con texto
            // Value label, one point smaller than CreaLabel. For example, with FontSizeGrid 16 a
            // value is 14 and an operation value is 16. Taps are attached only for step 1 with a
            // handler, and InsertaFila always passes none.
            TapGestureRecognizer tapHistRegistre = new TapGestureRecognizer();
            Label label = new Label()
            {
                Text = textoDesc,
                ClassId = codigo,
                HorizontalOptions = Horizontal,
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(0, 0, 5, 0),
                FontSize = Variables.FontSizeGrid - 2,
                HorizontalTextAlignment = centradoTexto,
                TextColor = colorTexto,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 3
            };
            if (tipoCampo == 2)
            {
                label.FontAttributes = FontAttributes.Bold;
                label.FontSize = Variables.FontSizeGrid;
            }

            if (EventoPulsar != null && tipoCampo==1)
            {
                tapHistRegistre.Tapped += EventoPulsar;
                label.GestureRecognizers.Add(tapHistRegistre);
            }
            return label;
        }
        /// <summary>
        /// Busca el valor segun un codi de paramtro.
        /// </summary>
        /// <param name="iCodi"></param>
        /// <returns></returns>
        private string BuscarValor(int iCodi)
        {
            // The argument is a list position taken from a ClassId, not an Item_Cod. A position
            // outside the list throws.
            return Variables.lRegistrosCapitulo[iCodi].ValorContingut;
        }

        /// <summary>
        /// Canvia el valor del paramtro indicat.
        /// </summary>
        /// <param name="iCodi"></param>
        /// <param name="sNouValor"></param>
        private void CanviaValor(int iCodi, string sNouValor)
        {
            // Stores the value and recomputes every calculated result, which can push an incidents
            // page. Handlers that write to the list directly, such as the list, date and entry
            // handlers, do not trigger a recalculation.
            Variables.lRegistrosCapitulo[iCodi].ValorContingut = sNouValor;
            OperaLooping();
        }

        //con esto cargamos las operaciones del capitulo;
        public async void OperaLooping()
        {
            // Collects the out-of-range results of this run. They are all sent together to one
            // incidents page at the end.
            List<Cls_Param_Incidencia> lParamInci = new List<Cls_Param_Incidencia>();
            bool bTrobat=false;
            if (lListaOperadores.Count > 0)
            {
                //guardamos los valores, para incidencias. porque esto son REgistros normales, pero controlamos q no genere incidencias mostrando en pantalla un texto en rojo.
                do
                {
                    // Recomputes every result until a full pass changes nothing, so results that
                    // depend on other results settle whatever their order. For example, if result
                    // B uses result A and B comes first, pass one gives B an old value, pass two
                    // corrects it and pass three ends the loop.
                    bTrobat = false;
                    foreach (Label lOperador in lListaOperadores)
                    {
                        Int32 codigo = Int32.Parse(lOperador.ClassId);
                        string sCalculo = Opera(codigo);
                        lOperador.Text = sCalculo;
                        if (sCalculo != Variables.lRegistrosCapitulo[codigo].ValorContingut)
                        {
                            // A changed result drops any incident recorded for it (type, action,
                            // comment and image) and turns black, because that incident described
                            // an earlier value.
                            Variables.lRegistrosCapitulo[codigo].ValorContingut = sCalculo;
                            Variables.lRegistrosCapitulo[codigo].Incidencia_Tipo = -1;
                            Variables.lRegistrosCapitulo[codigo].Incidencia_Accion = -1;
                            Variables.lRegistrosCapitulo[codigo].Incidencia_Comentario = null;
                            Variables.lRegistrosCapitulo[codigo].sImagen = "";
                            lOperador.TextColor = Color.Black;
                            bTrobat=true;
                        }
                    }
                } while (bTrobat);
                // Range check on the settled results. Text that double.Parse rejects, such as
                // "01:29:30" or "20%", falls into the empty catch, so time and percentage results
                // are never checked here.
                foreach (Label lOperador in lListaOperadores)
                {
                    Int32 codigo = Int32.Parse(lOperador.ClassId);
                    double value;
                    try
                    {
                        value = double.Parse(lOperador.Text);
                        if (value < Variables.lRegistrosCapitulo[codigo].MinValue || value > Variables.lRegistrosCapitulo[codigo].MaxValue)
                        {
                            // Only a result with no incident yet (Incidencia_Tipo -1) is queued. A
                            // result already carrying an incident keeps its value even if it is
                            // out of range.
                            if (Variables.lRegistrosCapitulo[codigo].Incidencia_Tipo == -1)
                            {
                                //tractem de posar-li l'incidencia. Posem la ultima incidencia de cada tipus dins del paràmetre, del registre i del tipus de capítol que tenim.
                                bool bCalculado = false;
                                foreach (Cls_Param_Incidencia item in lParamInci)
                                {
                                    if(item.Equals(Variables.lRegistrosCapitulo[codigo]))
                                    {
                                        item.Valor = lOperador.Text;
                                        bCalculado = true;
                                    }
                                }
                                if (!bCalculado)
                                {
                                    Cls_Param_Incidencia paramInci = new Cls_Param_Incidencia() { Plan = oPlan, Capitulo=oCapitulo, TipoCap= (int)E_TipoCapitulo.PAUS_INCICENTS, Valor = lOperador.Text, Registre = Variables.lRegistrosCapitulo[codigo],lblResultat=lOperador};
                                    lParamInci.Add(paramInci);
                                }
                                // The value and label are blanked, so the out-of-range number is
                                // not kept in the item. It travels only in the queued incident,
                                // together with the label as lblResultat.
                                Variables.lRegistrosCapitulo[codigo].ValorContingut = "";
                                lOperador.Text = "";
                            }
                        }
                    }
                    catch (Exception)
                    {
                        //ha fallado el parse, se escribe el resultado igual.
                    }

                }
                if (lParamInci.Count > 0)
                {
                    // One page is pushed for all the queued results after the loop, and only when
                    // at least one is queued.
                    await Navigation.PushAsync(new Incidencias(lParamInci));
                }
            }
        }
        /// <summary>
        /// Es el que realmente opera. Nos la guardamos en mapar y la ejecutamos cuando el filling es correcto
        /// </summary>
        /// <returns></returns>
        public static string Opera(int iNumListaReg)
        {
            // Evaluates the operation text of the item at this list position. Its tokens are
            // separated by single spaces, such as "#3 - #2". The result is always a string, and ""
            // means it could not be calculated.
            string sOperacion = Variables.lRegistrosCapitulo[iNumListaReg].sOperacion;
            string[] numeros;
            string tipoDato;
            string sResult = "";
            Int32 limInf, referencia;
            string operador;
            Int32 iPrimerOperador = 1;
            Int32 iPasoOperador = 2;
            bool bHayRestaFecha = false;
            bool bHayPorcentaje = false;
            string sOpArreglada = sOperacion;
            double numConvertido = 0;

            foreach (Cls_Item item in Variables.lRegistrosCapitulo)
            {
                // "#" plus the code with the lookahead (?!\d) matches #1 but not #12. The single &
                // evaluates both operands. Any date item referenced anywhere selects date mode,
                // and otherwise any Z item selects percentage mode.
                if(item.Tipo.Equals("D") & Regex.IsMatch(sOperacion, "#"+item.Item_Cod.ToString()+@"(?!\d)"))
                {
                    bHayRestaFecha = true;
                    break;
                }
            }
            if(!bHayRestaFecha)
            {
                foreach (Cls_Item item in Variables.lRegistrosCapitulo)
                {
                    if (item.Tipo.Equals("Z") & Regex.IsMatch(sOperacion, "#" + item.Item_Cod.ToString() + @"(?!\d)"))
                    {
                        bHayPorcentaje = true;
                        break;
                    }
                }
            }
            if (bHayRestaFecha)
            {
                if (sOperacion != "") {
                    numeros = sOperacion.Split(' ');//separa los numeros de los signos
                    // Special modes take the first token's number minus one as the list index of
                    // the starting item. Its value seeds sResult, and its type picks how later
                    // tokens are read.
                    limInf = Int32.Parse(numeros[0].Replace("#", "")) - 1;
                    sResult = Variables.lRegistrosCapitulo[limInf].ValorContingut;
                    tipoDato = Variables.lRegistrosCapitulo[limInf].Tipo;
                    try
                    {
                        if (tipoDato == "D")//si es fecha, la operacion es de horas y no funciona igual. Por cada 4, solo cogemos 2. A prueba de bomba, el cliente tiene sus primeros en poner en la operacion x-x-x-x-x, pero mejor asegurarnos.
                        {
                            // A date start reads tokens in groups of four from position 2. For "#1
                            // #2 - #3 #4", i is 2, the operator is "-", item #1's date plus #2's
                            // time is compared with #3's date plus #4's time, and the next i (6)
                            // ends the loop.
                            iPasoOperador = 4;
                            iPrimerOperador = 2;
                        }
                        for (int i = iPrimerOperador; i < numeros.Length; i+=iPasoOperador)
                        {
                            operador = numeros[i];
                            referencia = Int32.Parse(numeros[i + 1].Replace("#", "")) - 1;
                            // A start of type H, M or F subtracts the referenced value with "-"
                            // and ignores other operators. For example, 10:15:00 minus 08:45:30
                            // gives 1.49 hours, shown as "01:29:30".
                            if (tipoDato == "H" || tipoDato == "M" || tipoDato == "F")
                            {
                                if (operador == "-")//solo la resta tiene sentido
                                {
                                    DateTime dateInf = DateTime.Parse(sResult);
                                    DateTime dtRef = DateTime.Parse(Variables.lRegistrosCapitulo[referencia].ValorContingut);
                                    TimeSpan timeResult = dateInf.Subtract(dtRef);
                                    //si el parametro es de 3 cifras la hora no aparece bien. dejamos las horas mostradas a 3 dígitos como máximo, o sea, si nos pasamos de 3 cifras, coloco el máximo q se permite.
                                    if (timeResult.TotalHours > 99)
                                    {
                                        sResult = "99:59:59";
                                    }
                                    else
                                    {
                                        sResult = Math.Truncate(timeResult.TotalHours).ToString("00") + ":" + timeResult.Minutes.ToString("00") + ":" + timeResult.Seconds.ToString("00");
                                    }
                                    
                                }
                            }
                            else if (tipoDato == "D")//fecha solo la pone mal si tiene hora.
                            {
                                Int32 iAgrupamiento = Int32.Parse(numeros[i - 1].Replace("#", "")) - 1;//tenemos el número de item de la fecha a la q restamos.
                                Int32 iHoraAgrupada = Int32.Parse(numeros[i+2].Replace("#", "")) - 1;
                                // The start date is joined with its paired time before any
                                // operator check, so sResult becomes "date time" even when the
                                // operator is not "-".
                                sResult = sResult +" "+ Variables.lRegistrosCapitulo[iAgrupamiento].ValorContingut;
                                if (operador == "-")//solo la resta tiene sentido
                                {
                                    DateTime dateInf = DateTime.Parse(sResult);
                                    DateTime dtRef = DateTime.Parse(Variables.lRegistrosCapitulo[referencia].ValorContingut +" "+ Variables.lRegistrosCapitulo[iHoraAgrupada].ValorContingut);
                                    TimeSpan timeResult = dateInf.Subtract(dtRef);
                                    if (timeResult.TotalHours > 99)
                                    {
                                        sResult = "99:59:59";
                                    }
                                    else
                                    {
                                        sResult = Math.Truncate(timeResult.TotalHours).ToString("00") + ":" + timeResult.Minutes.ToString("00") + ":" + timeResult.Seconds.ToString("00");
                                    }
                                }
                                
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any bad token, index or unparseable value in date mode gives an empty
                        // result instead of an exception.
                        sResult = "";
                    }
                }
            }
            else if (bHayPorcentaje)
            {
                if (sOperacion != "")
                {
                    numeros = sOperacion.Split(' ');//separa los numeros de los signos
                    limInf = Int32.Parse(numeros[0].Replace("#", "")) - 1;
                    sResult = Variables.lRegistrosCapitulo[limInf].ValorContingut;
                    tipoDato = Variables.lRegistrosCapitulo[limInf].Tipo;
                    try
                    {
                        if (tipoDato == "D")//si es fecha, la operacion es de horas y no funciona igual. Por cada 4, solo cogemos 2. A prueba de bomba, el cliente tiene sus primeros en poner en la operacion x-x-x-x-x, pero mejor asegurarnos.
                        {
                            iPasoOperador = 4;
                            iPrimerOperador = 2;
                        }
                        for (int i = iPrimerOperador; i < numeros.Length; i += iPasoOperador)
                        {
                            operador = numeros[i];
                            referencia = Int32.Parse(numeros[i + 1].Replace("#", "")) - 1;
                            // Only a Z start with "%" computes (reference - start) / reference *
                            // 100, with up to two decimals and a "%" sign. For example, start 80
                            // and reference 100 give "20%". Other operators leave the start value
                            // unchanged.
                            if (tipoDato == "Z")
                            {
                                if (operador == "%")
                                {
                                    double iInfInt = Double.Parse(sResult);
                                    double iRef = Double.Parse(Variables.lRegistrosCapitulo[referencia].ValorContingut);
                                    double iPorcentaje = ((iRef - iInfInt) / iRef) * 100;
                                    sResult = string.Format("{0:0.##}", iPorcentaje) + "%";
                                }

                            }
                        }
                    }
                    catch (Exception)
                    {
                        sResult = "";
                    }
                }

            }
            else//operacion normal//si no es candidata a hacer la operacion especial q funciona con las horas
            {

            
                //primero arreglamos la operación, sustituimos los números por resultados (#1 no toca #12)
                foreach (Cls_Item item in Variables.lRegistrosCapitulo)
                {
                    // Each item's value replaces its #code. Items with an empty value are skipped,
                    // so their #code stays in the text and the check below returns "". For
                    // example, "#1 + #2" with #2 empty stays "3 + #2". The evaluator callback
                    // inserts values literally, so "$" in a value is not read as a replacement
                    // pattern.
                    if (item.ValorContingut != "")
                    {
                        sOpArreglada = Regex.Replace(sOpArreglada, "#"+item.Item_Cod.ToString()+@"(?!\d)", m => item.ValorContingut);
                    }
                    else//si alguno no tiene valor, su referencia queda con # y no se calcula
                    {
                        continue;
                    }
                }
                //ahora comprobamos que haya opercionado todos los numeros.
                if (!sOpArreglada.Contains("#"))
                {
                    try
                    {
                        //evaluamos, en este caso, para q la coma se convierta en punto
                        numConvertido = Evaluar(sOpArreglada.Replace(",","."));
                        // Whole numbers print as they are, and others are rounded to two decimals.
                        // For example, 10 / 3 gives 3.33 and 6 gives 6. ToString uses the current
                        // culture, so the decimal mark may be a comma.
                        if (numConvertido != Math.Floor(numConvertido))
                        {
                            sResult = Decimal.Round(Convert.ToDecimal(numConvertido), 2).ToString();
                        }
                        else
                        {
                            sResult = numConvertido.ToString();
                        }
                    }
                    catch (Exception)
                    {
                        // Any evaluation or conversion failure, such as leftover text that is not
                        // an expression, yields "".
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
        /// Evaluador de operaciones
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        private static double Evaluar(string expression)
        {
            // A new empty DataTable is used only for its expression engine. The empty filter means
            // no row filter, and the result is converted to double.
            System.Data.DataTable table = new System.Data.DataTable();
            return Convert.ToDouble(table.Compute(expression, string.Empty));
        }

        /// <summary>
        /// Abrimos modal cuando tocamos a un registro de tipo lista, para cambiarle los datos de los validos
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void CcpTMP_OnFocus(object sender, EventArgs e)
        {
            // The picker's customClassId is the list index. The options come from the item's
            // Sgc_Cod through Utils.CargaLista into Variables.lListaSel, and the modal opens only
            // if that load succeeds. The overlay is hidden either way.
            CustomControlPicker cPicker = (CustomControlPicker)sender;
            Int32 iCodi = Int32.Parse(cPicker.customClassId);//este el codigo de lista de registro, pero hlay q pillar el sgc_cod
            modalCargando.Text = Utils.Mensaje("I_Cargando");
            modalCargando.IsVisible = true;
            if (await Utils.CargaLista(Variables.lRegistrosCapitulo[iCodi].Sgc_Cod))
            {
                cPicker.ClearList();
                foreach (string sElem in Variables.lListaSel)
                {
                    cPicker.Add(sElem, "");
                }
                cPicker.Abre_Modal();
            }
            modalCargando.IsVisible = false;
        }

        /// <summary>
        /// abre la lista basada en un agrupamiento temporal
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CcpTMP_OnFocusAgrupa(object sender, EventArgs e)
        {
            // Fills the picker from Variables.lSelectorMultiPeriodico, using each item's Linea as
            // the key. With an empty list nothing opens, and the overlay just flashes.
            CustomControlPicker cPicker = (CustomControlPicker)sender;
            modalCargando.Text = Utils.Mensaje("I_Cargando");
            modalCargando.IsVisible = true;
            if (Variables.lSelectorMultiPeriodico.Count > 0)
            {
                cPicker.ClearList();
                foreach (Cls_Item cItem in Variables.lSelectorMultiPeriodico)
                {
                    cPicker.Add(cItem.Valor, cItem.Linea.ToString());
                }
                cPicker.Abre_Modal();
            }
            modalCargando.IsVisible = false;
        }

        /// <summary>
        /// Comproba si exitsten cambios en el capitulo
        /// </summary>
        /// <returns></returns>
        private bool bCanvis()
        {
            // True as soon as any item other than F and H holds a non-empty value. It checks every
            // item, including earlier steps and loaded values, not only those edited on this
            // screen.
            foreach (Cls_Item item in Variables.lRegistrosCapitulo)
            {
                if (item.Tipo != "F" && item.Tipo != "H" && item.ValorContingut != "")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Guarda los registros de colaborador
        /// </summary>
        public async void GuardaRegistrosColab()
        {
            // Saves with the collaborator already stored in Variables.colaborador. OK closes the
            // page, PAUSADO stays quiet because an incidents page was pushed, and any other result
            // shows an error.
            modalCargando.Text = Utils.Mensaje("I_Cargando");
            modalCargando.IsVisible = true;
            E_EstadoGuardarRegistros eRes = await GuardaRegistros(Variables.colaborador);
            if (eRes == E_EstadoGuardarRegistros.OK)
            {
                Variables.bTimerActivo = false;
                await Navigation.PopAsync();
            }
            else if (eRes != E_EstadoGuardarRegistros.PAUSADO)
            {
                Utils.GestionaError(Utils.Mensaje("E_ErrorDatosWs"));
            }
            modalCargando.IsVisible = false;
        }

        /// <summary>
        /// Carga los productos de un proveedor si le damos a una EAN
        /// </summary>
        /// <param name="sClassId"></param>
        public async void CargaProductoDeProveedor(string sClassId)
        {
            // The two list positions stay -1 and the final redraw still happens when any check
            // fails. Cont carries the outcome from one check to the next.
            int iCampoLista1 = -1;
            int iCampoLista2 = -1;
            bool Cont = true;
            Cls_Item itemEan = new Cls_Item();
            modalCargando.Text = Utils.Mensaje("I_Cargando");
            modalCargando.IsVisible = true;
            //buscamos la ayuda del 32
            string sAyuda = await Utils.DevuelveValorCapituloParametroTCS(oPlan.Codigo, oCapitulo.Codigo, "32");
            if (sAyuda == "")
            {
                Cont = false;
            }
            //dividimos la ayuda, en caso de que sean los dos campos, sería 3
            if (sAyuda.Split('#').Length == 3)
            {
                //la ayuda tendra la posición del campo en la que se encuentra la ean en lista, y el que se tiene q rellenar seleccionando de la lista despues.
                iCampoLista1 = int.Parse(sAyuda.Split('#')[1]);
                iCampoLista2 = int.Parse(sAyuda.Split('#')[2]);
                itemEan = Variables.lRegistrosCapitulo[int.Parse(sClassId)];
            }
            else
            {
                Cont = false;
            }

            //comprobamos q la clase corresponda a la EAN. si no es de este capitulo ya actuamos en consecuencia puesto que el id es incorrecto
            if (Cont)
            {
                // The changed item is found by its list index, but it is matched against the
                // parameter by Item_Cod. Only a change to that exact field continues.
                if (itemEan.Item_Cod == iCampoLista1)
                {
                    Cont = true;
                }
                else
                {
                    Cont = false;
                }
            }
            //buscamos el campo 2 para llenarlo del proveedor correspondiente, cargandolo de serie.
            if (Cont)
            {

                foreach (Cls_Item item in Variables.lRegistrosCapitulo)
                {
                    if (item.Item_Cod == iCampoLista2)
                    {
                        // The supplier value is fetched from the EAN item's value and stored in
                        // the first item with the target Item_Cod.
                        item.ValorContingut = await Utils.CargaProveedor(itemEan.ValorContingut);
                        break;
                    }
                }
            }
            // Always redraws, so every single-list change rebuilds all rows, even when no supplier
            // was loaded.
            RePintaComponents();
            modalCargando.IsVisible = false;
        }

        /// <summary>
        /// Crea un label con los datos enviados
        /// </summary>
        /// <param name="codigo"></param>
        /// <param name="textoDesc"></param>
        /// <param name="colorTexto"></param>
        /// <param name="centradoTexto"></param>
        /// <param name="EventoPulsar"></param>
        /// <returns></returns>
        public static Label CreaLabel(string codigo, string textoDesc, Color colorTexto, TextAlignment centradoTexto, EventHandler EventoPulsar)
        {   // crea un label con texto
            // Label with no section logic: it fills the width, has no padding, uses the base font
            // size, and gets a tap handler whenever one is given.
            TapGestureRecognizer tapHistRegistre = new TapGestureRecognizer();
            Label label = new Label()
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
                tapHistRegistre.Tapped += EventoPulsar;
                label.GestureRecognizers.Add(tapHistRegistre);
            }
            return label;
        }

        /// <summary>
        /// Cuando cambiamos un datocuva de tipo lista
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RegistroListaChanged(object sender, EventArgs e)
        {
            // GetType is compared exactly, so a subclass of CustomControlPicker is ignored. The
            // value is written directly, without running OperaLooping. Only a single-choice LISTA
            // triggers the supplier lookup, which also redraws the rows.
            if (sender.GetType() == typeof(CustomControlPicker))
            {
                CustomControlPicker cColecciones = (CustomControlPicker)sender;
                string sCodigo = cColecciones.customClassId;
                //guardo los valores en el registro
                if (cColecciones.tipoModal == E_TipoModal.LISTAMULTI)
                {
                    Variables.lRegistrosCapitulo[int.Parse(sCodigo)].ValorContingut = cColecciones.MultiSelectedString;
                }
                else
                {
                    Variables.lRegistrosCapitulo[int.Parse(sCodigo)].ValorContingut = cColecciones.getDescSeleccionado();
                }
                if (cColecciones.tipoModal == E_TipoModal.LISTA)
                {                    
                    CargaProductoDeProveedor(sCodigo);
                }
            }

        }

        /// <summary>
        /// Cuando cambiamos un datocurva de tipo selector
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RegistroSelectorChanged(object sender, EventArgs e)
        {
            // Stores the chosen description at the picker's list index. No recalculation or redraw
            // follows.
            if (sender.GetType() == typeof(CustomControlPicker))
            {
                CustomControlPicker cColecciones = (CustomControlPicker)sender;
                string sCodigo = cColecciones.customClassId;
                //guardo los valores en el registro
                Variables.lRegistrosCapitulo[int.Parse(sCodigo)].ValorContingut = cColecciones.getDescSeleccionado();
            }
        }

        /// <summary>
        /// Cuando cambiamos la fecha del datocurva
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EventoFechaChanged(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(CustomDatePicker))
            {
                CustomDatePicker oDatePicker = (CustomDatePicker)sender;
                int codigo = int.Parse(oDatePicker.ClassId);
                // Unlike the pickers, the date picker keeps its index in ClassId. In a .NET custom
                // format "/" stands for the culture's date separator, so the stored text follows
                // the device culture.
                Variables.lRegistrosCapitulo[codigo].ValorContingut = oDatePicker.Date.ToString("dd/MM/yyyy");
            }
        }

        /// <summary>
        /// Cuando abrimos la modal de tipo datocurva numerica
        /// </summary>
        /// <param name="numero"></param>
        public async void PosaNumCalculadora(string numero)
        {
            // Called back by the keypad through PagRet. It relies on tmpStack from
            // Evento_PulsarGrid_31, whose child 0 is the empty-state view and child 1 the value
            // label holding the list index.
            Label label = (Label)tmpStack.Children[1];
            label.Text = numero;
            Int32 iCodi = Int32.Parse(label.ClassId);
            // Empty or "-" clears the value through CanviaValor, shows the empty view again and
            // releases tmpStack.
            if (numero.Equals("") || numero.Equals("-"))//si no b hay nr (le hemos dado al -) dejamos valor       en blanco y mostramos el "+"
            {
                CanviaValor(iCodi, "");
                tmpStack.Children[0].IsVisible = true;
                tmpStack.Children[1].IsVisible = false;
                tmpStack = null;
                return;
            }
            tmpStack.Children[0].IsVisible = false;
            tmpStack.Children[1].IsVisible = true;

            double MinValue = Variables.lRegistrosCapitulo[iCodi].MinValue;
            double MaxValue = Variables.lRegistrosCapitulo[iCodi].MaxValue;
            // The number is checked against the item's range. For example, with a range of 0 to
            // 10, "12" opens an incidents page and is not stored in the item, while "7" is stored,
            // recalculated and shown in green. double.Parse follows the current culture.
            if (double.Parse(numero) < MinValue || double.Parse(numero) > MaxValue)
            {
                modalCargando.IsVisible = true;
                Cls_Param_Incidencia paramInci = new Cls_Param_Incidencia() { Plan = oPlan, Capitulo=oCapitulo, TipoCap=(int)E_TipoCapitulo.PAUS_INCICENTS, Registre = Variables.lRegistrosCapitulo[iCodi], Valor=numero };
                bIncidenciaAbierta = true;
                await Navigation.PushAsync(new Incidencias(paramInci));
            }
            else
            {
                CanviaValor(iCodi, numero);
                label.TextColor = Color.Green;
            }
        }

        /// <summary>
        /// Si el entry cambia de texto, este evento hace q se actualize al datocurva adecuado
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Actualitza_Text(object sender, TextChangedEventArgs e)
        {
            if (sender.GetType() == typeof(CustomEntry))
            {
                CustomEntry oCustEntry = (CustomEntry)sender;
                // Each keystroke writes the entry text straight into the item, with no
                // recalculation.
                Variables.lRegistrosCapitulo[int.Parse(oCustEntry.ClassId)].ValorContingut = oCustEntry.Text;
            }
        }
        #endregion

        #region Eventos

        /// <summary>
        /// Evento volver, eliminar la tarea pendiente y guardar los registros
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Evento_Pulsar(object sender, EventArgs e)
        {
            // The sender is expected to be one of the page's StackLayouts, identified by ClassId.
            // The page is popped only at the end, when one of the cases sets bCierraPantalla.
            bool bCierraPantalla = false;
            if (sender.GetType() == typeof(StackLayout))
            {
                switch (((StackLayout)sender).ClassId)
                {
                    case "stackTitulo":
                    case "StackVolver":
                        // Leaving asks for confirmation only when bCanvis finds values. A null
                        // answer counts as no.
                        if (bCanvis())
                        {
                            string sRes = await Utils.ModalPregunta(this, "SORTIRSENSEGUARDAR");
                            if (sRes != null && sRes.Equals(Utils.Mensaje("T_Si")))
                            {
                                bCierraPantalla = true;
                            }
                        }
                        else
                        {
                            bCierraPantalla = true;
                        }
                        break;
                    case "StackEliminar":
                        string sResPregEliminar = await Utils.ModalPregunta(this, "ELIMINARSTANDBY");
                        if (sResPregEliminar == Utils.Mensaje("T_Si"))
                        {
                            modalCargando.IsVisible = true;
                            // Deletes the pending task by plan, chapter, multi id and line. The
                            // screen closes only if the delete succeeds.
                            if (await Utils.EliminaTareaPendiente(oPlan.Codigo, oCapitulo.Codigo, iMultiId.ToString(),iLinea.ToString()))
                            {
                                bCierraPantalla = true;
                            }
                            else
                            {
                                Utils.GestionaError(Utils.Mensaje("E_EliminarStandBy"));//error al eliminar registros
                            }
                            modalCargando.IsVisible = false;
                        }
                        break;
                    case "img_guardar":
                        string sResPregGuardar = await Utils.ModalPregunta(this, "GUARDARREGISTRES");
                        if (sResPregGuardar != null && sResPregGuardar.Equals(Utils.Mensaje("T_Si")))//pregunta si se desea guardar registres
                        {
                            string sMirarSiPedimosColab = await Utils.ValorInfoGenUCS("SW03GEN");
                            // When the general setting SW03GEN is "U", the stored collaborator is
                            // used with no prompt. Otherwise a collaborator is asked for, and
                            // cancelling (null) saves nothing.
                            if (sMirarSiPedimosColab == "U")
                            {
                                modalCargando.Text = Utils.Mensaje("I_Cargando");
                                modalCargando.IsVisible = true;
                                // PAUSADO means an incidents page was pushed, so no error is shown
                                // and the page stays open.
                                E_EstadoGuardarRegistros eRes = await GuardaRegistros(Variables.colaborador);
                                if (eRes == E_EstadoGuardarRegistros.OK)
                                {
                                    bCierraPantalla = true;
                                }
                                else if (eRes != E_EstadoGuardarRegistros.PAUSADO)
                                {
                                    Utils.GestionaError(Utils.Mensaje("E_ErrorGuardaItem"));//error al guardar registros
                                }
                                modalCargando.IsVisible = false;
                            }
                            else
                            {
                                string colaborador = await Utils.AbreModalColaborador();
                                if (colaborador != null)
                                {
                                    Variables.colaborador = colaborador;
                                    E_EstadoGuardarRegistros eRes = await GuardaRegistros(Variables.colaborador);
                                    if (eRes == E_EstadoGuardarRegistros.OK)
                                    {
                                        Variables.bTimerActivo = false;
                                        bCierraPantalla = true;
                                    }
                                    else if (eRes != E_EstadoGuardarRegistros.PAUSADO)
                                    {
                                        Utils.GestionaError(Utils.Mensaje("E_ErrorGuardaItem"));//error al guardar registros
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
                if (bCierraPantalla)
                {
                    Variables.bTimerActivo = false;
                    await Navigation.PopAsync();
                }
            }
        }

        /// <summary>
        /// Evento abre el modal lista al pulsar en un registro de tipo lista.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Evento_Pulsar_Grid_Lista(object sender, EventArgs e)
        {
            modalSelec.titulo = Utils.Mensaje("T_SelProducto");
            modalSelec.CargaStacks();
            popup_selecciona.IsVisible = true;
            DependencyService.Get<Interficies.IScreenOrientation>(DependencyFetchTarget.GlobalInstance).BlockRotation();
        }

        /// <summary>
        /// Al tocar y dejar pulsado te abre un popup informativo con la ayuda del item sobre el cual has pulsado
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Evento_Pulsar_Grid_Info(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(Label))
            {
                int iCodi = Int32.Parse(((Label)sender).ClassId);
                modalCargando.Text = Utils.Mensaje("I_Cargando");
                modalCargando.IsVisible = true;
                // This local iLinea hides the static field. Help is looked up by the item's own
                // Linea and Item_Cod, not by the record's line.
                int iLinea = Variables.lRegistrosCapitulo[iCodi].Linea;
                int iRegCodi = Variables.lRegistrosCapitulo[iCodi].Item_Cod;
                // The help popup opens and rotation is blocked only when the load succeeds.
                // OnBackButtonPressed closes it and re-enables rotation.
                if (await Utils.CargaAyudaItem(oPlan.Codigo, Int32.Parse(oCapitulo.Codigo), iLinea, iRegCodi, (int)E_TipoCapitulo.PAUS_INCICENTS))
                {
                    modalInfo.CargaStacks();
                    popup_info.IsVisible = true;
                    DependencyService.Get<Interficies.IScreenOrientation>(DependencyFetchTarget.GlobalInstance).BlockRotation();
                }
                modalCargando.IsVisible = false;
            }
        }

        /// <summary>
        /// Al pulsar en un registro de tipo cronometro, te abre el modal correspondiente
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Evento_Pulsar_Grid_Cronometro(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(StackLayout))
            {
                StackLayout stack = (StackLayout)sender;
                // The stack built for a chronometer has its image at child 0 and its label at
                // child 1. Both are handed to the modal, which updates them, and the title is the
                // item's description (Valor).
                Image image = (Image)stack.Children[0];
                Label label = (Label)stack.Children[1];
                string sTitulo = Variables.lRegistrosCapitulo[Int32.Parse(stack.ClassId)].Valor;
                modalcrono.Inicialitza("MenuRegistre", label, image, sTitulo);
                popup_cronometre.IsVisible = true;
                DependencyService.Get<Interficies.IScreenOrientation>(DependencyFetchTarget.GlobalInstance).BlockRotation();
            }
        }

        /// <summary>
        /// Al pulsar en un registro de tipo texto, te abre el modal correspondiente
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Evento_Pulsar_Grid_Texto(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(StackLayout))
            {
                StackLayout stack = (StackLayout)sender;
                Image image = (Image)stack.Children[0];
                Label label = (Label)stack.Children[1];
                // Same child layout as the chronometer. The text modal edits this label and image,
                // starting from the label's current text.
                modaltext.titulo = Variables.lRegistrosCapitulo[Int32.Parse(stack.ClassId)].Valor;
                modaltext.texto = label.Text;
                modaltext.Margin = new Thickness(0, 250, 0, 15);
                modaltext.Inicialitza("MenuRegistre", label, image);
                popup_modaltext.IsVisible = true;
            }
        }

        /// <summary>
        /// Al pulsar en un registro de tipo tick, según el resultado te dará una opción u otra.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Evento_PulsarGrid_32(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(Image))
            {
                //necesitamos asignacion global de tmpImatge para q funcione el resto de eventos.
                tmpImatge = (Image)sender;
                int iCodi = Int32.Parse(tmpImatge.ClassId);
                string sRes = BuscarValor(iCodi);

                // A tick set to "S" opens the choice popup. A tick set to "N" opens an incidents
                // page for its value. Anything else, such as a blank tick, becomes "S" at once. So
                // the first tap sets a blank tick, and the next tap offers the choices.
                switch (sRes)
                {
                    case "S":
                        sCodiRegistre = tmpImatge.ClassId;
                        popup_img_tick.IsVisible = true;
                        lblPlanmodal.Text = Variables.lRegistrosCapitulo[Int32.Parse(tmpImatge.ClassId)].Valor;
                        break;
                    case "N":
                        modalCargando.Text = Utils.Mensaje("T_AbrirIncidencia");
                        modalCargando.IsVisible = true;
                        Cls_Param_Incidencia paramInci = new Cls_Param_Incidencia() { Plan = oPlan, Capitulo=oCapitulo, TipoCap=(int)E_TipoCapitulo.PAUS_INCICENTS, Valor = Variables.lRegistrosCapitulo[Int32.Parse(tmpImatge.ClassId)].ValorContingut, Registre = Variables.lRegistrosCapitulo[Int32.Parse(tmpImatge.ClassId)] };
                        bIncidenciaAbierta = true;
                        await Navigation.PushAsync(new Incidencias(paramInci));
                        break;
                    default:
                        CanviaValor(iCodi, "S");
                        tmpImatge.Source = Utils.SeleccionaImagenTick("S");
                        break;
                }
            }
        }

        /// <summary>
        /// Evento que obtiene el resultado de seleccionar el tipo de tick que se desea poner en un registro
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Evento_PulsarGrid_32_Modal(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(Image))
            {
                // tmpImatge is read before the null check, so this relies on Evento_PulsarGrid_32
                // having set it.
                int iCodi = Int32.Parse(tmpImatge.ClassId);
                
                popup_img_tick.IsVisible = false;
                if (tmpImatge != null)
                {
                    switch (((Image)sender).ClassId)
                    {
                        case "ImgCancelar":
                            popup_img_tick.IsVisible = false;
                            break;
                        case "popVerde":
                            popup_img_tick.IsVisible = false;
                            // Green sets "S" and white clears the value. Both recalculate through
                            // CanviaValor and change the image to match.
                            CanviaValor(iCodi, "S");
                            tmpImatge.Source = Utils.SeleccionaImagenTick("S");
                            break;
                        case "popBlanco":
                            popup_img_tick.IsVisible = false;
                            CanviaValor(iCodi, "");
                            tmpImatge.Source = Utils.SeleccionaImagenTick("");
                            break;
                        case "popRojo":
                            modalCargando.Text = Utils.Mensaje("T_AbrirIncidencia");
                            modalCargando.IsVisible = true;
                            // Red keeps the current value and opens an incidents page for the item
                            // stored in sCodiRegistre. OnAppearing redraws afterwards.
                            Cls_Param_Incidencia paramInci = new Cls_Param_Incidencia() { Plan = oPlan, Capitulo = oCapitulo, TipoCap = (int)E_TipoCapitulo.PAUS_INCICENTS, Registre = Variables.lRegistrosCapitulo[Int32.Parse(sCodiRegistre)] };
                            bIncidenciaAbierta = true;
                            await Navigation.PushAsync(new Incidencias(paramInci));
                            break;
                    }
                    tmpImatge = null;
                }
            }
            else if (sender.GetType() == typeof(ContentView))
            {
                // A tap on the popup background closes it and forgets the pending tick.
                popup_img_tick.IsVisible = false;
                tmpImatge = null;
            }
            else if (sender.GetType() == typeof(StackLayout))//caso de q le demos sobre el boton ceruz
            {
                // The close button inside a StackLayout only hides the popup and leaves tmpImatge
                // set.
                if (((StackLayout)sender).ClassId == "ImgCancelar")
                {
                    popup_img_tick.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Evento asociado a la seleccion de la coleccion de capitulo de la modal teclado_num
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Evento_PulsarGrid_31_Modal(object sender, EventArgs e)
        {
            // Closing the keypad without a choice clears the shared calculator result.
            Variables.sResultCalculadora = "";
            popup_teclado_num.IsVisible = false;
        }

        /// <summary>
        /// Al pulsar sobre un label te lo edita y se queda como editbox. Asociado al evento de tipo texto
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Evento_PulsarGrid_Entry(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(Image))
            {
                Image img = (Image)sender;
                // The sender can be the placeholder image, whose parent stack holds the Entry at
                // child 1, or the whole stack. Both paths show the entry and hide the image.
                StackLayout stack = (StackLayout)img.Parent;
                Entry entry = (Entry)stack.Children[1];
                entry.IsVisible = true;
                img.IsVisible = false;
                // The short delay lets the entry become visible before Focus is called. The
                // TextChanged handler is then added on each opening.
                await Task.Delay(100);
                entry.Focus();
                entry.TextChanged += Actualitza_Text;
            }
            else if (sender.GetType() == typeof(StackLayout))
            {
                StackLayout stack = (StackLayout)sender;
                Image img = (Image)stack.Children[0];
                Entry entry = (Entry)stack.Children[1];
                entry.IsVisible = true;
                img.IsVisible = false;
                await Task.Delay(100);
                entry.Focus();
                entry.TextChanged += Actualitza_Text;
            }
        }

        /// <summary>
        /// Evento que despues de haber seleccionado un selector valido, cambia la imagen por la imagen del selector seleccionado
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Evento_PulsarGrid_Selector(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(Frame))
            {
                modalSelec.titulo = Utils.Mensaje("T_SelProducto");
                // Builds the selector's list inside modalSelec, then opens the selection popup
                // with rotation blocked until the back button closes it.
                modalSelec.CreaListaEjemplo(22);
                modalSelec.CargaStacks();
                popup_selecciona.IsVisible = true;
                DependencyService.Get<Interficies.IScreenOrientation>(DependencyFetchTarget.GlobalInstance).BlockRotation();
            }
        }

        /// <summary>
        /// Al pulsar sobre el stack te lo cambia por un teclado numerico, asociado a la clase de tipo Numerico
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Evento_PulsarGrid_31(object sender, EventArgs e)
        {
            StackLayout stack = (StackLayout)sender;
            int iCodi = Int32.Parse(stack.ClassId);
            // A visible value label means the item already has a value. If it has no incident, the
            // keypad opens. If an incident is recorded, an incidents page opens for the current
            // value instead.
            if (((Label)stack.Children[1]).IsVisible)
            {
                if (Variables.lRegistrosCapitulo[iCodi].Incidencia_Tipo == -1)
                {
                    tmpStack = stack;
                    cTecladoNum.Titulo=Variables.lRegistrosCapitulo[iCodi].Valor;
                    cTecladoNum.RangoMinimo = Variables.lRegistrosCapitulo[iCodi].MinValue;
                    cTecladoNum.RangoMaximo = Variables.lRegistrosCapitulo[iCodi].MaxValue;
                    cTecladoNum.PagRet = this;
                    // Z items open the keypad unsigned, and the range comes from the item's
                    // MinValue and MaxValue. The result returns to PosaNumCalculadora through
                    // PagRet and tmpStack.
                    if (Variables.lRegistrosCapitulo[iCodi].Tipo == "Z")
                    {
                        cTecladoNum.sinSigno = true;
                    }
                    else
                    {
                        cTecladoNum.sinSigno = false;
                    }
                    popup_teclado_num.IsVisible = true;
                    DependencyService.Get<Interficies.IScreenOrientation>(DependencyFetchTarget.GlobalInstance).BlockRotation();
                }
                else
                {
                    modalCargando.IsVisible = true;
                    Cls_Param_Incidencia paramInci = new Cls_Param_Incidencia() { Plan = oPlan, Capitulo = oCapitulo, TipoCap = (int)E_TipoCapitulo.PAUS_INCICENTS, Registre = Variables.lRegistrosCapitulo[iCodi], Valor = Variables.lRegistrosCapitulo[iCodi].ValorContingut };
                    bIncidenciaAbierta = true;
                    await Navigation.PushAsync(new Incidencias(paramInci));
                }
            }
            else
            {
                // An empty field always opens the keypad, whatever its incident state.
                tmpStack = stack;
                cTecladoNum.Titulo = Variables.lRegistrosCapitulo[iCodi].Valor;
                cTecladoNum.RangoMinimo = Variables.lRegistrosCapitulo[iCodi].MinValue;
                cTecladoNum.RangoMaximo = Variables.lRegistrosCapitulo[iCodi].MaxValue;
                cTecladoNum.PagRet = this;
                if (Variables.lRegistrosCapitulo[iCodi].Tipo == "Z")
                {
                    cTecladoNum.sinSigno = true;
                }
                else
                {
                    cTecladoNum.sinSigno = false;
                }
                popup_teclado_num.IsVisible = true;
                DependencyService.Get<Interficies.IScreenOrientation>(DependencyFetchTarget.GlobalInstance).BlockRotation();
            }
        }

        /// <summary>
        /// Abrimos el adjunto
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Evento_PulsarGrid_Adjunto(object sender, EventArgs e)
        {
            string sValorNom = "";
            Cls_Documento_Adjunto cDocAdj = new Cls_Documento_Adjunto();
            if (sender.GetType() == typeof(StackLayout))
            {
                StackLayout stack = (StackLayout)sender;
                int iIndex = Int32.Parse(stack.ClassId);
                //comprobamos si la camara está activa o no
                string valor = await Utils.DevuelveValorCapituloParametroTCS(oPlan.Codigo, oCapitulo.Codigo, "20");
                if (valor=="")
                {
                    cDocAdj= await PideFotoUsuario_DocAdj();
                }
                else
                {
                    cDocAdj = await Utils.AbreModalAdjunto(oPlan.Codigo, oCapitulo.Codigo, Variables.lRegistrosCapitulo[iIndex].Linea, Variables.lRegistrosCapitulo[iIndex].Item_Cod,cDocAdj);
                    
                }

                //aquí actualizamos los cambios en el grid.
                Image img = (Image)stack.Children[0];
                Label label = (Label)stack.Children[1];

                if (cDocAdj != null)
                {
                    // Stored as "name^base64", with "^scope" appended when Ambito is set. The
                    // label shows the name up to its first dot, so "photo.jpg" becomes "photo". A
                    // null result changes nothing.
                    sValorNom = cDocAdj.NomDoc + "^" + cDocAdj.Base64Doc;
                    if (cDocAdj.Ambito != "" && cDocAdj.Ambito !=null)
                    {
                        sValorNom = sValorNom + "^" + cDocAdj.Ambito;
                    }
                    Variables.lRegistrosCapitulo[iIndex].ValorContingut = sValorNom;
                    label.Text = cDocAdj.NomDoc.Split('.')[0];
                    label.IsVisible = true;
                    img.IsVisible = false;
                }
            }

        }

        /// <summary>
        /// Pide una foto al usuario, de la camara o de la galeria
        /// </summary>
        /// <returns></returns>
        private async Task<Cls_Documento_Adjunto> PideFotoUsuario_DocAdj()
        {
            Cls_Documento_Adjunto cDocAdj = new Cls_Documento_Adjunto();
            //preguntamos si quiere utilizar la cámara o la galeria
            MediaFile file = null;
            // A null answer skips both sources and returns null. Any answer other than the camera
            // text picks from the gallery.
            string result = await Utils.ModalPregunta(this, "CAMERAGALERIA");
            
            string sNomFoto = "";
            //Respuesta
            if (result != null)
            {
                //Camara
                if (result.Equals(Utils.Mensaje("T_Camara")))
                {
                    try
                    {
                        // Errors from the media plugin are swallowed, leaving file null, so the
                        // caller sees the same null as a cancel.
                        file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
                        {
                            SaveMetaData = false,
                            PhotoSize=Plugin.Media.Abstractions.PhotoSize.Custom,
                            CustomPhotoSize=20
                        });
                    }
                    catch (Exception)
                    {
                    }
                }
                //Galeria
                else
                {
                    try
                    {
                        file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
                        {
                            SaveMetaData = false,
                            PhotoSize = Plugin.Media.Abstractions.PhotoSize.Custom,
                            CustomPhotoSize = 20
                        });
                    }
                    catch (Exception)
                    {
                    }
                }
                //si hemos obtenido un path de foto
                if (file != null)
                {
                    //guardamos la imagen en Base64 para guardarla posteriormente
                    var bytes = System.IO.File.ReadAllBytes(file.Path);
                    // The name is the last "/" segment of the file path. The whole file is read
                    // into memory and stored as Base64.
                    sNomFoto = file.Path;
                    sNomFoto = sNomFoto.Split('/')[sNomFoto.Split('/').Length-1];

                    cDocAdj.Base64Doc = Convert.ToBase64String(bytes);
                    cDocAdj.NomDoc = sNomFoto;
                }
            }

            // When no photo is obtained, null is returned, so the caller leaves the stored value.
            return file == null ? null : cDocAdj;
        }

        /// <summary>
        /// Guarda los registros. Si falta informar una incidencia abre la pantalla de incidencias.
        /// Si es el ultimo paso, pasa el standby a valores.
        /// </summary>
        /// <returns></returns>
        private async Task<E_EstadoGuardarRegistros> GuardaRegistros(string colaborador)
        {
            // If Utils.CompruebaItems rejects the items, the result is NOTOK and nothing is saved
            // or opened.
            bool bItemsCorrectos = Utils.CompruebaItems(Variables.lRegistrosCapitulo, (int)E_TipoCapitulo.PAUS_INCICENTS);
            E_EstadoGuardarRegistros eRet = E_EstadoGuardarRegistros.NOTOK;
            if (bItemsCorrectos)
            {
                eRet = E_EstadoGuardarRegistros.OK;
                Cls_Item itemIncidencia = null;
                //buscamos el registro de incidencia que aun no tenga incidencia informada
                foreach (Cls_Item item in Variables.lRegistrosCapitulo)
                {
                    if (item.Tipo == "I" || item.Tipo == "Y")
                    {
                        if (item.Incidencia_Tipo == -1)
                        {
                            itemIncidencia = item;
                        }
                    }
                }
                if (itemIncidencia != null)
                {
                    Cls_Param_Incidencia paramInci = new Cls_Param_Incidencia() { Plan = oPlan, Capitulo = oCapitulo, TipoCap = (int)E_TipoCapitulo.PAUS_INCICENTS, Registre = itemIncidencia };
                    modalCargando.Text = Utils.Mensaje("T_AbrirIncidencia");
                    modalCargando.IsVisible = true;
                    bIncidenciaAbierta = true;
                    Variables.estadoIncidencia = E_EstGuardInciObli.ABIERTA;
                    await Navigation.PushAsync(new Incidencias(paramInci, false));
                    // PAUSADO tells callers an incidents page is on top, so they neither close the
                    // screen nor show an error.
                    eRet = E_EstadoGuardarRegistros.PAUSADO;
                }
            }

            if (eRet == E_EstadoGuardarRegistros.OK)
            {
                foreach (Cls_Item item in Variables.lItemsAGuardar)
                {
                    // Every item to save gets the record's multi id before the two-step save of
                    // the current step.
                    item.Multi_Id = iMultiId;
                }

                if (!await Utils.GuardaValoresItems2Pasos(Variables.lItemsAGuardar, oPlan.Codigo, oCapitulo.Codigo, colaborador, Variables.iFaseActual, sDescLin))
                {
                    eRet = E_EstadoGuardarRegistros.NOTOK;
                }
            }
            if (eRet == E_EstadoGuardarRegistros.OK)//si se ha guardado los items , mira si se ha pasado por la ultima de la serie y en este caso , si hay items pendientes los pasa a valores y elimina el ticket
            {
                int iUltimoPaso = await Utils.DevuelveUltimoPasoStandBy(oPlan.Codigo, oCapitulo.Codigo);
                // -1 is treated as no last step. For example, with last step 3, saving step 3
                // converts the record to values, while saving step 2 keeps it as stand-by. A
                // failed conversion returns NOTOK even though the items were saved.
                if (iUltimoPaso != -1 && iUltimoPaso == Variables.iFaseActual)
                {
                    if (!await Utils.PasarStandByAValoresMulti(oPlan.Codigo, oCapitulo.Codigo,iMultiId,iLinea,sDescLin))
                    {
                        eRet = E_EstadoGuardarRegistros.NOTOK;
                    }
                }
            }
            return eRet;
        }

        protected override bool OnBackButtonPressed()
        {
            if (FlagSalir == false)//si s«ha apretat algun cop d«anar enrera
            {
                FlagSalir = true;
                // The timer callback returns false, so it runs once and re-arms the back button
                // after Variables.TiempoFlagBotonAtras milliseconds.
                Device.StartTimer(TimeSpan.FromMilliseconds(Variables.TiempoFlagBotonAtras), () =>
                {
                    FlagSalir = false;
                    return false;
                });
                // The first visible popup in this order is closed and rotation is re-enabled. The
                // press is consumed, and the page stays open.
                if (popup_teclado_num.IsVisible)
                {
                    popup_teclado_num.IsVisible = false;
                    DependencyService.Get<Interficies.IScreenOrientation>(DependencyFetchTarget.GlobalInstance).EnableRotation();
                }
                else if (popup_info.IsVisible)
                {
                    DependencyService.Get<Interficies.IScreenOrientation>(DependencyFetchTarget.GlobalInstance).EnableRotation();
                    popup_info.IsVisible = false;
                }
                else if (popup_selecciona.IsVisible)
                {
                    DependencyService.Get<Interficies.IScreenOrientation>(DependencyFetchTarget.GlobalInstance).EnableRotation();
                    popup_selecciona.IsVisible = false;
                }
                else if (popup_modaltext.IsVisible)
                {
                    DependencyService.Get<Interficies.IScreenOrientation>(DependencyFetchTarget.GlobalInstance).EnableRotation();
                    popup_modaltext.IsVisible = false;
                }
                else if (popup_cronometre.IsVisible)
                {
                    DependencyService.Get<Interficies.IScreenOrientation>(DependencyFetchTarget.GlobalInstance).EnableRotation();
                    popup_cronometre.IsVisible = false;
                }
                else if (popup_modalentry.IsVisible)
                {
                    DependencyService.Get<Interficies.IScreenOrientation>(DependencyFetchTarget.GlobalInstance).EnableRotation();
                    popup_modalentry.IsVisible = false;
                }
                else if (bCanvis())
                {
                    // The question is asked on the main thread because this override cannot await.
                    // The method returns true at once, and the page is popped later only if the
                    // user confirms.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        string sRes = await Utils.ModalPregunta(this, "SORTIRSENSEGUARDAR");
                        if (sRes != null && sRes.Equals(Utils.Mensaje("T_Si")))
                        {
                            Variables.bTimerActivo = false;
                            await Navigation.PopAsync();
                        }
                    });
                }
                else//surtim
                {
                    // Only with no popup open and no values does the default back behaviour run.
                    return base.OnBackButtonPressed();
                }
            }

            return true;
        }

        protected override void OnAppearing()
        {
            // On return from an incidents page opened by a tick, keypad or save, the rows are
            // rebuilt from the list so the recorded incident shows.
            if (bIncidenciaAbierta)
            {
                RePintaComponents();
                bIncidenciaAbierta = false;
            }
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Runs whenever the page is hidden, including when an incidents page is pushed over
            // it.
            Variables.bTimerActivo = false;
        }



        #endregion
    }
}
