/*
 * An image control whose paired XAML is compiled at build time and applied on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalImagen : Xamarin.Forms.Image
    {
        public ModalImagen()
        {
            // Applies the paired XAML's settings to this image.
            InitializeComponent();
        }
    }
}
