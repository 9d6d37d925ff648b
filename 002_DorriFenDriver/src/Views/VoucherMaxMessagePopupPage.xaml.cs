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
            // Builds the XAML; OkayCommand binds to a BindingContext this page never sets.
            InitializeComponent();
        }

        #endregion

    }
}
