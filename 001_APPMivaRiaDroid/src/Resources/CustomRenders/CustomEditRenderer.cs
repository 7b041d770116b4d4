/*
 * Android renderer for the shared CustomEditor control. It tints the native multi-line field's
 * underline with the editor's TextColor when Tipo is one of four values. Other Tipo values, null
 * and plain Editor elements keep the base look, and property changes only reach the base handler.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using APP_MivaRia.UserControls;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using Java.Lang.Ref;
using System.ComponentModel;

using Xamarin.Forms;

using Xamarin.Forms.Platform.Android;

namespace APP_MivaRia.Droid.Resources.CustomRenders
{
    class CustomEditRenderer : EditorRenderer
    {
        public CustomEditRenderer(Context context) : base (context)
        {
            AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if(Control != null && e.NewElement != null)
            {
                // This is an exact type comparison, so subclasses of CustomEditor are not styled.
                if(e.NewElement.GetType() == typeof(UserControls.CustomEditor))
                {
                    UserControls.CustomEditor customEditor = (UserControls.CustomEditor)e.NewElement;

                    // Four case-sensitive labels share one branch. There is no default, so
                    // unmatched values leave the control as the base made it.
                    switch (customEditor.Tipo)
                    {

                        case "incidencia":

                        case "modalSelecciona":
                        case "registromulti":

                        case "ModalDocumentoAdjunto":

                            // BackgroundTintList needs API 21; below that, the background drawable
                            // gets a SrcAtop colour filter instead.
                            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                            {
                                Control.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(customEditor.TextColor.ToAndroid());

                            }
                            else
                            {
                                Control.Background.SetColorFilter(customEditor.TextColor.ToAndroid(), PorterDuff.Mode.SrcAtop);

                            }
                            break;

                        

                    }
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }
    }
}
