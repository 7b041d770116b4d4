/*
 * Android renderer for the shared CustomPicker control. When an element is attached, its Tipo
 * string picks how the native picker field is styled. Styled kinds tint the underline with the
 * picker's TextColor; "registromulti" also sets fixed padding, while "incidencia" and "idioma"
 * centre the text. "base", any other value and plain Picker elements keep the AppCompat base look.
 */
using Android.Content;
using Android.Graphics;
using APP_MivaRia.UserControls;
using Android.OS;

using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Content.Res;

using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;

using Xamarin.Forms.Platform.Android.AppCompat;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace APP_MivaRia.Droid.Resources
{
    class CustomPickerRenderer : Xamarin.Forms.Platform.Android.AppCompat.PickerRenderer
    {
        public CustomPickerRenderer(Context context) : base(context)
        {
            AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            if (Control != null && e.NewElement != null)
            {
                // This is an exact type check, so subclasses of CustomPicker are skipped.
                if (e.NewElement.GetType() == typeof(UserControls.CustomPicker))
                {
                    CustomPicker customPicker = (CustomPicker)e.NewElement;

                    // Labels are case-sensitive. A null Tipo goes to default and changes nothing.
                    switch (customPicker.Tipo)
                    {
                        case "base":

                            break;

                        case "registromulti":

                            {
                                // API 21 and later use BackgroundTintList, and earlier versions
                                // apply a SrcAtop colour filter to the background drawable, so the
                                // underline takes TextColor either way.
                                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                                {
                                    Control.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(customPicker.TextColor.ToAndroid());

                                }
                                else
                                {
                                    Control.Background.SetColorFilter(customPicker.TextColor.ToAndroid(), PorterDuff.Mode.SrcAtop);

                                }



                                // Padding is in raw pixels, in the order left, top, right, bottom.
                                // On a density-3 screen, the 50 px right inset is about 17 dp.
                                // This call replaces all four padding values the base set.
                                Control.SetPadding(0, 30, 50, 33);

                            }

                            break;


                            case "incidencia":

                            {


                                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                                {
                                    Control.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(customPicker.TextColor.ToAndroid());
                                }
                                else
                                {
                                    Control.Background.SetColorFilter(customPicker.TextColor.ToAndroid(), PorterDuff.Mode.SrcAtop);
                                }



                                // Centres the chosen item's text through both text alignment and
                                // horizontal gravity.
                                Control.TextAlignment = Android.Views.TextAlignment.Center;
                                Control.Gravity = GravityFlags.CenterHorizontal;
                            }

                            break;
                        case "idioma":

                            {


                                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                                {
                                    Control.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(customPicker.TextColor.ToAndroid());
                                }
                                else
                                {
                                    Control.Background.SetColorFilter(customPicker.TextColor.ToAndroid(), PorterDuff.Mode.SrcAtop);
                                }

                                Control.TextAlignment = Android.Views.TextAlignment.Center;
                                Control.Gravity = GravityFlags.CenterHorizontal;
                            }

                            break;
                        default:
                            break;

                    }
                }
            }
        }

        /// <summary>
        /// This only forwards to the base; none of the styling above is reapplied when properties
        /// change.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }
    }
}
