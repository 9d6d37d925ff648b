/*
 * Code-behind for a popup page whose content is defined in its XAML, compiled at build time; the
 * constructor only loads that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;

namespace DorriFen.Driver.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPopupPage : RGPopupPage
    {
        public NotificationPopupPage()
        {
            // Builds the controls declared in the XAML; elements named there stay null until this
            // call runs.
            InitializeComponent();
        }
    }
}
