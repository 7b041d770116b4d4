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
        /// Holds the flags from the last hide; before any hide it is zero.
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

            // A second hide without a show overwrites this with flags that already include
            // Fullscreen, so the status bar stays hidden after show.
            _originalFlags = attrs.Flags;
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
