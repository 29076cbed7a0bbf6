/*
 * The phone's screen (part of stubs/Android, the phone stand-in): shows the app's pages and
 * popups as a phone does, sending Appearing and Disappearing as pages come and go, laying them
 * out on the screen, creating the renderers registered for their views, and printing each page
 * as it appears ("[page] Type name='text' ..." for its named views) and each alert, which it
 * answers (Phone.AlertAnswers, else the accept button).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using XApplication = Xamarin.Forms.Application;

namespace StandIn
{
    public class Window
    {
        static readonly PropertyInfo isPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        readonly HashSet<Page> hooked = new HashSet<Page>();
        readonly List<Page> visible = new List<Page>();
        readonly Dictionary<Page, Page> shownChild = new Dictionary<Page, Page>();
        XApplication app;
        Page shownMain;

        public Dictionary<VisualElement, IVisualElementRenderer> Renderers { get; } = new Dictionary<VisualElement, IVisualElementRenderer>();

        /// <summary>The pages on screen, the top one first: popups, then the pages shown last.</summary>
        public IEnumerable<Page> VisiblePages => PopupNavigation.Instance.PopupStack.Reverse().Cast<Page>().Concat(Enumerable.Reverse(visible));

        public void Show(XApplication application)
        {
            app = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);
            app.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(XApplication.MainPage) && app.MainPage != shownMain)
                {
                    Disappear(shownMain);
                    Appear(shownMain = app.MainPage);
                }
            };
            app.SendStart();
            Appear(shownMain = app.MainPage);
        }

        public void ShowPopups()
        {
            PopupNavigation.Instance.Pushed += OnPopupPushed;
            PopupNavigation.Instance.Popped += OnPopupPopped;
        }

        internal void Close()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            PopupNavigation.Instance.Pushed -= OnPopupPushed;
            PopupNavigation.Instance.Popped -= OnPopupPopped;
            while (PopupNavigation.Instance.PopupStack.Count > 0)
                PopupNavigation.Instance.PopAsync();
        }

        void OnAlert(Page sender, AlertArguments args)
        {
            Phone.Print("alert", args.Title + " | " + args.Message + " | " + string.Join(" / ", new[] { args.Accept, args.Cancel }.Where(b => b != null)));
            bool answer = Phone.AlertAnswers.TryDequeue(out var queued) ? queued : true;
            Phone.Post(() => args.SetResult(answer && args.Accept != null));
        }

        void OnPopupPushed(object sender, PopupNavigationEventArgs e) => Appear(e.Page);

        void OnPopupPopped(object sender, PopupNavigationEventArgs e)
        {
            Disappear(e.Page);
            Phone.Print("popup", e.Page.GetType().Name + " closed");
        }

        void Appear(Page page)
        {
            if (page == null)
                return;
            Hook(page);
            Enable(page);
            // Each page is laid out over the whole scaled screen, and that includes the child page
            // of a NavigationPage or MasterDetailPage. A layout that throws is passed over, so the
            // page still appears. On Android, by contrast, the platform gives a navigation page's
            // child only the space below its toolbar.
            try { page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize)); }
            catch (Exception) { }
            visible.Add(page);
            page.SendAppearing();
            if (page is NavigationPage nav)
                Appear(shownChild[nav] = nav.CurrentPage);
            else if (page is MasterDetailPage md)
            {
                Appear(md.Master);
                Appear(shownChild[md] = md.Detail);
            }
            else
            {
                Phone.Print(page is PopupPage ? "popup" : "page", Describe(page));
                Render(page);
            }
        }

        void Disappear(Page page)
        {
            if (page == null || !visible.Remove(page))
                return;
            if (page is NavigationPage || page is MasterDetailPage)
                Disappear(shownChild.GetValueOrDefault(page));
            if (page is MasterDetailPage md)
                Disappear(md.Master);
            page.SendDisappearing();
        }

        void Hook(Page page)
        {
            if (!hooked.Add(page))
                return;
            if (page is NavigationPage nav)
                nav.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(NavigationPage.CurrentPage))
                        Switch(nav, nav.CurrentPage);
                };
            else if (page is MasterDetailPage md)
                md.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(MasterDetailPage.Detail))
                        Switch(md, md.Detail);
                    else if (e.PropertyName == nameof(MasterDetailPage.IsPresented))
                        Phone.Print("menu", md.IsPresented ? "open" : "closed");
                };
            else
                page.DescendantAdded += (sender, e) =>
                {
                    Enable(e.Element);
                    if (visible.Contains(page))
                        Render(e.Element);
                };
        }

        void Switch(Page container, Page child)
        {
            var old = shownChild.GetValueOrDefault(container);
            if (old == child)
                return;
            shownChild[container] = child;
            if (!visible.Contains(container))
                return;
            Disappear(old);
            Appear(child);
        }

        static void Enable(Element root)
        {
            foreach (var element in new[] { root }.Concat(root.Descendants()).OfType<VisualElement>())
                isPlatformEnabled.SetValue(element, true);
        }

        void Render(Element root)
        {
            foreach (var element in new[] { root }.Concat(root.Descendants()).OfType<VisualElement>())
            {
                if (Renderers.ContainsKey(element))
                    continue;
                var type = Registrar.Registered.GetHandlerTypeForObject(element);
                // Elements with no registered handler, or with a handler that is not an
                // IVisualElementRenderer, are skipped and get no renderer. Xamarin.Forms on
                // Android differs here: it falls back to a default renderer for such elements.
                if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type))
                    continue;
                var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, Phone.AppContext);
                Renderers[element] = renderer;
                renderer.SetElement(element);
            }
        }

        /// <summary>The page's type and title, then each visible named view with its text.</summary>
        public static string Describe(Page page)
        {
            var text = page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " '" + page.Title + "'");
            foreach (var field in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                if (!(field.GetValue(page) is VisualElement view) || !IsShown(view))
                    continue;
                var shown = Text(view);
                if (shown != null)
                    text += " " + field.Name + "='" + shown + "'";
            }
            return text;
        }

        static bool IsShown(VisualElement view)
        {
            for (Element e = view; e != null; e = e.Parent)
                if (e is VisualElement v && !v.IsVisible)
                    return false;
            return true;
        }

        public static string Text(VisualElement view)
        {
            switch (view)
            {
                case Label label: return IsIcon(label.Text) ? null : label.Text;
                case Entry entry: return entry.Text ?? "";
                case Button button: return button.Text;
                case ListView list: return "[" + string.Join(" | ", Rows(list)) + "]";
                default:
                    var isChecked = view.GetType().GetProperty("Checked")?.GetValue(view);
                    return isChecked == null ? null : (bool)isChecked ? "checked" : "unchecked";
            }
        }

        /// <summary>An icon font's glyph (private use area), which shows no text.</summary>
        static bool IsIcon(string text) => !string.IsNullOrEmpty(text) && text.All(c => c >= '\uE000' && c <= '\uF8FF');

        /// <summary>The text of each row of a list, as its cells show it.</summary>
        public static IEnumerable<string> Rows(ListView list)
        {
            int count = list.ItemsSource?.Cast<object>().Count() ?? 0;
            for (int i = 0; i < count; i++)
            {
                var cell = list.TemplatedItems[i];
                var view = (cell as ViewCell)?.View;
                yield return view == null ? (cell as TextCell)?.Text : string.Join(" ", new[] { view }.Concat(view.Descendants()).OfType<Label>().Where(l => l.IsVisible && !string.IsNullOrEmpty(l.Text) && !IsIcon(l.Text)).Select(l => l.Text));
            }
        }
    }
}
