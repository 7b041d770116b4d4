// Stand-in for Mono.Android (and the AndroidX namespaces): only the types and members that the
// Android head (001_APPMivaRiaDroid) calls. What a device would show (window flags, requested
// orientation, locale, soft keyboard, time picker dialog title) is kept so that it can be read.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.OS
{
    public sealed class Bundle { }
    public enum BuildVersionCodes { Lollipop = 21, Tiramisu = 33 }
    public static class Build
    {
        /// <summary>
        /// Always Tiramisu (33) in this stub, whereas a device reports its own API level, so every
        /// check against Lollipop takes the newer branch.
        /// </summary>
        public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu; }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager { public static void UpdateIdValues() { } }
}

namespace Java.Util
{
    public sealed class Locale
    {
        public Locale(string language) => Language = language;
        public string Language { get; }
        public override string ToString() => Language;
        /// <summary>
        /// Starts as English here, whatever the host machine's locale is.
        /// </summary>
        public static Locale Default { get; set; } = new Locale("en");
    }
}

namespace Android.Util
{
    public sealed class DisplayMetrics { }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.Content.Res
{
    public sealed class Configuration
    {
        public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;
        public void SetLocale(Java.Util.Locale locale) => Locale = locale;
        /// <summary>
        /// Does nothing in this stub; on Android it sets the configuration's layout direction from
        /// the locale.
        /// </summary>
        public void SetLayoutDirection(Java.Util.Locale locale) { }
    }

    public sealed class Resources
    {
        public Configuration Configuration { get; private set; } = new Configuration();
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
        /// <summary>
        /// The metrics are ignored; only the configuration is kept.
        /// </summary>
        public void UpdateConfiguration(Configuration config, DisplayMetrics metrics) => Configuration = config;
    }

    public sealed class ColorStateList
    {
        public Color DefaultColor { get; private set; }
        public static ColorStateList ValueOf(Color color) => new ColorStateList { DefaultColor = color };
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string InputMethodService = "input_method";
        public Resources Resources { get; } = new Resources();
        public Views.InputMethods.InputMethodManager InputMethodManager { get; } = new Views.InputMethods.InputMethodManager();
        /// <summary>
        /// Gives null for every service name but input_method, where Android returns the matching
        /// system service.
        /// </summary>
        public object GetSystemService(string name) => name == InputMethodService ? InputMethodManager : null;
    }

    public sealed class DialogKeyEventArgs : EventArgs { }
}

namespace Android.App
{
    public class Activity : Context
    {
        public Window Window { get; } = new Window();
        public Content.PM.ScreenOrientation RequestedOrientation { get; set; } = Content.PM.ScreenOrientation.Unspecified;
        /// <summary>
        /// Always null in this stub, while on a device it is the view that has focus.
        /// </summary>
        public View CurrentFocus => null;
        protected virtual void OnCreate(OS.Bundle savedInstanceState) { }
        // What the system does when it starts the activity: Pantalla.Arranca calls it on the UI thread.
        internal void Lanza(OS.Bundle bundle) => OnCreate(bundle);
    }

    public class Dialog
    {
        public string Title { get; private set; }
        public void SetTitle(string title) => Title = title;
    }

    public class TimePickerDialog : Dialog
    {
        public interface IOnTimeSetListener { void OnTimeSet(Widget.TimePicker view, int hourOfDay, int minute); }
        /// <summary>
        /// is24HourView is ignored, and no dialog is shown.
        /// </summary>
        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView)
            => (Listener, Hour, Minute) = (listener, hourOfDay, minute);
        public IOnTimeSetListener Listener { get; }
        public int Hour { get; }
        public int Minute { get; }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) => Argb = argb;
        public int Argb { get; }
    }

    public static class PorterDuff
    {
        public enum Mode { SrcAtop }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
        public Color? ColorFilter { get; private set; }
        /// <summary>
        /// The mode is ignored; only the color is recorded.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags { Fullscreen = 0x400 }
    public enum TextAlignment { Inherit = 0, Center = 4 }
    [Flags]
    public enum GravityFlags { NoGravity = 0, CenterHorizontal = 1 }

    public sealed class WindowManagerLayoutParams
    {
        public WindowManagerFlags Flags { get; set; }
    }

    public sealed class Window
    {
        WindowManagerLayoutParams attributes = new WindowManagerLayoutParams();
        // Like Android: the window copies the parameters it is given.
        public WindowManagerLayoutParams Attributes
        {
            get => attributes;
            set => attributes = new WindowManagerLayoutParams { Flags = value.Flags };
        }
        /// <summary>
        /// Built with a null Context.
        /// </summary>
        public View DecorView { get; } = new View(null);
    }

    public class View
    {
        public View(Context context) => Context = context;
        public Context Context { get; }
        /// <summary>
        /// Non-null from the start, while on Android a view that is not attached to a window gives
        /// null.
        /// </summary>
        public object WindowToken { get; } = new object();
        public Drawable Background { get; set; } = new Drawable();
        public ColorStateList BackgroundTintList { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public (int Left, int Top, int Right, int Bottom) Padding { get; private set; }
        public void SetPadding(int left, int top, int right, int bottom) => Padding = (left, top, right, bottom);
        /// <summary>
        /// Does nothing in this stub.
        /// </summary>
        public void ClearFocus() { }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1 }
    [Flags]
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    public sealed class InputMethodManager
    {
        public bool TecladoVisible { get; set; }
        /// <summary>
        /// The token and flags are ignored: it clears the keyboard flag and returns whether the
        /// keyboard was visible before.
        /// </summary>
        public bool HideSoftInputFromWindow(object windowToken, HideSoftInputFlags flags)
        {
            bool era = TecladoVisible;
            TecladoVisible = false;
            return era;
        }
        /// <summary>
        /// Both flag arguments are ignored; the keyboard state is simply flipped.
        /// </summary>
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) => TecladoVisible = !TecladoVisible;
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public GravityFlags Gravity { get; set; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class TimePicker : View
    {
        public TimePicker(Context context) : base(context) { }
    }
}

// Namespaces that 001's files import but whose types they never use.
namespace Android.Icu.Text { static class Vacio { } }
namespace Android.Icu.Util { static class Vacio { } }
namespace Android.Net { static class Vacio { } }
namespace Android.Text { static class Vacio { } }
namespace Android.Text.Method { static class Vacio { } }
namespace Java.IO { static class Vacio { } }
namespace Java.Lang.Ref { static class Vacio { } }
namespace AndroidX.AppCompat.Widget { static class Vacio { } }
namespace AndroidX.Core.Content { static class Vacio { } }
