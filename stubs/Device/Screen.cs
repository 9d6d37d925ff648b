// Stand-in for the phone's screen: prints what the app shows and finds what a finger taps or types into.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using CarouselView.FormsPlugin.Abstractions;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using MapBox;
using Xamarin.Forms;

namespace DorriFen.Device
{
    public static class Screen
    {
        /// <summary>The page on top: the last popup, else the visible page of the main page.</summary>
        public static Page TopPage
        {
            get
            {
                var popups = PopupNavigation.Instance.PopupStack;
                return popups.Count > 0 ? popups[popups.Count - 1] : Visible(Application.Current?.MainPage);
            }
        }

        public static Page Visible(Page page)
        {
            switch (page)
            {
                case MasterDetailPage md:
                    return md.IsPresented ? md.Master : Visible(md.Detail);
                case NavigationPage nav:
                    return Visible(nav.CurrentPage);
                default:
                    return page;
            }
        }

        public static string Print(IEnumerable<string> alerts)
        {
            var text = new StringBuilder();
            var main = Visible(Application.Current?.MainPage);
            if (main != null)
            {
                Write(main, text);
            }
            foreach (var popup in PopupNavigation.Instance.PopupStack)
            {
                text.AppendLine("--- popup ---");
                Write(popup, text);
            }
            foreach (var alert in alerts)
            {
                text.AppendLine("--- alert ---").AppendLine(alert);
            }
            return text.ToString();
        }

        static void Write(Page page, StringBuilder text)
        {
            var title = page.GetType().GetProperty("PageTitle")?.GetValue(page) as string;
            text.AppendLine($"== {page.GetType().Name}: {(string.IsNullOrEmpty(title) ? page.Title : title)}");
            foreach (var element in Shown(page))
            {
                var line = Describe(element);
                if (line != null)
                {
                    text.AppendLine(line);
                }
            }
        }

        static string Describe(Element element)
        {
            switch (element)
            {
                case Entry entry:
                    var shown = string.IsNullOrEmpty(entry.Text) ? $"[{entry.Placeholder}]" : entry.IsPassword ? new string('*', entry.Text.Length) : entry.Text;
                    return $"entry {entry.StyleId}: {shown}";
                case Button button when !string.IsNullOrEmpty(button.Text):
                    return $"[ {button.Text} ]";
                case Button button when button.ImageSource != null:
                    return $"button: {Source(button.ImageSource)}";
                case Label label when !string.IsNullOrEmpty(label.Text):
                    return label.Text;
                case Image image when image.Source != null:
                    return $"image: {Source(image.Source)}";
                case ImageButton imageButton:
                    return $"image button: {Source(imageButton.Source)}";
                case Driver.VideoPlayer video when video.Status == Driver.VideoStatus.Playing:
                    return $"video: {video.Source} playing {video.Position:m\\:ss} / {video.Duration:m\\:ss}";
                case Driver.AdvertisementTimer timer when timer.Progress > 0:
                    return $"ad timer: {timer.Progress * 100:0}%";
                case Map map:
                    return $"map at {map.CurrentMapCenter}, pins: " + string.Join(", ", map.Pins.Where(p => p.IsVisible).Select(p => $"{p.Icon?.BundleName} {p.Position}"));
                default:
                    return null;
            }
        }

        public static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                default:
                    return source?.ToString();
            }
        }

        /// <summary>Every visible element of the page, in tree order, list rows included.</summary>
        public static IEnumerable<Element> Shown(Element root)
        {
            // Only IsVisible hides an element here. Elements that are scrolled out of view,
            // clipped, or covered by another view are still listed, found and tappable, unlike on
            // a real screen.
            if (root is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }
            yield return root;
            var children = root is MasterDetailPage || root is NavigationPage
                ? Enumerable.Empty<Element>()
                : ((IElementController)root).LogicalChildren;
            foreach (var child in children.ToList())
            {
                foreach (var element in Shown(child))
                {
                    yield return element;
                }
            }
        }

        public static Element Find(Page page, string text)
        {
            return Shown(page).FirstOrDefault(e => Matches(e, text));
        }

        static bool Matches(Element element, string text)
        {
            if (element.StyleId == text || element.AutomationId == text)
            {
                return true;
            }
            switch (element)
            {
                case Button button:
                    return button.Text == text || Source(button.ImageSource) == text;
                case Label label:
                    return label.Text == text;
                case Image image:
                    return Source(image.Source) == text;
                case ImageButton imageButton:
                    return Source(imageButton.Source) == text;
                case Entry entry:
                    return entry.Placeholder == text;
                default:
                    return false;
            }
        }

        /// <summary>Taps the element: a button clicks, a list row is tapped, anything else fires the
        /// tap gestures of itself or its nearest parent that has one.</summary>
        public static bool Tap(Page page, string text)
        {
            foreach (var list in Shown(page).OfType<SfListView>())
            {
                var item = list.ItemsSource?.Cast<object>().FirstOrDefault(i => i?.ToString() == text || RowText(list, i).Contains(text));
                if (item != null)
                {
                    list.TapItem(item);
                    return true;
                }
            }
            var element = Find(page, text);
            // A finger lands on the topmost view above it that fills its grid cell and takes touch.
            if (element is View shown && shown.Parent is Grid cell)
            {
                element = cell.Children.Skip(cell.Children.IndexOf(shown) + 1).LastOrDefault(v => v.IsVisible && !v.InputTransparent && Covers(v, shown)
                    && v.HorizontalOptions.Alignment == LayoutAlignment.Fill && v.VerticalOptions.Alignment == LayoutAlignment.Fill
                    && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) ?? element;
            }
            switch (element)
            {
                case null:
                    return false;
                case Button button:
                    button.SendClicked();
                    return true;
                case ImageButton imageButton:
                    ((IButtonController)imageButton).SendClicked();
                    return true;
            }
            // A finger on a view that takes no touch lands on the button beneath it in the same grid cell.
            if (element is View touched && touched.Parent is Grid grid && touched.GestureRecognizers.Count == 0)
            {
                var below = grid.Children.OfType<Button>().FirstOrDefault(b => b.IsVisible && Covers(b, touched));
                if (below != null)
                {
                    below.SendClicked();
                    return true;
                }
            }
            for (var view = element as View ?? element.Parent as View; view != null; view = view.Parent as View)
            {
                var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps.Count > 0)
                {
                    // Every tap recognizer on the view fires at once, whatever its
                    // NumberOfTapsRequired. On a phone, one tap fires only the single-tap
                    // recognizers.
                    taps.ForEach(t => t.SendTapped(view));
                    return true;
                }
            }
            return false;
        }

        /// <summary>A finger's swipe on the first carousel on screen: left shows the next page.</summary>
        public static bool Swipe(Page page, bool left)
        {
            var carousel = Shown(page).OfType<CarouselViewControl>().FirstOrDefault();
            carousel?.Swipe(left);
            return carousel != null;
        }

        static bool Covers(View below, View view)
        {
            int row = Grid.GetRow(below), column = Grid.GetColumn(below);
            return Grid.GetRow(view) >= row && Grid.GetRow(view) < row + Grid.GetRowSpan(below)
                && Grid.GetColumn(view) >= column && Grid.GetColumn(view) < column + Grid.GetColumnSpan(below);
        }

        static List<string> RowText(SfListView list, object item)
        {
            return Shown(list).Where(e => e.BindingContext == item).Select(Describe).Where(t => t != null).ToList();
        }

        public static bool Type(Page page, string name, string text)
        {
            // #N is the N-th entry in the order the screen prints them.
            var entries = Shown(page).OfType<Entry>().ToList();
            var entry = name.StartsWith("#") && int.TryParse(name.Substring(1), out var n)
                ? entries.ElementAtOrDefault(n - 1)
                : entries.FirstOrDefault(e => e.StyleId == name || e.Placeholder == name || (!string.IsNullOrEmpty(name) && e.Text == name));
            if (entry == null)
            {
                return false;
            }
            // What the platform does when a finger puts focus into the field and later moves it away.
            var focus = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
            ((IVisualElementController)entry).SetValueFromRenderer(focus, true);
            // The whole text replaces Text in one change. Typing on a phone changes Text one key
            // at a time, at the cursor, so code that reacts to each keystroke sees only the final
            // value here.
            entry.Text = text;
            ((IVisualElementController)entry).SetValueFromRenderer(focus, false);
            return true;
        }
    }
}
