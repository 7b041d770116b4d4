[assembly: Xamarin.Forms.ExportRenderer(typeof(APP_MivaRia.UserControls.CustomTimePicker), typeof(APP_MivaRia.Droid.Resources.CustomRenders.CustomTimePickerRenderer))]
