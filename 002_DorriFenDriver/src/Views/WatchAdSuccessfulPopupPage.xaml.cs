using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver.Views
{
    public partial class WatchAdSuccessfulPopupPage : RGPopupPage
    {
        public WatchAdSuccessfulPopupPage()
        {
            // Loads the XAML markup; without it no declared controls exist.
            InitializeComponent();
        }
    }
}
