/*
 * Android renderer for CustomMap that draws a bus route in two colours and shows custom info
 * windows. OnElementChanged copies the route, the bus's index and the custom pins from the Forms
 * map, then requests the Google map. OnMapReady, called later, hooks the info-window click,
 * installs this class as the info-window adapter and draws the route. Markers are matched back to
 * a CustomPin by exact position for both the info window and the click. Map type and gesture
 * settings follow Forms property changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using ObmeVio.Droid;
using ObmeVio.Models;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;

[assembly: ExportRenderer(typeof(ObmeVio.Models.CustomMap), typeof(CustomMapRenderer))]
namespace ObmeVio.Droid
{
    /// <summary>
    /// Implementing IInfoWindowAdapter lets GetInfoWindow and GetInfoContents supply the view shown
    /// above a tapped marker.
    /// </summary>
    public class CustomMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter
    {
        /// <summary>
        /// Set in OnElementChanged; GetCustomPin loops over it and needs it non-null.
        /// </summary>
        List<CustomPin> customPins;
        List<Position> routeCoordinates;
        /// <summary>
        /// Index into routeCoordinates of the point the bus has reached, which decides where the
        /// green line ends and the blue one starts.
        /// </summary>
        int busOnRoadIndex;

        public CustomMapRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Icon depends on PinType: SavedPin shows the bus stop, Place the navigation icon, Generic
        /// the bus, and other types keep the default marker. Label and Address become the title and
        /// snippet that GetInfoContents displays.
        /// </summary>
        protected override MarkerOptions CreateMarker(Pin pin)
        {
            var marker = new MarkerOptions();

            if (pin.Type == PinType.SavedPin)
            {
                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Bus_stop));
            }
            else if (pin.Type == PinType.Place)
            {
                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.location_navigate));
            }
            else if (pin.Type == PinType.Generic)
            {
                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.bus));
            }

            marker.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
            marker.SetTitle(pin.Label);
            marker.SetSnippet(pin.Address);
            return marker;
        }

        /// <summary>
        /// Callback method to format the InfoWindow Horizontal & verticle
        /// </summary>
        /// <param name="marker"></param>
        /// <returns></returns>
        public Android.Views.View GetInfoContents(Marker marker)
        {
            
            var inflater = Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService) as Android.Views.LayoutInflater;
            if (inflater != null)
            {
                Android.Views.View view;

                // Throws when the marker has no custom pin at exactly its position, such as a
                // marker not listed in CustomPins.
                var customPin = GetCustomPin(marker);
                if (customPin == null)
                {
                    throw new System.Exception("Custom pin not found");
                }

                // A pin whose Id renders as "Xamarin" gets HorizontalMapLayout; every other pin
                // gets XamarinMonkeyMapLayout.
                if (customPin.Id.ToString() == "Xamarin")
                {
                    view = inflater.Inflate(Resource.Layout.HorizontalMapLayout, null);
                }
                else
                {
                    view = inflater.Inflate(Resource.Layout.XamarinMonkeyMapLayout, null);
                }

                var infoTitle = view.FindViewById<TextView>(Resource.Id.InfoWindowTitle);
                var infoSubtitle = view.FindViewById<TextView>(Resource.Id.InfoWindowSubtitle);
               
                // Null checks let either layout leave out the title or subtitle view.
                if (infoTitle != null)
                {
                    infoTitle.Text = marker.Title;
                }
                if (infoSubtitle != null)
                {
                    infoSubtitle.Text = marker.Snippet;
                }

                return view;
            }
            // With no inflater, null makes Google Maps use its default info-window contents.
            return null;
        }

        /// <summary>
        /// Null keeps the default window frame, and Google Maps then asks GetInfoContents for the
        /// inside.
        /// </summary>
        public Android.Views.View GetInfoWindow(Marker marker)
        {
            return null;
        }

        public void SetMapType()
        {
            var map = NativeMap;
            // NativeMap is null until the Google map is ready, so map type changes made before
            // that are ignored.
            if (map == null)
            {
                return;
            }

            // Any Forms map type other than Street, Satellite or Hybrid throws.
            switch (Map.MapType)
            {
                case MapType.Street:
                    map.MapType = GoogleMap.MapTypeNormal;
                    break;
                case MapType.Satellite:
                    map.MapType = GoogleMap.MapTypeSatellite;
                    break;
                case MapType.Hybrid:
                    map.MapType = GoogleMap.MapTypeHybrid;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == Xamarin.Forms.Maps.Map.MapTypeProperty.PropertyName)
            {
                SetMapType();
            }
            else
            {
                var map = NativeMap;
                if (map == null)
                {
                    return;
                }

                if (e.PropertyName == Xamarin.Forms.Maps.Map.IsShowingUserProperty.PropertyName)
                {
                    // One Forms flag drives both the location dot and the my-location button.
                    map.MyLocationEnabled
                        = map.UiSettings.MyLocationButtonEnabled
                            = Map.IsShowingUser;
                }
                else if (e.PropertyName == Xamarin.Forms.Maps.Map.HasScrollEnabledProperty.PropertyName)
                {
                    map.UiSettings.ScrollGesturesEnabled = Map.HasScrollEnabled;
                }
                else if (e.PropertyName == Xamarin.Forms.Maps.Map.HasZoomEnabledProperty.PropertyName)
                {
                    // Zoom buttons and pinch zoom are switched together.
                    map.UiSettings.ZoomControlsEnabled = Map.HasZoomEnabled;
                    map.UiSettings.ZoomGesturesEnabled = Map.HasZoomEnabled;
                }
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Removes the click handler from the old map so it is not left attached.
                NativeMap.InfoWindowClick -= OnInfoWindowClick;
            }

            if (e.NewElement != null)
            {
                // Route, bus index and pins are read once here; OnMapReady draws from these
                // copies.
                var formsMap = (CustomMap)e.NewElement;
                routeCoordinates = formsMap.RouteCoordinates;
                busOnRoadIndex = formsMap.busOnRoadIndex;
                customPins = formsMap.CustomPins;
                // GetMapAsync calls back into OnMapReady once the Google map exists.
                Control.GetMapAsync(this);
            }
        }

        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);

            // Hooked after the base call, which is where NativeMap becomes available.
            NativeMap.InfoWindowClick += OnInfoWindowClick;
            NativeMap.SetInfoWindowAdapter(this);

            if (routeCoordinates != null && routeCoordinates.Count > 0)
            {
                // drawn line for completed route
                var polylineOptions = new PolylineOptions();
                polylineOptions.InvokeColor(Android.Graphics.Color.Green);
                // For example, with busOnRoadIndex 2, busIndex is 3: the green line covers points
                // 0 to 3, and the blue line starts at point 3, so the two meet. busIndex stops at
                // the last point, so a bus that has reached it draws the whole route green.
                int busIndex = System.Math.Min(busOnRoadIndex + 1, routeCoordinates.Count - 1);
                for (var i = 0; i <= busIndex; i++)
                {
                    polylineOptions.Add(new LatLng(routeCoordinates[i].Latitude, routeCoordinates[i].Longitude));
                }
                polylineOptions.Geodesic(true);
                polylineOptions.InvokeJointType(1);
                // Width is given in screen pixels.
                polylineOptions.InvokeWidth(12);
                polylineOptions.InvokeEndCap(new SquareCap());
                polylineOptions.InvokeStartCap(new SquareCap());
                NativeMap.AddPolyline(polylineOptions);

                // drawn line for remaining route
                var polylineOptionsLeft = new PolylineOptions();
                polylineOptionsLeft.InvokeColor(Android.Graphics.Color.Blue);
                // Starts again at busIndex so the blue line begins at the green line's last point.
                for (var i = busIndex; i < routeCoordinates.Count(); i++)
                {
                    polylineOptionsLeft.Add(new LatLng(routeCoordinates[i].Latitude, routeCoordinates[i].Longitude));
                }
                polylineOptionsLeft.Geodesic(true);
                polylineOptionsLeft.InvokeJointType(1);
                polylineOptionsLeft.InvokeWidth(12);
                polylineOptionsLeft.InvokeEndCap(new SquareCap());
                polylineOptionsLeft.InvokeStartCap(new SquareCap());
                NativeMap.AddPolyline(polylineOptionsLeft);
            }
        }

        /// <summary>
        /// Opens the pin's Url in a viewing app; pins without a Url do nothing when clicked.
        /// </summary>
        void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            var customPin = GetCustomPin(e.Marker);
            if (customPin == null)
            {
                throw new System.Exception("Custom pin not found");
            }

            if (!string.IsNullOrWhiteSpace(customPin.Url))
            {
                var url = Android.Net.Uri.Parse(customPin.Url);
                var intent = new Intent(Intent.ActionView, url);
                // NewTask is required because the activity is started from the application context
                // rather than from an activity.
                intent.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
            }
        }

        CustomPin GetCustomPin(Marker annotation)
        {
            // Matching uses exact Position equality, so when two pins share coordinates the first
            // in the list wins.
            var position = new Position(annotation.Position.Latitude, annotation.Position.Longitude);
            foreach (var pin in customPins)
            {
                if (pin.Position == position)
                {
                    return pin;
                }
            }
            return null;
        }
    }
}
