// Stand-in for the Xamarin.Forms.Platform.Android renderer classes that 002 derives from (Entry, Slider, TimePicker)
// and ColorExtensions. Headless, nothing creates renderers: the bases only carry what the subclasses call.
using System;
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View
        where TView : View where TNativeView : global::Android.Views.View, new()
    {
        protected ViewRenderer(Context context) => Context = context;

        public Context Context { get; }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        /// <summary>What the platform does when it renders an element: the native control is made, then OnElementChanged.</summary>
        public void SetElement(TView element)
        {
            var old = Element;
            Element = element;
            // Here the stub makes the native control itself, before OnElementChanged; in
            // Xamarin.Forms the renderer subclass creates it there and passes it to
            // SetNativeControl.
            Control ??= new TNativeView();
            OnElementChanged(new ElementChangedEventArgs<TView>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }

        /// <summary>
        /// This is empty here, whereas the Xamarin.Forms base lays out the native control to the
        /// renderer's size.
        /// </summary>
        protected virtual void OnLayout(bool changed, int l, int t, int r, int b) { }
    }

    public class EntryRenderer : ViewRenderer<Entry, EditText>
    {
        public EntryRenderer(Context context) : base(context) { }
    }

    public class SliderRenderer : ViewRenderer<Slider, SeekBar>
    {
        public SliderRenderer(Context context) : base(context) { }
    }

    public class TimePickerRenderer : ViewRenderer<TimePicker, global::Android.Widget.TimePicker>
    {
        public TimePickerRenderer(Context context) : base(context) { }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            global::Android.Graphics.Color.Argb((int)(255 * self.A), (int)(255 * self.R), (int)(255 * self.G), (int)(255 * self.B));
    }
}
