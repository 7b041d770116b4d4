/*
 * Android renderer for the shared CustomTimePicker control. It styles the native field and builds
 * its own 24-hour time dialog with a title. OnElementChanged copies the element's Titulo into
 * titulo and, for Tipo "registromulti", tints and centres the field. CreateTimePickerDialog, which
 * overrides the base's dialog factory, builds the dialog with that title and keeps it in dialogo
 * for the title handlers.
 */
using System;

using Xamarin.Forms;


using Xamarin.Forms.Platform.Android;
using Android.Graphics;
using AndroidX.AppCompat.Widget;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Runtime;


using Android.OS;
using APP_MivaRia.UserControls;


namespace APP_MivaRia.Droid.Resources.CustomRenders
{
    class CustomTimePickerRenderer : TimePickerRenderer, Android.App.TimePickerDialog.IOnTimeSetListener
    {
        /// <summary>
        /// Holds the last dialog built by CreateTimePickerDialog; it is null until then.
        /// </summary>
        Android.App.TimePickerDialog dialogo;
        /// <summary>
        /// Holds the title copied from the element at attach time; it is empty until a
        /// CustomTimePicker is attached.
        /// </summary>
        string titulo = "";

        public CustomTimePickerRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.TimePicker> e)
        {
            base.OnElementChanged(e);

            if (Control != null && e.NewElement != null)
            {
                if (e.NewElement.GetType() == typeof(UserControls.CustomTimePicker))
                {
                    CustomTimePicker customTimePicker = (CustomTimePicker)e.NewElement;

                    // This is copied before the switch, so every Tipo gets the title. A later
                    // change to Titulo on the element is not picked up here.
                    titulo = customTimePicker.Titulo;

                    switch (customTimePicker.Tipo)
                    {
                        case "base":

                            break;

                        case "registromulti":
                            {
                                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                                {
                                    Control.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(customTimePicker.TextColor.ToAndroid());

                                }
                                else
                                {
                                    Control.Background.SetColorFilter(customTimePicker.TextColor.ToAndroid(), PorterDuff.Mode.SrcAtop);

                                }

                                Control.TextAlignment = Android.Views.TextAlignment.Center;
                                Control.Gravity = GravityFlags.CenterHorizontal;
                            }

                            break;
                    }
                }
            }

        }
        protected override Android.App.TimePickerDialog CreateTimePickerDialog(int hours, int minutes)
        {
            // The final true makes the dialog 24-hour. This renderer is passed as the time-set
            // listener, and hours and minutes seed the initial selection.
            dialogo = new Android.App.TimePickerDialog(Context, this, hours, minutes, true);


            dialogo.SetTitle(titulo);
            return dialogo;
        }

        /// <summary>
        /// dialogo is null until the first dialog is created, so these handlers throw if run earlier.
        /// </summary>
        void Dialogo_ShowEvent(object sender, EventArgs e)
        {
            dialogo.SetTitle(titulo);
        }

        /// <summary>
        /// Re-applies the stored title to the last dialog created; the key event data is not read.
        /// </summary>
        public void CanviaTitulo(object sender, DialogKeyEventArgs e)
        {
            dialogo.SetTitle(titulo);
        }
    }
}
