/*
 * Code-behind for a popup page derived from RGPopupPage, whose constructor only loads the page's
 * compiled XAML layout.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoucherConfirmationPopupPage : RGPopupPage
    {
        public VoucherConfirmationPopupPage()
        {
            // Builds the controls from the compiled XAML, so named elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
