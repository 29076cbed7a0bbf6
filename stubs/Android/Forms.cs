/*
 * Stand-in for Xamarin.Forms' Android platform, its Maps renderer and the popup plug-in's
 * Android part (part of stubs/Android, the phone stand-in): Forms.Init makes the headless
 * platform of StandIn.Phone; LoadApplication shows the app; renderers get their element and a
 * native view; MapRenderer gives CreateMarker a marker for each pin, also for pins added later.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Widget;
using StandIn;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle) => Phone.InitForms();
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        /// <summary>The maps need nothing more on the stand-in.</summary>
        public static void Init(Context activity, Bundle bundle) { }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(Context context, Bundle bundle) => Phone.Window.ShowPopups();
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application) => Phone.Window.Show(application);

        public override void OnBackPressed()
        {
            if (!(Application.Current?.MainPage?.SendBackButtonPressed() ?? false))
                base.OnBackPressed();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        void SetElement(VisualElement element);
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup, IVisualElementRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
            Element.PropertyChanged += OnElementPropertyChanged;
        }

        protected void SetNativeControl(TNativeView control) => Control = control;

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public class EntryRenderer : ViewRenderer<Entry, EditText>
    {
        public EntryRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(new EditText(Context) { Text = e.NewElement.Text, Hint = e.NewElement.Placeholder });
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only the text and the placeholder reach the native EditText in this stub, while
            // Xamarin.Forms' EntryRenderer also carries over other properties such as text colour
            // and font.
            if (e.PropertyName == Entry.TextProperty.PropertyName)
                Control.Text = Element.Text;
            else if (e.PropertyName == Entry.PlaceholderProperty.PropertyName)
                Control.Hint = Element.Placeholder;
        }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
    {
        readonly Dictionary<Pin, Marker> markers = new Dictionary<Pin, Marker>();

        public MapRenderer(Context context) : base(context) { }

        protected Map Map => Element;

        protected GoogleMap NativeMap { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
                ((INotifyCollectionChanged)e.OldElement.Pins).CollectionChanged -= OnPinsChanged;
            if (e.NewElement != null && Control == null)
                SetNativeControl(new MapView(Context));
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap googleMap) => OnMapReady(googleMap);

        protected virtual void OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            AddPins(Map.Pins);
            ((INotifyCollectionChanged)Map.Pins).CollectionChanged += OnPinsChanged;
        }

        void OnPinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (Pin pin in e.OldItems)
                    if (markers.TryGetValue(pin, out var marker))
                    {
                        marker.Remove();
                        markers.Remove(pin);
                    }
            if (e.NewItems != null)
                AddPins(e.NewItems);
        }

        void AddPins(System.Collections.IEnumerable pins)
        {
            foreach (Pin pin in pins)
                markers[pin] = NativeMap.AddMarker(CreateMarker(pin));
        }

        protected virtual MarkerOptions CreateMarker(Pin pin)
        {
            return new MarkerOptions().SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude)).SetTitle(pin.Label).SetSnippet(pin.Address);
        }
    }
}
