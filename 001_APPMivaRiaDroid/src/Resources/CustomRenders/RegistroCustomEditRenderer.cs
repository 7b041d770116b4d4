[assembly: Xamarin.Forms.ExportRenderer(typeof(APP_MivaRia.UserControls.CustomEditor), typeof(APP_MivaRia.Droid.Resources.CustomRenders.CustomEditRenderer))]
