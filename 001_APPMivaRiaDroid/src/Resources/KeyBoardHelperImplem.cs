/*
 * Hides or shows the Android soft keyboard through the InputMethodManager of Forms.Context. Both
 * methods do nothing unless that context is an Activity and the service is found.
 */
using APP_MivaRia.Interficies;
using Android.App;
using Xamarin.Forms;
using Android.Content;
using Android.Views.InputMethods;

namespace APP_MivaRia.Droid.Resources
{
    public class KeyBoardHelperImplem : IKeyboardHelper
    {
        public KeyBoardHelperImplem()
        {
        }

        public void HideKeyBoard()
        {
            // https://www.c-sharpcorner.com/article/hide-soft-keyboard-in-xamarin-forms/

            var ctx = Forms.Context;

            InputMethodManager imm = ctx.GetSystemService(Context.InputMethodService) as global::Android.Views.InputMethods.InputMethodManager;

            if (imm != null && ctx is Activity)
            {
                var activity = ctx as Activity;
                // The token is null when no view has focus. The focused view's window token tells
                // the manager which window's keyboard to close.
                var token = activity.CurrentFocus?.WindowToken;

                imm.HideSoftInputFromWindow(token, HideSoftInputFlags.None);
                activity.Window.DecorView.ClearFocus();
            }
        }
        public void ShowKeyboard()
        {
            var ctx = Forms.Context;

            InputMethodManager imm = ctx.GetSystemService(Context.InputMethodService) as global::Android.Views.InputMethods.InputMethodManager;

            if (imm != null && ctx is Activity)
            {
                // This is a toggle, so calling it while the keyboard is already visible can hide
                // the keyboard instead of showing it.
                imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
            }
        }
    }
}
