/*
 * Extends the Xamarin.Forms time picker with two string values, Tipo and Titulo, each held in an
 * attached bindable property registered on DatePicker that defaults to "base" and is read and
 * written through an instance property.
 */
using Xamarin.Forms;

namespace APP_MivaRia.UserControls
{
    public class CustomTimePicker : TimePicker
    {
        public static readonly BindableProperty TipoProperty =
        BindableProperty.CreateAttached("Tipo", typeof(string), typeof(DatePicker), "base");

        public CustomTimePicker()
        {

        }

        public static readonly BindableProperty TituloProperty =
     BindableProperty.CreateAttached("Titulo", typeof(string), typeof(DatePicker), "base");

        public string Titulo
        {
            get { return (string)GetValue(TituloProperty); }
            set { SetValue(TituloProperty, value); }
        }


        public string Tipo
        {
            get { return (string)GetValue(TipoProperty); }
            set { SetValue(TipoProperty, value); }
        }

    }
}
