/*
 * Starts the Xamarin.Forms app on Android: OnCreate initializes Forms with this activity, then
 * loads App as the content.
 */
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace APP_MivaRia.Droid
{
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Forms.Init(this, bundle);
            LoadApplication(new App());
        }
    }
}
