/*
 * Custom Android renderer for the shared CustomDatePicker control. Once the native control exists,
 * it styles it by the control's Tipo string, tinting the field's underline with the control's
 * TextColor and centring the date text. Other DatePicker elements pass through the base renderer
 * untouched. Styling happens only when an element is attached; later property changes go straight
 * to the base handler.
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
using Android.Icu.Text;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace APP_MivaRia.Droid.Resources
{
    class CustomDatePickerRenderer : DatePickerRenderer
    {
        public CustomDatePickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.DatePicker> e)
        {
            base.OnElementChanged(e);

            // Control is the native view the base created, and both it and the new element must
            // exist. This event also fires when an element is detached, in which case NewElement
            // is null.
            if (Control != null && e.NewElement != null)
            {
                // This is an exact type match, so a subclass of CustomDatePicker is not styled
                // here.
                if (e.NewElement.GetType() == typeof(UserControls.CustomDatePicker))
                {
                    CustomDatePicker customDatePicker = (CustomDatePicker)e.NewElement;

                    // Matching is case-sensitive. "registromulti", "incidencias" and every other
                    // value, including null, run the same tint-and-centre block; only "base" keeps
                    // the native look.
                    switch (customDatePicker.Tipo)
                    {
                        case "base":

                            break;

                        case "registromulti":

                            {
                                // API 21 and up tint the background through BackgroundTintList.
                                // Older devices recolour the background drawable with a SrcAtop
                                // filter, which paints the colour over its visible pixels. For
                                // example, a red TextColor gives a red underline on either path.
                                if(Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                                {
                                    Control.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(customDatePicker.TextColor.ToAndroid());

                                }
                                else
                                {
                                    Control.Background.SetColorFilter(customDatePicker.TextColor.ToAndroid(), PorterDuff.Mode.SrcAtop);

                                }



                                // Centres the text through both the view's text alignment and its
                                // horizontal gravity.
                                Control.TextAlignment = Android.Views.TextAlignment.Center;
                                Control.Gravity = GravityFlags.CenterHorizontal;

                            }

                            break;

                        case "incidencias":

                            {


                                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                                {

                                    Control.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(customDatePicker.TextColor.ToAndroid());
                                }
                                else
                                {
                                    Control.Background.SetColorFilter(customDatePicker.TextColor.ToAndroid(), PorterDuff.Mode.SrcAtop);
                                }

                                Control.TextAlignment = Android.Views.TextAlignment.Center;
                                Control.Gravity = GravityFlags.CenterHorizontal;
                            }

                            break;
                        default:
                            {
                                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                                {
                                    Control.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(customDatePicker.TextColor.ToAndroid());
                                }
                                else
                                {
                                    Control.Background.SetColorFilter(customDatePicker.TextColor.ToAndroid(), PorterDuff.Mode.SrcAtop);
                                }

                                Control.TextAlignment = Android.Views.TextAlignment.Center;
                                Control.Gravity = GravityFlags.CenterHorizontal;
                            }
                            break;

                    }
                }
            }
        }

        /// <summary>
        /// This only forwards to the base, so a later change to TextColor or Tipo does not redo the
        /// styling above.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }
    }
}
