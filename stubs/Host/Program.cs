// Stand-in for the Android system starting the app's activity: it creates MainActivity, has
// OnCreate run on the UI thread, waits for the first page to appear, prints what the screen shows
// and ends (exit code 1 if the app crashed meanwhile).
using System;
using APP_MivaRia.Droid;
using Xamarin.Forms.Platform.Android;

await Pantalla.Arranca(new MainActivity());
await Pantalla.Espera(() => Pantalla.PaginaActual);
Console.Write(Pantalla.Describe());
foreach (Exception fallo in Pantalla.Fallos) Console.Error.WriteLine("Fallo: " + fallo);
return Pantalla.Fallos.Count == 0 ? 0 : 1;
