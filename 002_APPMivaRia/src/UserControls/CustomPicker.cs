/*
 * Extends the Xamarin.Forms picker with a string Tipo value held in an attached bindable property
 * that defaults to "base". The instance property and the static
 * GetAttachBehavior/SetAttachBehavior pair both read and write that same property, the static pair
 * on any bindable object. The OnPropertyChanged override only forwards to the base class.
 */
using Xamarin.Forms;

namespace APP_MivaRia.UserControls
{
    public class CustomPicker : Picker
    {
        public static readonly BindableProperty TipoProperty =
        BindableProperty.CreateAttached("Tipo", typeof(string), typeof(CustomPicker), "base");

        public CustomPicker()
        {

        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
        }

        public string Tipo
        {
            get { return (string)GetValue(TipoProperty); }
            set { SetValue(TipoProperty, value); }
        }


        public static string GetAttachBehavior(BindableObject view)
        {

            return (string)view.GetValue(TipoProperty);
        }

        public static void SetAttachBehavior(BindableObject view, string value)
        {
            view.SetValue(TipoProperty, value);
        }


    }
}
