using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// Pages without their own [XamlCompilation] (MainPage, CapitulosDoc, ConsultaIncidenciasCap) are compiled too.
[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace APP_MivaRia
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            MainPage = new NavigationPage(new MainPage());
        }
    }
}
