// Stand-in for the device's screen and main thread (Android's Looper and window manager, and the
// Platform of Xamarin.Forms.Platform.Android): one UI thread with a SynchronizationContext behind
// Device.BeginInvokeOnMainThread and Device.StartTimer; the page on top gets Appearing and the one
// it covers Disappearing (LoadApplication, push, pop, pop to root, modal push and pop); alerts and
// action sheets are recorded and answered; an exception that reaches the UI thread's loop (an
// async void handler, a timer) is recorded as the crash a device would show; a URI handed to the
// system to open (Xamarin.Essentials' Launcher) is recorded in the order opened. Tests and the host
// example read the screen and act on it through this class, always on the UI thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class Alerta
    {
        public string Titulo { get; internal set; }
        public string Mensaje { get; internal set; }
        public string[] Botones { get; internal set; }
        public string Respuesta { get; internal set; }
        public override string ToString() => $"[{Titulo}] {Mensaje} ({string.Join(" | ", Botones)}) -> {Respuesta}";
    }

    public static class Pantalla
    {
        sealed class ContextoUI : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => cola.Add(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (EnHiloUI) d(state);
                else EnUI(() => d(state)).Wait();
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        static readonly BlockingCollection<Action> cola = new BlockingCollection<Action>();
        static readonly Thread hilo;
        static readonly object cerrojo = new object();
        static readonly List<Alerta> alertas = new List<Alerta>();
        static readonly Queue<string> respuestas = new Queue<string>();
        static readonly List<Exception> fallos = new List<Exception>();
        static readonly List<Uri> abiertos = new List<Uri>();
        static readonly ConditionalWeakTable<Element, object> preparados = new ConditionalWeakTable<Element, object>();
        static int generacion;
        static volatile bool mostrada;

        static Pantalla()
        {
            hilo = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new ContextoUI());
                foreach (Action accion in cola.GetConsumingEnumerable())
                {
                    // The loop keeps running after an exception, whereas on Android an uncaught
                    // exception on the main thread ends the process.
                    try { accion(); }
                    catch (Exception e) { lock (cerrojo) fallos.Add(e); }
                }
            }) { IsBackground = true, Name = "UI" };
            hilo.Start();
            MessagingCenter.Subscribe<Page, AlertArguments>(cerrojo, "Xamarin.SendAlert", (p, a) =>
            {
                // No user taps anything: the next queued answer is used, or Cancel when the queue
                // is empty. For example, with "Sí" queued and the buttons Sí and No, the alert
                // gets true; with nothing queued it gets false.
                string r = Responde(a.Title, a.Message, a.Accept == null ? new[] { a.Cancel } : new[] { a.Accept, a.Cancel }, a.Cancel);
                Post(() => a.SetResult(r == a.Accept));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(cerrojo, "Xamarin.ShowActionSheet", (p, a) =>
            {
                // The buttons are listed with Destruction and Cancel at the end, and null buttons
                // are dropped.
                string r = Responde(a.Title, null, a.Buttons.Append(a.Destruction).Append(a.Cancel).Where(b => b != null).ToArray(), a.Cancel);
                Post(() => a.SetResult(r));
            });
        }

        internal static bool EnHiloUI => Thread.CurrentThread == hilo;

        internal static void Post(Action accion) => cola.Add(accion);

        internal static void Temporizador(TimeSpan intervalo, Func<bool> callback)
        {
            int gen = generacion;
            // The timer re-arms only while the generation is unchanged, so Reinicia stops every
            // earlier timer; device timers would keep running. Each tick is queued after the
            // delay, so it runs after the interval plus any wait in the queue.
            Task.Delay(intervalo).ContinueWith(_ => Post(() => { if (gen == generacion && callback()) Temporizador(intervalo, callback); }));
        }

        static string Responde(string titulo, string mensaje, string[] botones, string cancelar)
        {
            lock (cerrojo)
            {
                string r = respuestas.Count > 0 ? respuestas.Dequeue() : cancelar;
                if (r != cancelar && !botones.Contains(r))
                    fallos.Add(new InvalidOperationException($"La respuesta encolada '{r}' no es un botón de la alerta '{titulo}'."));
                alertas.Add(new Alerta { Titulo = titulo, Mensaje = mensaje, Botones = botones, Respuesta = r });
                return r;
            }
        }

        // What the Android system does to start an activity: OnCreate on the UI thread. On a device
        // the app's private folder (SpecialFolder.MyDocuments) exists; here it is $HOME/Documents,
        // which .NET gives only if it exists (else "", and files would land in the working folder).
        public static Task Arranca(global::Android.App.Activity actividad)
        {
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents"));
            return EnUI(() => actividad.Lanza(null));
        }

        public static Task<T> EnUI<T>(Func<T> f)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { tcs.SetResult(f()); }
                catch (Exception e) { tcs.SetException(e); }
            });
            return tcs.Task;
        }

        public static Task EnUI(Action a) => EnUI<object>(() => { a(); return null; });

        public static Task EnUI(Func<Task> f)
        {
            var tcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async () =>
            {
                try { await f(); tcs.SetResult(null); }
                catch (Exception e) { tcs.SetException(e); }
            });
            return tcs.Task;
        }

        // Null until the window shows the app's main page.
        public static Page PaginaActual
        {
            get
            {
                Page p = mostrada ? Modales.LastOrDefault() ?? Application.Current?.MainPage : null;
                while (p is NavigationPage n) p = n.CurrentPage;
                return p;
            }
        }

        public static IReadOnlyList<Page> Modales => Application.Current?.MainPage?.Navigation.ModalStack ?? new Page[0];

        public static IReadOnlyList<Alerta> Alertas { get { lock (cerrojo) return alertas.ToArray(); } }

        public static IReadOnlyList<Exception> Fallos { get { lock (cerrojo) return fallos.ToArray(); } }

        public static IReadOnlyList<Uri> Abiertos { get { lock (cerrojo) return abiertos.ToArray(); } }

        internal static void Abre(Uri uri) { lock (cerrojo) abiertos.Add(uri); }

        public static void EncolaRespuesta(string boton) { lock (cerrojo) respuestas.Enqueue(boton); }

        // Waits until the condition (evaluated on the UI thread) gives true or a non-null value. A
        // crash ends the wait at once, as it ends the app on a device.
        public static async Task<T> Espera<T>(Func<T> condicion, int segundos = 20)
        {
            DateTime limite = DateTime.UtcNow.AddSeconds(segundos);
            Exception ultima = null;
            while (true)
            {
                if (Fallos.Count > 0) throw new InvalidOperationException("La app ha fallado.\n" + Estado(null), Fallos[0]);
                Task<T> t = EnUI(condicion);
                await Task.WhenAny(t, Task.Delay(TimeSpan.FromTicks(Math.Max(0, (limite - DateTime.UtcNow).Ticks))));
                if (t.IsCompletedSuccessfully && (t.Result is bool b ? b : t.Result != null)) return t.Result;
                if (t.IsFaulted) ultima = t.Exception.InnerException;
                if (DateTime.UtcNow >= limite) throw new TimeoutException("La condición no se ha cumplido.\n" + Estado(ultima));
                await Task.Delay(50);
            }
        }

        static string Estado(Exception ultima) =>
            Describe() + "\nAlertas:\n" + string.Join("\n", Alertas) + "\nFallos:\n" + string.Join("\n", Fallos) + (ultima == null ? "" : "\nÚltima excepción de la condición:\n" + ultima);

        public static string Describe()
        {
            if (!EnHiloUI)
            {
                Task<string> t = EnUI(Describe);
                return t.Wait(5000) ? t.Result : "(el hilo UI no responde)";
            }
            var sb = new StringBuilder();
            Describe(sb, "Página", PaginaActual);
            foreach (Page m in Modales) Describe(sb, "Modal", m);
            foreach (Page p in PopupNavigation.Instance.PopupStack) Describe(sb, "Popup", p);
            return sb.ToString();
        }

        static void Describe(StringBuilder sb, string que, Page p)
        {
            if (p == null) return;
            sb.AppendLine($"{que}: {p.GetType().Name}");
            if (p is NavigationPage n) p = n.CurrentPage;
            foreach (Element e in Arbol(p, true))
            {
                string linea = e switch
                {
                    Label l => l.FormattedText?.ToString() ?? l.Text,
                    Button b => string.IsNullOrEmpty(b.Text) ? null : $"[{b.Text}]",
                    Entry en => $"{("Entry " + en.Placeholder).Trim()}: {(en.IsPassword && !string.IsNullOrEmpty(en.Text) ? "****" : en.Text)}",
                    Editor ed => $"Editor: {ed.Text}",
                    Picker pk => $"{("Picker " + pk.Title).Trim()}: {pk.SelectedItem}",
                    _ => null,
                };
                if (!string.IsNullOrEmpty(linea)) sb.AppendLine("  " + linea.Replace("\n", "\n  "));
            }
        }

        static IEnumerable<Element> Arbol(Element e, bool soloVisibles) =>
            soloVisibles && e is VisualElement v && !v.IsVisible ? Enumerable.Empty<Element>()
            : new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(h => Arbol(h, soloVisibles)));

        public static void Reinicia()
        {
            Interlocked.Increment(ref generacion);
            // Popups are removed without animation until the stack is empty, before the recorded
            // state is cleared.
            EnUI(() => { while (PopupNavigation.Instance.PopupStack.Count > 0) PopupNavigation.Instance.PopAsync(false); }).Wait();
            lock (cerrojo)
            {
                alertas.Clear();
                respuestas.Clear();
                fallos.Clear();
                abiertos.Clear();
            }
        }

        // LoadApplication: the app's main page is shown once OnCreate has returned.
        internal static void Carga(Application app)
        {
            mostrada = false;
            app.PageAppearing += (s, p) => Prepara(p);
            // The page that the new modal covers is the modal below it, or the main page when
            // there is only one modal.
            app.ModalPushed += (s, e) => Cambia(Modales.Count > 1 ? Modales[Modales.Count - 2] : app.MainPage, e.Modal);
            app.ModalPopped += (s, e) => Cambia(e.Modal, Modales.LastOrDefault() ?? app.MainPage);
            app.PropertyChanging += (s, e) => { if (e.PropertyName == nameof(app.MainPage) && Modales.Count == 0) app.MainPage?.SendDisappearing(); };
            app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(app.MainPage) && Modales.Count == 0) Cambia(null, app.MainPage); };
            Post(() =>
            {
                app.SendStart();
                Cambia(null, app.MainPage);
                mostrada = true;
            });
        }

        static void Cambia(Page sale, Page entra)
        {
            sale?.SendDisappearing();
            if (entra == null) return;
            Prepara(entra);
            entra.SendAppearing();
        }

        // A page that appears is shown by the platform: its views get their renderers, its scroll
        // views scroll, its navigation moves what is on top.
        static void Prepara(Page p)
        {
            if (!Marca(p)) return;
            p.IsPlatformEnabled = true;
            if (p is NavigationPage n)
            {
                bool Arriba() => Modales.LastOrDefault() == n || (Modales.Count == 0 && Application.Current?.MainPage == n);
                // Only the navigation page on top reports changes; the covered page is the one
                // just below the pushed page.
                n.Pushed += (s, e) => { if (Arriba()) Cambia(n.Navigation.NavigationStack.Reverse().Skip(1).FirstOrDefault(), e.Page); };
                n.Popped += (s, e) => { if (Arriba()) Cambia(e.Page, n.CurrentPage); };
                n.PoppedToRoot += (s, e) => { if (Arriba()) Cambia(((PoppedToRootEventArgs)e).PoppedPages.LastOrDefault(), n.CurrentPage); };
            }
            p.DescendantAdded += (s, e) => PreparaVista(e.Element);
            foreach (Element e in Arbol(p, false).Skip(1)) PreparaVista(e);
        }

        static void PreparaVista(Element e)
        {
            if (e is Page || !Marca(e)) return;
            if (e is IScrollViewController sv)
                sv.ScrollToRequested += (s, a) => Post(() =>
                {
                    // Jumps straight to the position and reports the scroll as finished at once,
                    // with no animated scroll.
                    Point punto = a.Mode == ScrollToMode.Element ? sv.GetScrollPositionForElement((VisualElement)a.Element, a.Position) : new Point(a.ScrollX, a.ScrollY);
                    sv.SetScrolledPosition(punto.X, punto.Y);
                    sv.SendScrollFinished();
                });
            Platform.CreaRenderer(e);
        }

        static bool Marca(Element e) => preparados.TryAdd(e, null);
    }
}
