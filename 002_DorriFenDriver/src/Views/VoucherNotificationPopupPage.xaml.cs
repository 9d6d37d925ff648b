/*
 * Popup page deriving from RGPopupPage, with its whole layout defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoucherNotificationPopupPage : RGPopupPage
    {
        public VoucherNotificationPopupPage()
        {
            // Builds the controls declared in XAML; named elements are null until this call runs.
            InitializeComponent();
        }
    }
}
