[assembly: Xamarin.Forms.ExportRenderer(typeof(APP_MivaRia.UserControls.CustomDatePicker), typeof(APP_MivaRia.Droid.Resources.CustomDatePickerRenderer))]
