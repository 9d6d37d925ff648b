using Prism.Events;
using Prism.Navigation;

namespace DorriFen.Driver.Helpers
{
    /// <summary>
    /// Asks the map page (the subscriber) to navigate to a page.
    /// </summary>
    public class NavigatePageEvent : PubSubEvent<NavigationParams>
    {
    }

    /// <summary>
    /// Name of the page being opened, so the side menu highlights its item.
    /// </summary>
    public class HighlightItemEvent : PubSubEvent<string>
    {
    }

    public class NavigationParams
    {
        public string Page { get; }
        public INavigationParameters Keys { get; }
        public bool? IsModal { get; }
        public bool IsAnimated { get; }

        public NavigationParams(string page, INavigationParameters keys, bool? isModal = null, bool isAnimated = true)
        {
            Page = page;
            Keys = keys;
            IsModal = isModal;
            IsAnimated = isAnimated;
        }
    }
}
