/*
 * Locks or frees screen rotation by setting RequestedOrientation on the Activity behind
 * Forms.Context.
 */
using Android.Content.PM;
using APP_MivaRia.Interficies;
using System;
using Xamarin.Forms;
using Android.App;

namespace APP_MivaRia.Droid.Resources
{
    public class OrientationDelegate : IScreenOrientation
    {
        public OrientationDelegate()
        {
        }

        [Obsolete]
        public void BlockRotation()
        {
            // Only phones are forced to portrait; other idioms keep their current orientation.
            var activity = (Android.App.Activity)Forms.Context;

            // for phones
            if (Device.Idiom == TargetIdiom.Phone)
                activity.RequestedOrientation = ScreenOrientation.Portrait;
        }
        [Obsolete]
        public void EnableRotation()
        {
            var activity = (Android.App.Activity)Forms.Context;
            // Unspecified returns the choice to the system, undoing a portrait lock.
            activity.RequestedOrientation = ScreenOrientation.Unspecified;
        }
    }
}
