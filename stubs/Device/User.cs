/*
 * The user's hand on the phone stand-in (part of stubs/Device): finds a view on screen by its
 * x:Name, its text, or the name of the handler it calls, and taps it, types into it, taps a row
 * of a list, taps a marker or its info window on the map shown, or presses the back button. Each
 * action runs on the phone's main loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;
using Xamarin.Forms;

namespace Device
{
    public static class User
    {
        public static T Find<T>(string name) where T : Element => (T)Find(name);

        public static Element Find(string name) => Phone.Run(() =>
            Phone.Window.VisiblePages.Select(page => page.FindByName(name) as Element ?? Views(page).FirstOrDefault(e => Matches(e, name))).FirstOrDefault(e => e != null)
            ?? throw new InvalidOperationException("Nothing called '" + name + "' is on the screen."));

        /// <summary>The page's views, with those of the rows its lists show.</summary>
        static IEnumerable<Element> Views(Element root)
        {
            foreach (var element in new[] { root }.Concat(root.Descendants()))
            {
                if (element is VisualElement v && !v.IsVisible)
                    continue;
                yield return element;
                if (element is ListView list)
                    for (int i = 0; i < (list.ItemsSource?.Cast<object>().Count() ?? 0); i++)
                        if (list.TemplatedItems[i] is ViewCell cell)
                            foreach (var view in Views(cell.View))
                                yield return view;
            }
        }

        static bool Matches(Element element, string name)
        {
            if ((element as Label)?.Text == name || (element as Button)?.Text == name)
                return true;
            var handlers = element is Button ? new[] { Handler(typeof(Button), "Clicked", element) }
                : (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().Select(g => Handler(typeof(TapGestureRecognizer), "Tapped", g)) ?? Enumerable.Empty<Delegate>();
            return handlers.Where(h => h != null).SelectMany(h => h.GetInvocationList()).Any(h => h.Method.Name == name);
        }

        static Delegate Handler(Type type, string eventName, object target) =>
            (Delegate)type.GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(target);

        public static void Tap(string name)
        {
            var element = Find(name);
            Phone.Run(() =>
            {
                if (element is Button button)
                {
                    button.SendClicked();
                    return;
                }
                for (var e = element; e != null; e = e.Parent)
                {
                    var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null)
                    {
                        tap.SendTapped((View)e);
                        return;
                    }
                }
                throw new InvalidOperationException("'" + name + "' does not react to a tap.");
            });
        }

        /// <summary>Types the text into an entry and presses the keyboard's done key.</summary>
        public static void Type(string name, string text)
        {
            var entry = Find<Entry>(name);
            Phone.Run(() =>
            {
                entry.Text = text;
                entry.SendCompleted();
            });
        }

        public static void Row(string name, int index)
        {
            var list = Find<ListView>(name);
            Phone.Run(() => list.NotifyRowTapped(index, list.TemplatedItems[index]));
        }

        /// <summary>Taps the marker with that title on the map shown.</summary>
        public static void Marker(string title) => Phone.Run(() =>
        {
            var map = ShownMap();
            map.TapMarker(map.Markers.FirstOrDefault(m => m.Title == title) ?? throw new InvalidOperationException("No marker '" + title + "' is on the map."));
        });

        /// <summary>Taps the info window shown on the map shown.</summary>
        public static void InfoWindow() => Phone.Run(() => ShownMap().TapInfoWindow());

        static Android.Gms.Maps.GoogleMap ShownMap() =>
            Phone.Window.VisiblePages.SelectMany(p => p.Descendants()).OfType<Xamarin.Forms.Maps.Map>()
                .Select(m => Phone.Window.Renderers.TryGetValue(m, out var r) ? (r as Xamarin.Forms.Maps.Android.MapRenderer)?.Control?.Map : null)
                .FirstOrDefault(m => m != null) ?? throw new InvalidOperationException("No map is on the screen.");

        public static void Back() => Phone.Run(() => Phone.Activity.OnBackPressed());

        /// <summary>What the top page on the screen shows now.</summary>
        public static string Screen() => Phone.Run(() => Window.Describe(Phone.Window.VisiblePages.First()));
    }
}
