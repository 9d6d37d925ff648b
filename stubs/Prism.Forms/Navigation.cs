// Stand-in for Prism.Forms navigation (written from this app's calls), with popup pages shown through Rg.Plugins.Popup.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Mvvm;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public interface INavigationAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
        void OnNavigatingTo(INavigationParameters parameters);
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        int Count { get; }
        IEnumerable<string> Keys { get; }
        object this[string key] { get; }
        void Add(string key, object value);
        bool ContainsKey(string key);
        T GetValue<T>(string key);
        bool TryGetValue<T>(string key, out T value);
    }

    public class NavigationParameters : INavigationParameters
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public NavigationParameters()
        {
        }

        /// <summary>Reads "a=1&amp;b=2" (a leading '?' is allowed); values stay strings.</summary>
        public NavigationParameters(string query)
        {
            foreach (var pair in (query ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                Add(Uri.UnescapeDataString(parts[0]), parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "");
            }
        }

        public int Count => _entries.Count;

        public IEnumerable<string> Keys => _entries.Select(e => e.Key);

        /// <summary>null when the key is absent.</summary>
        public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        public T GetValue<T>(string key) => TryGetValue(key, out T value) ? value : default(T);

        public bool TryGetValue<T>(string key, out T value)
        {
            value = default(T);
            if (!ContainsKey(key))
            {
                return false;
            }
            var raw = this[key];
            if (raw is T typed)
            {
                value = typed;
                return true;
            }
            if (raw is IConvertible)
            {
                value = (T)Convert.ChangeType(raw, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
                return true;
            }
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString()
        {
            return _entries.Count == 0 ? "" : "?" + string.Join("&", _entries.Select(e => Uri.EscapeDataString(e.Key) + "=" + Uri.EscapeDataString(e.Value?.ToString() ?? "")));
        }
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    public class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
    }

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
        Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null);
        Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters = null);
        string GetNavigationUriPath();
    }

    /// <summary>
    /// Navigation relative to one page (the page whose view model holds this service); with no page,
    /// relative to the application root. A path "A/B?x=1/C" names registered pages, an absolute Uri
    /// replaces the main page and the whole stack.
    /// </summary>
    internal class PageNavigationService : INavigationService
    {
        // Above 0 while this service itself removes pages, so the Popped handlers leave the hooks to it.
        private static int _selfPops;
        private readonly Page _page;

        static PageNavigationService()
        {
            PopupNavigation.Instance.Popped += (s, popup) =>
            {
                if (_selfPops == 0)
                {
                    Removed(popup, Chain().LastOrDefault());
                }
            };
        }

        public PageNavigationService(Page page)
        {
            _page = page;
        }

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            return NavigateAsync(new Uri(name, UriKind.RelativeOrAbsolute), parameters, useModalNavigation, animated);
        }

        public async Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            try
            {
                var path = uri.IsAbsoluteUri ? uri.PathAndQuery : uri.OriginalString;
                var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                var created = new List<(Page Page, INavigationParameters Parameters)>();
                var root = await BuildAsync(segments, 0, parameters, created);
                var app = Application.Current;
                var old = Chain();
                var removed = new List<Page>();
                Func<Task> show;
                if (uri.IsAbsoluteUri || app.MainPage == null)
                {
                    removed = old;
                    show = async () =>
                    {
                        await PopupNavigation.Instance.PopAllAsync(false);
                        app.MainPage = root;
                    };
                }
                else if (root is PopupPage popup)
                {
                    show = () => PopupNavigation.Instance.PushAsync(popup, animated);
                }
                else
                {
                    var anchor = _page == null || _page is PopupPage ? old.LastOrDefault(p => !(p is PopupPage)) : _page;
                    var nav = anchor as NavigationPage ?? anchor?.Parent as NavigationPage;
                    if (anchor is FlyoutPage md)
                    {
                        removed = Chain(md.Detail);
                        show = () =>
                        {
                            md.Detail = root;
                            return Task.CompletedTask;
                        };
                    }
                    else if (useModalNavigation != true && nav != null && !(root is NavigationPage))
                    {
                        show = () => nav.PushAsync(root, animated);
                    }
                    else
                    {
                        show = () => app.MainPage.Navigation.PushModalAsync(root, animated);
                    }
                }
                Call(old.LastOrDefault(), a => a.OnNavigatedFrom(parameters ?? new NavigationParameters()));
                created.ForEach(c => Call(c.Page, a => a.OnNavigatingTo(c.Parameters)));
                await SelfAsync(show);
                created.ForEach(c => Call(c.Page, a => a.OnNavigatedTo(c.Parameters)));
                removed.ForEach(Destroy);
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Navigation to {uri} failed: {ex}");
                return new NavigationResult { Exception = ex };
            }
        }

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null)
        {
            parameters = parameters ?? new NavigationParameters();
            var chain = Chain();
            var page = _page ?? chain.LastOrDefault();
            var nav = page?.Parent as NavigationPage;
            var modal = Application.Current.MainPage?.Navigation.ModalStack.FirstOrDefault(m => m == page || m == page?.Parent);
            Page leaving;
            Func<Task> pop;
            if (page is PopupPage popup)
            {
                leaving = popup;
                pop = () => PopupNavigation.Instance.RemovePageAsync(popup);
            }
            else if (nav != null && nav.Navigation.NavigationStack.Count > 1)
            {
                leaving = nav.CurrentPage;
                pop = () => nav.PopAsync();
            }
            else if (modal != null)
            {
                leaving = modal;
                pop = () => Application.Current.MainPage.Navigation.PopModalAsync();
            }
            else
            {
                return new NavigationResult { Exception = new InvalidOperationException("Nothing to go back from") };
            }
            var index = chain.IndexOf(leaving);
            if (index < 0)
            {
                return new NavigationResult { Exception = new InvalidOperationException("The page is no longer shown") };
            }
            var revealed = index > 0 ? chain[index - 1] : null;
            Call(Chain(leaving).Last(), a => a.OnNavigatedFrom(parameters));
            Call(revealed, a => a.OnNavigatingTo(parameters));
            await SelfAsync(pop);
            Call(revealed, a => a.OnNavigatedTo(parameters));
            Chain(leaving).ForEach(Destroy);
            return new NavigationResult { Success = true };
        }

        public async Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters = null)
        {
            parameters = parameters ?? new NavigationParameters();
            var page = _page ?? Chain().LastOrDefault(p => !(p is PopupPage));
            var nav = page as NavigationPage ?? page?.Parent as NavigationPage;
            if (nav == null)
            {
                return new NavigationResult { Exception = new InvalidOperationException("Not in a NavigationPage") };
            }
            var stack = nav.Navigation.NavigationStack.ToList();
            var root = stack[0];
            if (nav.CurrentPage != root)
            {
                Call(nav.CurrentPage, a => a.OnNavigatedFrom(parameters));
            }
            Call(root, a => a.OnNavigatingTo(parameters));
            await SelfAsync(() => nav.PopToRootAsync());
            Call(root, a => a.OnNavigatedTo(parameters));
            stack.Skip(1).ToList().ForEach(p => Chain(p).ForEach(Destroy));
            return new NavigationResult { Success = true };
        }

        /// <summary>"/A/B/C": the names of the pages from the main page down to this page.</summary>
        public string GetNavigationUriPath()
        {
            var chain = Chain();
            var index = _page == null ? -1 : chain.IndexOf(_page);
            var pages = index < 0 ? chain : chain.Take(index + 1);
            var views = PrismContainer.Current.Views;
            return "/" + string.Join("/", pages.Select(p => views.FirstOrDefault(v => v.Value == p.GetType()).Key ?? p.GetType().Name));
        }

        /// <summary>
        /// Pages on screen from the bottom up: the main page, the detail of a flyout (master-detail) page, the
        /// stack of a navigation page, modal pages, then popups. With a start page, only its subtree.
        /// </summary>
        internal static List<Page> Chain(Page start = null)
        {
            var list = new List<Page>();
            if (start != null)
            {
                AddPage(list, start);
                return list;
            }
            var main = Application.Current?.MainPage;
            if (main != null)
            {
                AddPage(list, main);
                foreach (var modal in main.Navigation.ModalStack)
                {
                    AddPage(list, modal);
                }
            }
            list.AddRange(PopupNavigation.Instance.PopupStack);
            return list;
        }

        private static void AddPage(List<Page> list, Page page)
        {
            if (page == null)
            {
                return;
            }
            list.Add(page);
            if (page is FlyoutPage md)
            {
                AddPage(list, md.Detail);
            }
            else if (page is NavigationPage nav)
            {
                foreach (var child in nav.Navigation.NavigationStack)
                {
                    AddPage(list, child);
                }
            }
        }

        /// <summary>
        /// Creates the page named by segment i and what follows it: a flyout (master-detail) page takes the rest
        /// as its detail, a navigation page takes the next page as root and pushes the ones after.
        /// </summary>
        private static async Task<Page> BuildAsync(string[] segments, int i, INavigationParameters parameters, List<(Page, INavigationParameters)> created)
        {
            var parts = segments[i].Split(new[] { '?' }, 2);
            var segmentParameters = new NavigationParameters(parts.Length > 1 ? parts[1] : null);
            foreach (var entry in parameters ?? new NavigationParameters())
            {
                segmentParameters.Add(entry.Key, entry.Value);
            }
            var page = CreatePage(parts[0]);
            created.Add((page, segmentParameters));
            if (page is FlyoutPage md && i + 1 < segments.Length)
            {
                md.Detail = await BuildAsync(segments, i + 1, parameters, created);
            }
            else if (page is NavigationPage nav)
            {
                for (var j = i + 1; j < segments.Length; j++)
                {
                    await nav.PushAsync(await BuildAsync(segments, j, parameters, created), false);
                }
            }
            return page;
        }

        private static Page CreatePage(string name)
        {
            var container = PrismContainer.Current;
            // Falls back in this stub to any non-abstract Page type of that name in the
            // application's assembly, and to NavigationPage itself; Prism throws unless the name
            // was registered with RegisterForNavigation.
            if (!container.Views.TryGetValue(name, out var type))
            {
                type = name == nameof(NavigationPage) ? typeof(NavigationPage)
                    : Application.Current?.GetType().Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(Page).IsAssignableFrom(t) && !t.IsAbstract);
            }
            if (type == null)
            {
                throw new InvalidOperationException($"No page registered for navigation as '{name}'");
            }
            Page page;
            try
            {
                // Needs a public parameterless constructor in this stub, because the page is not
                // resolved from the container the way Prism creates pages, so page constructors
                // get no injected services.
                page = (Page)Activator.CreateInstance(type);
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
            ViewModelLocator.Autowire(page);
            if (page is NavigationPage nav)
            {
                nav.Popped += (s, e) =>
                {
                    if (_selfPops == 0)
                    {
                        Removed(e.Page, nav.CurrentPage);
                    }
                };
            }
            return page;
        }

        /// <summary>Hooks for a page that left without this service (hardware back, background tap).</summary>
        private static void Removed(Page page, Page revealed)
        {
            var parameters = new NavigationParameters();
            Call(page, a => a.OnNavigatedFrom(parameters));
            Call(revealed, a => a.OnNavigatedTo(parameters));
            Chain(page).ForEach(Destroy);
        }

        private static async Task SelfAsync(Func<Task> action)
        {
            _selfPops++;
            try
            {
                await action();
            }
            finally
            {
                _selfPops--;
            }
        }

        /// <summary>Calls the hook on the page and on its own view model (not one inherited from its parent).</summary>
        private static void Call(Page page, Action<INavigationAware> hook)
        {
            foreach (var target in Targets(page).OfType<INavigationAware>())
            {
                hook(target);
            }
        }

        private static void Destroy(Page page)
        {
            foreach (var target in Targets(page).OfType<IDestructible>())
            {
                target.Destroy();
            }
        }

        private static IEnumerable<object> Targets(Page page)
        {
            if (page == null)
            {
                yield break;
            }
            yield return page;
            if (page.BindingContext != null && page.BindingContext != page.Parent?.BindingContext)
            {
                yield return page.BindingContext;
            }
        }
    }
}
