// Stand-in for Xamarin.Forms.Platform.Android's start: FormsAppCompatActivity (OnCreate,
// LoadApplication) and Forms.Init / Forms.Context. Init installs the headless Xamarin.Forms
// platform: platform services ("Android", assemblies to scan, named sizes, timers and the main
// thread of Pantalla), system resources, idiom (setting MIVARIA_IDIOM, Tablet unless "Phone"),
// the registration of [ExportRenderer]/[Dependency] attributes, and a Ticker with animations off,
// so that every animation (FadeTo, TranslateTo, Animate) finishes at once.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new ServiciosPlataforma();
            Device.Info = new InfoDispositivo();
            Device.SetIdiom(Environment.GetEnvironmentVariable("MIVARIA_IDIOM") == "Phone" ? TargetIdiom.Phone : TargetIdiom.Tablet);
            DependencyService.Register<ISystemResourcesProvider, RecursosSistema>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }

        sealed class RecursosSistema : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        sealed class InfoDispositivo : DeviceInfo
        {
            /// <summary>
            /// The screen is fixed here: 1280×800 for Tablet or 411×823 for Phone, at a scale of 2,
            /// instead of the device's real size.
            /// </summary>
            public override Size PixelScreenSize => new Size(ScaledScreenSize.Width * 2, ScaledScreenSize.Height * 2);
            public override Size ScaledScreenSize => Device.Idiom == TargetIdiom.Phone ? new Size(411, 823) : new Size(1280, 800);
            public override double ScalingFactor => 2;
        }

        // Animations off, as on a device whose animator duration scale is 0: they jump to their end.
        sealed class Reloj : Ticker
        {
            public override bool SystemEnabled => false;
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }

        sealed class ServiciosPlataforma : IPlatformServices
        {
            static readonly HttpClient http = new HttpClient();
            public bool IsInvokeRequired => !Platform.Android.Pantalla.EnHiloUI;
            /// <summary>
            /// Always Light, whatever the system theme setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;
            public void BeginInvokeOnMainThread(Action action) => Platform.Android.Pantalla.Post(action);
            public Ticker CreateTicker() => new Reloj();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            public string GetMD5Hash(string input) => GetHash(input);
            // Xamarin.Forms' Android sizes (sp).
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body => 16, NamedSize.Header => 96,
                NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Caption => 12, _ => 14,
            };
            /// <summary>
            /// Always Color.Default, for any name.
            /// </summary>
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
            /// <summary>
            /// Throws here, while a device gives the app's isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            /// <summary>
            /// Does nothing; no URI is opened or recorded through this path.
            /// </summary>
            public void OpenUriAction(Uri uri) { }
            public void StartTimer(TimeSpan interval, Func<bool> callback) => Platform.Android.Pantalla.Temporizador(interval, callback);
            /// <summary>
            /// Does nothing, so the app keeps running.
            /// </summary>
            public void QuitApplication() { }
            /// <summary>
            /// Always a zero size, so no view gets a measured native size.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

        protected void LoadApplication(Application application) => Pantalla.Carga(application);
    }
}
