/*
 * Declares a ToastMessage method taking a message text and a long-duration flag.
 */
namespace APP_MivaRia.Interficies
{
    public class ToastNotification
    {
        public void ToastMessage(string s, bool llarg  ) {

        }
    }
}
