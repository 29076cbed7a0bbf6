/*
 * Stand-in for Google Play services, Google Maps for Android and Firebase (part of stubs/Android,
 * the phone stand-in). Play services are available. A GoogleMap keeps the markers and lines it is
 * given and prints them; a tap on a marker shows the info window its adapter gives, printed from
 * the window's text views, and a tap on that window raises InfoWindowClick. Firebase gives the
 * phone a token, runs the app's instance-id service, records topics, and hands the messages that
 * the push relay holds for the token or its topics to the app's messaging service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Maps.Model;
using StandIn;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        /// <summary>
        /// Gives Success whatever the context, so Play services always count as available here,
        /// unlike the real GoogleApiAvailability, which checks the device.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
        /// <summary>
        /// Only ServiceMissing counts as resolvable in this stub, while the real method also treats
        /// other codes, such as an update being required or services being disabled, as resolvable.
        /// </summary>
        public bool IsUserResolvableError(int errorCode) => errorCode == ConnectionResult.ServiceMissing;
        /// <summary>
        /// Every code other than Success gives SERVICE_MISSING here, where the real method gives
        /// each code its own name.
        /// </summary>
        public string GetErrorString(int errorCode) => errorCode == ConnectionResult.Success ? "SUCCESS" : "SERVICE_MISSING";
    }
}

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class MapView : Android.Views.View
    {
        public MapView(Context context) : base(context) { }

        /// <summary>The map is ready on the next turn of the main loop.</summary>
        public void GetMapAsync(IOnMapReadyCallback callback) => Phone.Post(() => callback.OnMapReady(Map));

        /// <summary>The map this view shows, for the user's taps.</summary>
        public GoogleMap Map { get; } = new GoogleMap();
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool MyLocationButtonEnabled { get; set; }
        public bool ScrollGesturesEnabled { get; set; } = true;
        public bool ZoomControlsEnabled { get; set; }
        public bool ZoomGesturesEnabled { get; set; } = true;
    }

    public class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNormal = 1;
        public const int MapTypeSatellite = 2;
        public const int MapTypeHybrid = 4;

        public interface IInfoWindowAdapter
        {
            Android.Views.View GetInfoContents(Marker marker);
            Android.Views.View GetInfoWindow(Marker marker);
        }

        public class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
        }

        public int MapType { get; set; } = MapTypeNormal;
        public bool MyLocationEnabled { get; set; }
        public UiSettings UiSettings { get; } = new UiSettings();
        public IInfoWindowAdapter InfoWindowAdapter { get; private set; }
        public List<Marker> Markers { get; } = new List<Marker>();
        public List<Polyline> Polylines { get; } = new List<Polyline>();

        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => InfoWindowAdapter = adapter;

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, options);
            Markers.Add(marker);
            Phone.Print("map", "marker '" + marker.Title + "' at " + marker.Position + (options.Icon != null ? " icon " + Phone.ResourceName("Drawable", options.Icon.ResourceId) : ""));
            return marker;
        }

        public Polyline AddPolyline(PolylineOptions options)
        {
            var line = new Polyline(options);
            Polylines.Add(line);
            Phone.Print("map", "line " + new Android.Graphics.Color(line.Color) + " through " + line.Points.Count + " points");
            return line;
        }

        /// <summary>The marker whose info window is shown, if any.</summary>
        internal Marker InfoWindowMarker { get; set; }

        /// <summary>
        /// A tap on the marker, as the user makes it: shows the adapter's window, else its contents,
        /// else the marker's title and snippet, and prints the texts the window shows.
        /// </summary>
        public void TapMarker(Marker marker)
        {
            var view = InfoWindowAdapter?.GetInfoWindow(marker) ?? InfoWindowAdapter?.GetInfoContents(marker);
            InfoWindowMarker = marker;
            Phone.Print("info", string.Join(" | ", view == null ? new[] { marker.Title, marker.Snippet } : Texts(view)));
        }

        static IEnumerable<string> Texts(Android.Views.View view) =>
            new[] { (view as Android.Widget.TextView)?.Text }.Where(t => t != null).Concat(view.Children.SelectMany(Texts));

        /// <summary>A tap on the info window that is shown.</summary>
        public void TapInfoWindow()
        {
            var marker = InfoWindowMarker ?? throw new InvalidOperationException("No info window is shown.");
            Phone.Print("map", "info window of '" + marker.Title + "' tapped");
            InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(marker));
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
        /// <summary>
        /// Prints as latitude,longitude, while the Android LatLng prints as lat/lng:
        /// (latitude,longitude).
        /// </summary>
        public override string ToString() => Latitude + "," + Longitude;
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(int resourceId) { ResourceId = resourceId; }
        public int ResourceId { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor(resourceId);
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public BitmapDescriptor Icon { get; private set; }
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }

        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
    }

    public class Marker : Java.Lang.Object
    {
        readonly Android.Gms.Maps.GoogleMap map;

        internal Marker(Android.Gms.Maps.GoogleMap map, MarkerOptions options)
        {
            this.map = map;
            Icon = options.Icon;
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
        }

        public BitmapDescriptor Icon { get; }
        public LatLng Position { get; }
        public string Title { get; }
        public string Snippet { get; }

        public void Remove()
        {
            map.Markers.Remove(this);
            if (map.InfoWindowMarker == this)
                map.InfoWindowMarker = null;
        }
    }

    public class Cap : Java.Lang.Object { }

    public class SquareCap : Cap { }

    public class PolylineOptions : Java.Lang.Object
    {
        internal int Color;
        internal float Width = 10;
        internal readonly List<LatLng> Points = new List<LatLng>();

        public PolylineOptions InvokeColor(int color) { Color = color; return this; }
        public PolylineOptions Add(params LatLng[] points) { Points.AddRange(points); return this; }
        /// <summary>
        /// The geodesic flag, joint type and both caps are accepted but dropped, so a Polyline
        /// keeps only color, width and points, whereas the real options keep these settings.
        /// </summary>
        public PolylineOptions Geodesic(bool geodesic) => this;
        public PolylineOptions InvokeJointType(int jointType) => this;
        public PolylineOptions InvokeWidth(float width) { Width = width; return this; }
        public PolylineOptions InvokeEndCap(Cap cap) => this;
        public PolylineOptions InvokeStartCap(Cap cap) => this;
    }

    public class Polyline : Java.Lang.Object
    {
        internal Polyline(PolylineOptions options)
        {
            Color = options.Color;
            Width = options.Width;
            Points = options.Points.ToList();
        }

        public int Color { get; }
        public float Width { get; }
        public IList<LatLng> Points { get; }
    }
}

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp InitializeApp(Context context)
        {
            Phone.Push.Start();
            return new FirebaseApp();
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
        /// <summary>
        /// Always gives the push client's token, which is never null, while the real
        /// FirebaseInstanceId can give null until a token has been issued.
        /// </summary>
        public string Token => Phone.Push.Token;
    }

    public class FirebaseInstanceIdService : Android.App.Service
    {
        public override Android.OS.IBinder OnBind(Intent intent) => null;
        public virtual void OnTokenRefresh() { }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();
        public void SubscribeToTopic(string topic) => Phone.Push.Subscribe(topic);
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public override Android.OS.IBinder OnBind(Intent intent) => null;
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        internal RemoteMessage(string from, string title, string body)
        {
            From = from;
            notification = title == null && body == null ? null : new Notification(title, body);
        }

        public string From { get; }

        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body) { Title = title; Body = body; }
            public string Title { get; }
            public string Body { get; }
        }
    }
}
