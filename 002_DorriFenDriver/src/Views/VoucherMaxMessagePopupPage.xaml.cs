/*
 * Code-behind for a page deriving from RGPopupPage that adds no logic of its own beyond loading
 * its XAML-defined layout.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoucherMaxMessagePopupPage : RGPopupPage
    {
        #region Constructor

        public VoucherMaxMessagePopupPage()
        {
            // Builds the controls declared in XAML, so they exist before anything uses them.
            InitializeComponent();
        }

        #endregion

    }
}
