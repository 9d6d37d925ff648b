// Stand-in for Rg.Plugins.Popup's PopupNavigation and navigation extension (written from this app's calls).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// The stack of popups drawn above Application.Current.MainPage, last one on top.
    /// </summary>
    public class PopupNavigation
    {
        private readonly List<PopupPage> _stack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack => _stack.ToList();

        public event EventHandler<PopupPage> Pushed;
        public event EventHandler<PopupPage> Popped;

        /// <summary>
        /// Ignores animate and finishes at once, and adds a page that is already shown, which
        /// Rg.Plugins.Popup rejects with an exception.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            _stack.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();
            Pushed?.Invoke(this, page);
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            // On an empty stack this returns quietly, where Rg.Plugins.Popup throws.
            return _stack.Count == 0 ? Task.CompletedTask : RemovePageAsync(_stack[_stack.Count - 1], animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            while (_stack.Count > 0)
            {
                await PopAsync(animate);
            }
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (_stack.Remove(page))
            {
                page.SendDisappearing();
                page.Parent = null;
                Popped?.Invoke(this, page);
            }
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PopAllPopupAsync(this INavigation navigation, bool animate = true)
        {
            return Services.PopupNavigation.Instance.PopAllAsync(animate);
        }
    }
}
