using Android.Views;
using APP_MivaRia.Interficies;
using System;
using Xamarin.Forms;

namespace APP_MivaRia.Droid.Resources
{
    /// <summary>
    /// Hides the status bar by adding the Fullscreen window flag and restores the saved flags
    /// afterwards.
    /// </summary>
    public class StatusBarImplementation : IStatusBar
    {
        /// <summary>
        /// Holds the flags from the last hide, less Fullscreen; before any hide it is zero.
        /// </summary>
        WindowManagerFlags _originalFlags;

        public StatusBarImplementation()
        {
        }
        [Obsolete]
        public void HideStatusBar()
        {
            var activity = (Android.App.Activity)Forms.Context;
            WindowManagerLayoutParams attrs = activity.Window.Attributes;

            // Saved without Fullscreen, so that a second hide without a show still lets show
            // bring the status bar back.
            _originalFlags = attrs.Flags & ~WindowManagerFlags.Fullscreen;
            attrs.Flags |= WindowManagerFlags.Fullscreen;

            activity.Window.Attributes = attrs;
        }
        [Obsolete]
        public void ShowStatusBar()
        {
            var activity = (Android.App.Activity)Forms.Context;
            WindowManagerLayoutParams attrs = activity.Window.Attributes;
            // Replaces every flag, so other flags changed while hidden are lost.
            attrs.Flags = _originalFlags;

            activity.Window.Attributes = attrs;
        }
    }
}
