/*
 * Popup page whose content is defined in its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordMessagePopupPage : RGPopupPage
    {
        public ChangePasswordMessagePopupPage()
        {
            // Builds the XAML-declared content; without this call the popup would show nothing.
            InitializeComponent();
        }
    }
}
