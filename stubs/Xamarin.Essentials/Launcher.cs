// Stand-in for the Android build of Xamarin.Essentials, which a device runs in place of the
// package's netstandard assembly: only what the app calls (Launcher.OpenAsync). As the Android
// build hands the URI to the system to open it in the app for that kind of file, this one hands it
// to the Android stand-in, which records it (Pantalla.Abiertos).
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Pantalla.Abre(new Uri(uri));
            return Task.CompletedTask;
        }
    }
}
