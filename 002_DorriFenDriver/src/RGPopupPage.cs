using Rg.Plugins.Popup.Pages;

namespace DorriFen.Driver
{
    /// <summary>Base of the app's popup pages, shown over the current page by the popup stack.</summary>
    public class RGPopupPage : PopupPage
    {
    }
}
