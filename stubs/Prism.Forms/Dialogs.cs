// Stand-in for Prism's IPageDialogService (written from this app's calls).
using System.Linq;
using System.Threading.Tasks;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);
    }

    /// <summary>
    /// Shows the alert or action sheet from the page on top (a popup if any), on the main thread.
    /// </summary>
    internal class PageDialogService : IPageDialogService
    {
        public Task DisplayAlertAsync(string title, string message, string cancelButton)
        {
            return Device.InvokeOnMainThreadAsync(() => TopPage().DisplayAlert(title, message, cancelButton));
        }

        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons)
        {
            return Device.InvokeOnMainThreadAsync(() => TopPage().DisplayActionSheet(title, cancelButton, destroyButton, otherButtons));
        }

        // A page not yet on the platform keeps its alert pending, so the top page the platform shows is used.
        private static Page TopPage()
        {
            var chain = PageNavigationService.Chain();
            return chain.LastOrDefault(p => p.IsPlatformEnabled) ?? chain.Last();
        }
    }
}
