/*
 * Stand-in for Mono.Android (part of stubs/Android, the phone stand-in): the Android classes the
 * project calls, with only the members it calls, doing what the project relies on. What a phone
 * shows or plays (toasts, notifications, logs, ringtones) is printed as "[kind] ...".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccountManager = "android.permission.ACCOUNT_MANAGER";
            public const string BroadcastSms = "android.permission.BROADCAST_SMS";
            public const string GetAccounts = "android.permission.GET_ACCOUNTS";
            public const string ReadContacts = "android.permission.READ_CONTACTS";
            public const string ReadSms = "android.permission.READ_SMS";
            public const string ReceiveSms = "android.permission.RECEIVE_SMS";
            public const string WriteSms = "android.permission.WRITE_SMS";
        }
    }

    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 16908290;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";

        public virtual string PackageName => Phone.PackageName;

        public virtual Java.Lang.Object GetSystemService(string name) => Phone.SystemService(name);

        /// <summary>
        /// Returns nothing here, while Xamarin.Android's StartService returns the started service's
        /// ComponentName, or null if there is no such service.
        /// </summary>
        public void StartService(Intent service) => Phone.StartService(this, service);

        public void StartActivity(Intent intent) => Phone.StartActivity(intent);
    }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000 }

    public enum IntentFilterPriority { LowPriority = -1000, HighPriority = 1000 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = type; }
        public Intent(Context packageContext, Java.Lang.Class type) { Component = type.Type; }

        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public ActivityFlags Flags { get; private set; }
        /// <summary>
        /// Always a Bundle in this stub, even when no extra was ever put, while Android's getExtras
        /// gives null for an intent without extras.
        /// </summary>
        public Bundle Extras { get; internal set; } = new Bundle();
        internal Type Component { get; }

        public Intent PutExtra(string name, string value)
        {
            Extras.PutString(name, value);
            return this;
        }

        public string GetStringExtra(string name) => Extras.GetString(name);

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, Java.Lang.Object> values = new Dictionary<string, Java.Lang.Object>();

        public Java.Lang.Object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
        public string GetString(string key) => (string)Get(key);
        public void PutString(string key, string value) => values[key] = value;
        internal void Put(string key, Java.Lang.Object value) => values[key] = value;
        internal Bundle Copy()
        {
            var copy = new Bundle();
            foreach (var pair in values)
                copy.values[pair.Key] = pair.Value;
            return copy;
        }
        internal IEnumerable<KeyValuePair<string, Java.Lang.Object>> Items => values;
    }

    public enum BuildVersionCodes { M = 23, N = 24, O = 26, P = 28 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at API 28 in this stub, whatever machine it runs on; on a phone it is the
            /// device's own API level, so code that branches on M, N, O or P always takes the P
            /// path here.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public static class SystemClock
    {
        /// <summary>Milliseconds since the phone started.</summary>
        public static long ElapsedRealtime() => Phone.Uptime.ElapsedMilliseconds;
    }

    public interface IBinder { }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class Extensions
    {
        /// <summary>
        /// Only a CLR cast here, so it throws InvalidCastException unless the managed object
        /// already is a TResult, while Xamarin.Android's JavaCast checks the Java-side type and can
        /// wrap the object in a matching proxy.
        /// </summary>
        public static TResult JavaCast<TResult>(this Java.Lang.Object instance) where TResult : class => (TResult)(object)instance;
    }

    /// <summary>
    /// Fields set through JNI land in the object's field table, keyed by the field's name.
    /// </summary>
    public static class JNIEnv
    {
        static readonly Dictionary<IntPtr, string> fieldNames = new Dictionary<IntPtr, string>();
        static long lastId;

        public static IntPtr FindClass(Type type) => new Java.Lang.Class(type).Handle;

        /// <summary>
        /// Ignores the class and the signature and hands out a new id on every call, even for the
        /// same name, whereas JNI gives one stable id per field; here the id only has to map back
        /// to the name for SetField.
        /// </summary>
        public static IntPtr GetFieldID(IntPtr jclass, string name, string sig)
        {
            var id = new IntPtr(System.Threading.Interlocked.Increment(ref lastId));
            lock (fieldNames) fieldNames[id] = name;
            return id;
        }

        public static void SetField(IntPtr jobject, IntPtr jfieldID, int val)
        {
            string name;
            lock (fieldNames) name = fieldNames[jfieldID];
            Java.Lang.Object.FromHandle(jobject).Fields[name] = val;
        }

        /// <summary>
        /// Does nothing in this stub; in JNI it frees the global reference.
        /// </summary>
        public static void DeleteGlobalRef(IntPtr jobject) { }
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            Phone.Print("log", tag + ": " + msg);
            return 0;
        }
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        internal List<View> Children { get; } = new List<View>();

        public View FindViewById(int id)
        {
            if (Id == id)
                return this;
            return Children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
        }

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }
    }

    /// <summary>
    /// Builds a layout from the app's Resources/layout file of that id: each element becomes a
    /// View (a TextView where the element is one), with the id its android:id names.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        /// <summary>
        /// The root argument is ignored, so the built view is never attached to it, while Android's
        /// Inflate adds the view to a non-null root and returns that root.
        /// </summary>
        public View Inflate(int resource, ViewGroup root)
        {
            var name = Phone.ResourceName("Layout", resource);
            var file = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "layout"), name + ".*").First();
            return Build(System.Xml.Linq.XElement.Load(file));
        }

        View Build(System.Xml.Linq.XElement element)
        {
            View view = element.Name.LocalName == "TextView" ? new Android.Widget.TextView(Android.App.Application.Context) : new ViewGroup(Android.App.Application.Context);
            var id = element.Attributes().FirstOrDefault(a => a.Name.LocalName == "id")?.Value;
            if (id != null)
                view.Id = Phone.ResourceId("Id", id.Substring(id.IndexOf('/') + 1));
            foreach (var child in element.Elements())
                view.Children.Add(Build(child));
            return view;
        }
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; }
        public string Hint { get; set; }
        public Android.Graphics.Color BackgroundColor { get; private set; }
        public Android.Text.InputTypes InputType { get; private set; }
        public Android.Content.Res.ColorStateList HintTextColors { get; private set; }

        public void SetBackgroundColor(Android.Graphics.Color color) => BackgroundColor = color;
        public void SetRawInputType(Android.Text.InputTypes type) => InputType = type;
        public void SetHintTextColor(Android.Content.Res.ColorStateList colors) => HintTextColors = colors;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }

        /// <summary>
        /// The duration is ignored; Show only prints the text.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Phone.Print("toast", text);
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { ClassText = 1, TextVariationPassword = 128 }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }

        public static Color Transparent => new Color(0);
        public static Color Green => new Color(unchecked((int)0xFF00FF00));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public static Color DarkGray => new Color(unchecked((int)0xFF444444));

        public int ToArgb() => argb;
        public static implicit operator int(Color color) => color.argb;

        public override string ToString()
        {
            switch ((uint)argb)
            {
                case 0: return "transparent";
                case 0xFF00FF00: return "green";
                case 0xFF0000FF: return "blue";
                case 0xFF444444: return "darkgray";
                default: return "#" + ((uint)argb).ToString("X8");
            }
        }
    }
}

namespace Android.Content.Res
{
    public class ColorStateList : Java.Lang.Object
    {
        ColorStateList(int color) { DefaultColor = color; }
        public int DefaultColor { get; }
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color);
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}

namespace Android.Accounts
{
    public class Account : Java.Lang.Object
    {
        public Account(string name, string type) { Name = name; Type = type; }
        public string Name { get; }
        public string Type { get; }
    }

    public class AccountManager : Java.Lang.Object
    {
        public static AccountManager Get(Context context) => new AccountManager();

        /// <summary>The phone's own account, a setting of the phone, for type "com.google".</summary>
        public Account[] GetAccountsByType(string type)
        {
            if (type == "com.google" && !string.IsNullOrEmpty(Phone.Settings.GoogleAccount))
                return new[] { new Account(Phone.Settings.GoogleAccount, type) };
            return new Account[0];
        }
    }
}

namespace Android.Media
{
    public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4 }

    public class Ringtone : Java.Lang.Object
    {
        readonly Android.Net.Uri uri;
        internal Ringtone(Android.Net.Uri uri) { this.uri = uri; }
        public void Play() => Phone.Print("ringtone", uri.ToString());
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/" + (type == RingtoneType.Alarm ? "alarm_alert" : type == RingtoneType.Notification ? "notification_sound" : "ringtone"));
        public static Ringtone GetRingtone(Context context, Android.Net.Uri ringtoneUri) => new Ringtone(ringtoneUri);
    }
}

namespace Android.Telephony
{
    /// <summary>
    /// An SMS part. The stand-in's PDU is its own: the sender's length in one byte, the sender and
    /// the text in UTF-8.
    /// </summary>
    public class SmsMessage : Java.Lang.Object
    {
        SmsMessage(string address, string body) { OriginatingAddress = address; MessageBody = body; }

        public string OriginatingAddress { get; }
        public string MessageBody { get; }

        public static SmsMessage CreateFromPdu(byte[] pdu)
        {
            int length = pdu[0];
            return new SmsMessage(Encoding.UTF8.GetString(pdu, 1, length), Encoding.UTF8.GetString(pdu, 1 + length, pdu.Length - 1 - length));
        }

        internal static byte[] ToPdu(string address, string body)
        {
            var from = Encoding.UTF8.GetBytes(address);
            return new[] { (byte)from.Length }.Concat(from).Concat(Encoding.UTF8.GetBytes(body)).ToArray();
        }
    }
}

namespace Android.Locations
{
    /// <summary>Only here so that the namespace the app imports exists.</summary>
    public class Location : Java.Lang.Object { }
}
