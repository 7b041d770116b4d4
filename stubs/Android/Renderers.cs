// Stand-in for the renderer part of Xamarin.Forms.Platform.Android: ExportRenderer, the renderer
// base classes that 001's custom renderers derive from (Control is an Android.Widget.EditText
// stand-in that keeps its styling), ElementChangedEventArgs, Color.ToAndroid and GetRenderer.
// Pantalla creates the registered renderer of a view when it comes on screen and calls SetElement.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Widget;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) => (OldElement, NewElement) = (oldElement, newElement);
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }
        void SetElement(VisualElement element);
    }

    public static class ColorExtensions
    {
        // As Xamarin.Forms does it: each channel times 255, as a byte (Color.Default gives 1,1,1,1).
        public static global::Android.Graphics.Color ToAndroid(this Color color) =>
            new global::Android.Graphics.Color(Byte(color.A) << 24 | Byte(color.R) << 16 | Byte(color.G) << 8 | Byte(color.B));

        static int Byte(double canal) => (int)(255 * canal) & 0xFF;
    }

    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        public static IVisualElementRenderer GetRenderer(VisualElement element) => renderers.TryGetValue(element, out var r) ? r : null;

        // What the platform does when a view with a registered renderer is shown.
        internal static void CreaRenderer(Element element)
        {
            Type tipo = Internals.Registrar.Registered.GetHandlerTypeForObject(element);
            // Only views whose registered handler implements IVisualElementRenderer get a
            // renderer, and only once each. Every other view (a Label, for instance) gets none,
            // unlike Android, where each view gets a default renderer.
            if (element is VisualElement v && tipo != null && typeof(IVisualElementRenderer).IsAssignableFrom(tipo) && GetRenderer(v) == null)
            {
                var r = (IVisualElementRenderer)Activator.CreateInstance(tipo, Forms.Context);
                renderers.Add(v, r);
                r.SetElement(v);
            }
        }
    }

    /// <summary>
    /// A plain View here, not a view group that holds Control as its child, as the Android renderer
    /// is.
    /// </summary>
    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View, IVisualElementRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }
        protected bool AutoPackage { get; set; } = true;
        VisualElement IVisualElementRenderer.Element => Element;

        protected abstract TNativeView CreateNativeControl();

        public void SetElement(VisualElement element)
        {
            TView old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TView)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (e.NewElement != null && Control == null) Control = CreateNativeControl();
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public class EntryRenderer : ViewRenderer<Entry, EditText>
    {
        public EntryRenderer(Context context) : base(context) { }
        protected override EditText CreateNativeControl() => new EditText(Context);
    }

    public class EditorRenderer : ViewRenderer<Editor, EditText>
    {
        public EditorRenderer(Context context) : base(context) { }
        protected override EditText CreateNativeControl() => new EditText(Context);
    }

    public class DatePickerRenderer : ViewRenderer<DatePicker, EditText>
    {
        public DatePickerRenderer(Context context) : base(context) { }
        protected override EditText CreateNativeControl() => new EditText(Context);
    }

    public class TimePickerRenderer : ViewRenderer<TimePicker, EditText>, global::Android.App.TimePickerDialog.IOnTimeSetListener
    {
        public TimePickerRenderer(Context context) : base(context) { }
        protected override EditText CreateNativeControl() => new EditText(Context);

        // Called on a device when the user taps the field.
        protected virtual global::Android.App.TimePickerDialog CreateTimePickerDialog(int hours, int minutes) =>
            new global::Android.App.TimePickerDialog(Context, this, hours, minutes, false);

        void global::Android.App.TimePickerDialog.IOnTimeSetListener.OnTimeSet(global::Android.Widget.TimePicker view, int hourOfDay, int minute) =>
            Element.Time = new TimeSpan(hourOfDay, minute, 0);
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context) : base(context) { }
        protected override EditText CreateNativeControl() => new EditText(Context);
    }
}
