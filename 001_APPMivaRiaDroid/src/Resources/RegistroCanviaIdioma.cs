[assembly: Xamarin.Forms.Dependency(typeof(APP_MivaRia.Droid.Resources.CanviaIdioma))]
