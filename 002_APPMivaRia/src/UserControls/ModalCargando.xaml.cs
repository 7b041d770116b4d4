/*
 * Shows a loading overlay whose label, on construction, gets a localized loading message and a
 * font size taken from a shared grid size. The Text and FontSize bindable properties then override
 * those values: each setter stores the value and copies it onto the same label.
 */
using APP_MivaRia.Clases;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalCargando : AbsoluteLayout
        {
        public ModalCargando()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates lblModalCargando; before that call
            // the label field is null.
            Initialitza();
        }
        //*************************************************************************************
        private void Initialitza()
        {
            lblModalCargando.Text = Utils.Mensaje("I_Cargando");
            // The overlay text is 10 larger than grid text, so a FontSizeGrid of 14 gives 24.
            lblModalCargando.FontSize = Variables.FontSizeGrid + 10;
        }

        //*************************************************************************************
        public static readonly BindableProperty TextProperty =
        BindableProperty.Create(
          propertyName: "Text", returnType: typeof(string),
          declaringType: typeof(ModalCargando), defaultValue: null);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
                // The label changes only when this setter runs; calling SetValue on TextProperty
                // directly stores the value without touching the label.
                lblModalCargando.Text = Text;
            }
        }
        //*************************************************************************************
        public static readonly BindableProperty FontSizeProperty =
        BindableProperty.Create(
          propertyName: "FontSize", returnType: typeof(int),
          declaringType: typeof(ModalCargando), defaultValue: null);

        public int FontSize
        {
            get { return (int)GetValue(FontSizeProperty); }
            set
            {
                SetValue(FontSizeProperty, value);
                // Like Text, the label's size follows only assignments made through this setter.
                lblModalCargando.FontSize = FontSize;
            }
        }
    }
}
