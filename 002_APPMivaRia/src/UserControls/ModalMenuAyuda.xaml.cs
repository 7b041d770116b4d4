/*
 * Shows a side help menu as a modal page: it loads the help entries, builds one tappable row per
 * entry with an icon picked from the link's extension, and opens the tapped entry's link through
 * the system launcher. The constructor flags the menu as open in Variables, starts loading and
 * starts the slide-in animation. Each row and button stores its position in ClassId, which is used
 * later as an index into Variables.lAyudaGeneral, so that list must keep the same order while the
 * page is shown. Cancelling slides the menu out and pops the modal when the animation finishes.
 */
using Xamarin.Forms;
using System;
using System.Linq;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using APP_MivaRia.Clases;

namespace APP_MivaRia.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalMenuAyuda : ContentPage
    {
        /// <summary>
        /// Its Height sets the menu's top margin on every animation frame.
        /// </summary>
        private MenuSuperior menusuperior;
        /// <summary>
        /// Set by the first back press and cleared by a timer; a second press while it is set
        /// closes the modal.
        /// </summary>
        private bool FlagSalir = false;

        /// <summary>
        /// Becomes false when the help list loads successfully but holds no entries.
        /// </summary>
        public bool bCargaPagina { get; set; } = true;
        /// <summary>
        /// Index of the row being built, written into each row's ClassId and its button's ClassId.
        /// </summary>
        int iCount;
        public ModalMenuAyuda(MenuSuperior menusuperior)
        {
            Variables.bMenuUsuAyudaAbierto = true;
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetModalPresentationStyle(this.On<iOS>(), UIModalPresentationStyle.OverFullScreen);
            InitializeComponent();
            this.menusuperior = menusuperior;
            // CargaMenu is async void, so the constructor does not wait for it and rows can appear
            // after the slide-in has started.
            CargaMenu();
            AnimaMenu();
        }
        public async void CargaMenu()
        {
            // The rows are rebuilt only when the load reports success; otherwise the stack keeps
            // whatever it already held.
            if (await Utils.CargaAyudaGeneral())
            {
                // The counter restarts at 0 and the stack is emptied, so each ClassId equals the
                // entry's position in the list.
                iCount = 0;
                stackGeneral.Children.Clear();
                if (Variables.lAyudaGeneral.Count == 0)
                {
                    bCargaPagina = false;
                }
                foreach (Cls_StrCodigo_Descripcion item_Ayuda in Variables.lAyudaGeneral)
                {
                    // Codigo becomes the button text and Descripcion is treated as the link.
                    CreaItemAyuda(item_Ayuda.Codigo, item_Ayuda.Descripcion);
                    iCount++;
                }

            }
        }


        public void CreaItemAyuda(String sDesc, String sUrl)
        {
            String sImage;
            TapGestureRecognizer tapAbreURL = new TapGestureRecognizer();
            tapAbreURL.Tapped += AbreEnlace;
            StackLayout sl_item = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(5, 0, 0, 0),
                ClassId = iCount.ToString(),
                BackgroundColor = Color.Transparent
            };
            sl_item.GestureRecognizers.Add(tapAbreURL);

            // The extension is the text after the last dot and matches case-sensitively:
            // "manual.pdf" gets the document icon, but "manual.PDF", or a link with no dot, falls
            // through to the generic link icon.
            String[] sDivUrl = sUrl.Split('.');
            switch (sDivUrl.Last())
            {
                case "doc":
                case "xls":
                case "pdf":
                case "docx":
                case "xlsx":
                    sImage = "Ayuda_Doc.png";
                    break;
                case "jpg":
                case "png":
                case "jpeg":
                    sImage = "Ayuda_Imagen.png";
                    break;
                case "mp4":
                case "avi":
                case "mkv":
                    sImage = "Ayuda_Video.png";
                    break;
                default:
                    sImage = "Ayuda_URL.png";
                    break;
            }

            Image img_item = new Image
            {
                ClassId = "img_ajuda",
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = 30,
                WidthRequest = 30,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(10, 0, 0, 0),
                Source = sImage
            };

            Button button_item = new Button
            {
                ClassId = iCount.ToString(),
                Text = sDesc,
                TextColor = Color.Black,
                Margin = new Thickness(-15, 10, 10, 10),
                FontSize = 15,
                WidthRequest = 150,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start
            };
            button_item.Clicked += AbreEnlace;

            BoxView bxView_item = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.LightGray,
                Margin = new Thickness(20, 0, 20, 0),
                VerticalOptions = LayoutOptions.End
            };

            sl_item.Children.Add(img_item);
            sl_item.Children.Add(button_item);
            stackGeneral.Children.Add(sl_item);
            stackGeneral.Children.Add(bxView_item);
        }

        private async void AbreEnlace(object sender, EventArgs e)
        {
            String sClass = "";

            // The offline alert only warns the user; the code still goes on to open the link.
            if (Variables.Conexion == E_Conexion.OFFLINE)
            {
                await Application.Current.MainPage.DisplayAlert(Utils.Mensaje("I_ALERTA"), Utils.Mensaje("I_AvisoDocumentoOFFLINE"), Utils.Mensaje("T_OK"));
            }

            // Only exact StackLayout or Button senders are matched; any other sender leaves sClass
            // empty, and nothing is opened.
            if (sender.GetType() == typeof(StackLayout))
            {
                StackLayout stackLayout = (StackLayout)sender;
                sClass = stackLayout.ClassId;
            }
            else if (sender.GetType() == typeof(Button))
            {
                Button button = (Button)sender;
                sClass = button.ClassId;
            }
            if (sClass != "")
            {
                // The ClassId is parsed back into the row index, e.g. "2" reads the third entry's
                // Descripcion.
                String sUrl = Variables.lAyudaGeneral[int.Parse(sClass)].Descripcion;
                try
                {
                    // Any exception from the launcher is caught and ignored.
                    await Xamarin.Essentials.Launcher.OpenAsync(sUrl);
                }
                catch (System.Exception)
                {

                }
            }
        }

        public async void AnimaMenu()
        {
            // The margin is set before the content is shown, so the content first appears in this
            // shifted position.
            Content.Margin = new Thickness(0, 0, -220, 0);
            Content.IsVisible = true;
            // Content.Width is read when the timer fires, 200 ms later, rather than during
            // construction. The callback returns false, so it runs once.
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                // Animates the right margin from -Width to 0; with a width of 300 it goes from
                // -300 to 0 over 150 ms.
                var slideAnimation = new Animation(
                    callback: AccionAnimacion,
                    start: -Content.Width,
                    end: 0,
                    easing: Easing.Linear);
                Content.Animate("Animacion Menu", slideAnimation, rate: 8, length: 150, easing: Easing.Linear);
                return false;
            });
        }

        public void AccionAnimacion(double d)
        {
            // The top margin places the menu 20 units above the bottom edge of the top menu.
            Content.Margin = new Thickness(0, menusuperior.Height - 20, d, 0);
        }

        /// <summary>
        /// Its signature matches Animate's finished callback (final value, cancelled flag). The
        /// modal is popped without a platform transition.
        /// </summary>
        public void CierraModal(double d, bool b)
        {
            Navigation.PopModalAsync(false);
        }

        void OnCancel(object sender, System.EventArgs e)
        {
            // Runs the slide-in in reverse and pops the page when it ends. Rotation is re-enabled
            // right away, before the slide-out finishes.
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                var slideAnimation = new Animation(
                      callback: AccionAnimacion,
                      start: 0,
                      end: -Content.Width,
                      easing: Easing.Linear);
                Content.Animate("Animacion Menu", slideAnimation, rate: 8, length: 150, easing: Easing.Linear, finished: CierraModal);
                return false;
            });
            DependencyService.Get<Interficies.IScreenOrientation>().EnableRotation();
        }

        void OnNothing(object sender, System.EventArgs e)
        {

        }
        /// <summary>
        /// Always returns true, so the system never pops the page by itself. Two presses within
        /// Variables.TiempoFlagBotonAtras milliseconds close it, without the slide-out animation
        /// and without the EnableRotation call that OnCancel makes.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!this.FlagSalir)
            {
                this.FlagSalir = true;
                Device.StartTimer(TimeSpan.FromMilliseconds(Variables.TiempoFlagBotonAtras), () =>
                {
                    this.FlagSalir = false;
                    return false;
                });
            }
            else
            {
                Navigation.PopModalAsync(false);
            }
            return true;
        }
    }
}
