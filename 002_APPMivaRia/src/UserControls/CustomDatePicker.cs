/*
 * Extends the Xamarin.Forms date picker with a string Tipo value, held in an attached bindable
 * property registered on DatePicker whose default is "base".
 */
using Xamarin.Forms;

namespace APP_MivaRia.UserControls
{
    public class CustomDatePicker : DatePicker
    {
        public static readonly BindableProperty TipoProperty =
        BindableProperty.CreateAttached("Tipo", typeof(string), typeof(DatePicker), "base");

        public CustomDatePicker()
        {

        }

        public string Tipo
        {
            get { return (string)GetValue(TipoProperty); }
            set { SetValue(TipoProperty, value); }
        }

    }
}
