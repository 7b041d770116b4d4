/*
 * Builds a horizontally scrollable row of four tabs whose highlighted entry follows the bindable
 * OpcionMenu value, and opens the matching page when a tab is tapped. Setting OpcionMenu runs
 * SeleccionaMenu, which clears stackGeneral and rebuilds each tab through InsertaOpcio, wiring its
 * tap to Evento_Pulsar. Evento_Pulsar tells the tabs apart by ClassId, shows the bound
 * ModalCargando overlay and pushes a page. When layout reports a size, ConfiguraScrollView
 * compares the page width with the scroll content and, if the content is wider, shows the right
 * arrow and scrolls toward the selected tab, with the isScrolling flag keeping layout passes from
 * rerunning it.
 */
using APP_MivaRia.Clases;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPestanas : StackLayout
    {
        #region Constructor i inicialització
        public MenuPestanas()
        {
            InitializeComponent();

            // SeleccionaMenu and ConfiguraScrollView call ToUpper on OpcionMenu, so a value is
            // needed; assigning through the setter here also builds the tabs for the first time,
            // with the HOY tab highlighted.
            if (OpcionMenu == null)
                OpcionMenu = "HOY";

            this.Inicialitza();
        }
        private void Inicialitza()
        {
        }
        #endregion

        #region Eventos
        /// <summary>
        /// Only a sender whose runtime type is exactly StackLayout is handled, so derived layouts
        /// are ignored. The overlay is hidden after the await, so it stays up until PushAsync
        /// completes, and it is also hidden when the ClassId matches no case.
        /// </summary>
        private async void Evento_Pulsar(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(StackLayout)) {
                switch (((StackLayout)(sender)).ClassId)
                {
                    case "stackTareasHoy":
                        ModalCargando.IsVisible = true;
                        await Navigation.PushAsync(new PlanesHoy());
                        break;
                    case "stackTareasEsp":
                        ModalCargando.IsVisible = true;
                        await Navigation.PushAsync(new PlanesEspor());
                        break;

                    case "stackIncidencias":
                        ModalCargando.IsVisible = true;
                        await Navigation.PushAsync(new ConsultaIncidencias());
                        break;
                    case "stackDocumentacion":
                        ModalCargando.IsVisible = true;
                        await Navigation.PushAsync(new PlanesDoc());
                        break;
                    // None of the tabs built by InsertaOpcio carries this ClassId. isScrolling is
                    // raised around the scroll so that size allocations during it don't rerun
                    // ConfiguraScrollView.
                    case "stackDerecha":
                        isScrolling = true;
                        await scrGeneral.ScrollToAsync(50, 0, true);
                        isScrolling = false;
                        break;
                }
                ModalCargando.IsVisible = false;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Each tab is a vertical stack of a bold label over a 3-unit-high underline, and both
        /// share the same side margins, so the underline spans the text. A selected tab gets its
        /// label and underline in the app colour; otherwise the underline stays transparent but
        /// keeps its height, so selected and unselected tabs line up.
        /// </summary>
        private void InsertaOpcio(string sClassId, string sTitulo, bool estaSeleccionado = false, double marginDerecha = 0)
        {
            var tgr = new TapGestureRecognizer();
            tgr.Tapped += Evento_Pulsar;

            var stackButton = new StackLayout
            {
                ClassId = sClassId,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                GestureRecognizers = { tgr },
            };

            Label lblCalendario = new Label()
            {
                Text = sTitulo,
                Margin = new Thickness(20, 5, marginDerecha, 2),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontSize = Variables.FontSizeGrid - 1,
            };

            BoxView boxDerecha = new BoxView()
            {
                HeightRequest = 3,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(20, 0, marginDerecha, 0),
            };

            if (estaSeleccionado)
            {
                lblCalendario.TextColor = Color.FromHex(Variables.ColorMivaRia);
                boxDerecha.BackgroundColor = Color.FromHex(Variables.ColorMivaRia);
            }

            stackButton.Children.Add(lblCalendario);
            stackButton.Children.Add(boxDerecha);

            stackGeneral.Children.Add(stackButton);
        }

        /// <summary>
        /// Clearing first keeps repeated calls from piling up duplicate tabs. Matching uses the
        /// upper-cased value, so "incidencias" selects the third tab, and a value matching none
        /// leaves every tab unselected. Only the last tab gets a right margin of 20, leaving space
        /// at the end of the row.
        /// </summary>
        public void SeleccionaMenu()
        {
            stackGeneral.Children.Clear();

            InsertaOpcio("stackTareasHoy", Clases.Utils.Mensaje("T_tareas_hoy"), this.OpcionMenu.ToUpper().Equals("HOY"));
            InsertaOpcio("stackTareasEsp", Clases.Utils.Mensaje("T_tareas_espo"), this.OpcionMenu.ToUpper().Equals("ESPORADICAS"));
            InsertaOpcio("stackIncidencias", Clases.Utils.Mensaje("T_incidencias"), this.OpcionMenu.ToUpper().Equals("INCIDENCIAS"));
            InsertaOpcio("stackDocumentacion", Clases.Utils.Mensaje("T_Documentacion"), this.OpcionMenu.ToUpper().Equals("DOCUMENTACION"), 20);
        }

        private void ConfiguraScrollView()
        {
            double DistanciaScroll;

            // The arrow and the automatic scroll apply only when the tab row is wider than the
            // main page.
            if (Application.Current.MainPage.Width < scrGeneral.ContentSize.Width)
            {
                stackFlechaDerecha.IsVisible = true;

                // isScrolling stays true after this branch, so from then on OnSizeAllocated skips
                // this method unless the tap handler's scroll case clears the flag.
                isScrolling = true;

                DistanciaScroll = 0;
                // Offsets grow by 30 per tab: ESPORADICAS scrolls to x = 30 and DOCUMENTACION to x
                // = 90, while an unknown value stays at 0.
                switch (this.OpcionMenu.ToUpper())
                {
                    case "HOY":
                        DistanciaScroll = 0;
                        stackFlechaDerecha.IsVisible = true;
                        break;
                    case "ESPORADICAS":
                        DistanciaScroll = 30;
                        break;
                    case "INCIDENCIAS":
                        DistanciaScroll = 60;
                        break;
                    case "DOCUMENTACION":
                        DistanciaScroll = 90;
                        break;
                    default:
                        break;
                }

                // The scroll runs once after 100 ms, because returning false stops the timer; the
                // ScrollToAsync task is not awaited.
                Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                {
                    scrGeneral.ScrollToAsync(DistanciaScroll, 0, true);
                    return false;
                }
                );
            }
            else
            {
                stackFlechaDerecha.IsVisible = false;
            }
        }
        #endregion

        #region Properties i events
        /// <summary>
        /// The default is null and the binding is TwoWay. The callback fires only when the value
        /// actually changes, so a changing set through the property setter rebuilds the tabs twice.
        /// </summary>
        public static readonly BindableProperty OpcionMenuProperty =
            BindableProperty.Create(propertyName: "OpcionMenu",
                                    returnType: typeof(string),
                                    declaringType: typeof(MenuPestanas),
                                    defaultValue: default(string),
                                    defaultBindingMode: BindingMode.TwoWay,
                                    propertyChanged: (b, o, n) => ((MenuPestanas)b).SeleccionaMenu());
        public string OpcionMenu
        {
            get { return (string)GetValue(OpcionMenuProperty); }
            // Every set rebuilds the tabs, and so does every change that comes through markup or
            // the TwoWay binding, so the highlight always follows the value.
            set
            {
                SetValue(OpcionMenuProperty, value);
                SeleccionaMenu();
            }
        }


        public static readonly BindableProperty NavProperty =
            BindableProperty.Create(propertyName: "Nav",
                                    returnType: typeof(INavigation),
                                    declaringType: typeof(MenuPestanas),
                                    defaultValue: default(INavigation),
                                    defaultBindingMode: BindingMode.TwoWay);

        public INavigation Nav
        {
            get { return (INavigation)GetValue(NavProperty); }
            set { SetValue(NavProperty, value); }
        }


        /// <summary>
        /// The overlay that Evento_Pulsar shows while a page is being pushed, supplied from outside
        /// through binding.
        /// </summary>
        public static readonly BindableProperty ModalCargandoProperty =
            BindableProperty.Create(propertyName: "ModalCargando",
                                    returnType: typeof(ModalCargando),
                                    declaringType: typeof(MenuPestanas),
                                    defaultValue: default(ModalCargando),
                                    defaultBindingMode: BindingMode.TwoWay);

        public ModalCargando ModalCargando
        {
            get { return (ModalCargando)GetValue(ModalCargandoProperty); }
            set { SetValue(ModalCargandoProperty, value); }
        }



        #endregion

        /// <summary>
        /// Any scroll of scrGeneral hides the right arrow.
        /// </summary>
        private void scrGeneral_Scrolled(object sender, ScrolledEventArgs e)
        {
            stackFlechaDerecha.IsVisible = false;
        }

        bool isScrolling = false;
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // A width of -1 means the control has no real size yet, so configuration waits for an
            // actual width. The isScrolling check stops a layout pass during a scroll from
            // restarting it.
            if (width != -1 && !isScrolling)
            {
                ConfiguraScrollView();
            }
        }

    }
}
