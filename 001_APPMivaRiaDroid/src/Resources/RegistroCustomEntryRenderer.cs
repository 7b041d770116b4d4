[assembly: Xamarin.Forms.ExportRenderer(typeof(APP_MivaRia.UserControls.CustomEntry), typeof(APP_MivaRia.Droid.Resources.CustomEntryRenderer))]
