[assembly: Xamarin.Forms.ExportRenderer(typeof(APP_MivaRia.UserControls.CustomPicker), typeof(APP_MivaRia.Droid.Resources.CustomPickerRenderer))]
