/*
 * Code-behind for a voucher message popup page whose constructor only loads its compiled XAML
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoucherMessagePopupPage : RGPopupPage
    {
        public VoucherMessagePopupPage()
        {
            // Builds the page's controls from the XAML; without this call the popup would be
            // empty.
            InitializeComponent();
        }
    }
}
