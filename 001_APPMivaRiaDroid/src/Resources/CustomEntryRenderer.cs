/*
 * Android renderer for the shared CustomEntry control. For a set of Tipo values, it colours the
 * native text field's underline with the entry's TextColor. Plain Entry elements and other Tipo
 * values keep the base look.
 */
using System.ComponentModel;
using System.Runtime;
using APP_MivaRia.Interficies;
using Android.App;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Icu.Util;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using APP_MivaRia.UserControls;
using Java.IO;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace APP_MivaRia.Droid.Resources
{
    public class CustomEntryRenderer : EntryRenderer
    {
        public CustomEntryRenderer(Context context) : base(context)
        {
            AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Runs only when a new element is attached and the native control exists; detaching
            // passes a null NewElement.
            if (Control != null && e.NewElement != null)
            {
                if (e.NewElement.GetType() == typeof(UserControls.CustomEntry))
                {
                    UserControls.CustomEntry customEntry = (UserControls.CustomEntry)e.NewElement;

                    // Five labels share one block. Matching is case-sensitive, so
                    // "ModalDocumentoAdjunto" needs its capital M. Any other value, or null, falls
                    // out of the switch untouched.
                    switch (customEntry.Tipo)
                    {

                        case "registromulti":

                        case "modalSelecciona":
                        case "modalEntry":

                        case "inicio":
                        case "ModalDocumentoAdjunto":
                            {
                                // Both paths give the same tint: BackgroundTintList from API 21,
                                // otherwise a SrcAtop colour filter on the background drawable.
                                // For example, Tipo "inicio" with white text gives a white
                                // underline.
                                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                                {
                                    Control.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(customEntry.TextColor.ToAndroid());

                                }
                                else
                                {
                                    Control.Background.SetColorFilter(customEntry.TextColor.ToAndroid(), PorterDuff.Mode.SrcAtop);

                                }
                            }

                        break;

                    }
                }
            }
        }

        /// <summary>
        /// This only defers to the base, so the tint is not refreshed when TextColor changes later.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

           
        }

       


    }
}
