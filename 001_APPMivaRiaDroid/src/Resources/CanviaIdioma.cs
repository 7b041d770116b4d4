/*
 * Switches the app's language at run time to Catalan or Spanish. A language code picks a Java
 * locale, which becomes both the process default and the configuration locale of the current
 * Activity's Resources. It relies on Forms.Context being an Activity.
 */
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Icu.Text;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using APP_MivaRia.Interficies;
using Java.Util;

using Xamarin.Forms;

namespace APP_MivaRia.Droid.Resources
{
    public class CanviaIdioma : ICanviaIdioma
    {
        public CanviaIdioma()
        {
        }

        public void canviaIdioma(string idioma)
        {

            // This is the fallback. Any code other than "CA" or "ES", including null, ends as
            // "es". Matching is case-sensitive, so "ca" also gives Spanish.
            var config_lang = "es";

            switch (idioma)
            {
                case "CA":
                    config_lang = "ca";
                    break;

                case "ES":
                    config_lang = "es";
                    break;

            }

            // The cast throws InvalidCastException if Forms.Context is not an Activity.
            var context = (Android.App.Activity)Forms.Context;

            var config = context.Resources.Configuration;

            Java.Util.Locale _locale = new Java.Util.Locale(config_lang);

            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                Java.Util.Locale.Default = _locale;

                config.Locale = _locale;



                // Pushes the changed locale into these Resources in place, so strings looked up
                // through them afterwards resolve in the chosen language.
                context.Resources.UpdateConfiguration(config, context.Resources.DisplayMetrics);
            }
            else
            {
                // Android 20 and lower 

                // set the default locale (Locale.setDefault(Category, ...) only exists from API 24)
                Java.Util.Locale.Default = _locale;

                // set the configuration locale
                config.SetLocale(_locale);

                config.SetLayoutDirection(_locale);

                // Updates the current Resources in place, as in the branch above.
                context.Resources.UpdateConfiguration(config, context.Resources.DisplayMetrics);

                
            }

        }
    }
}
