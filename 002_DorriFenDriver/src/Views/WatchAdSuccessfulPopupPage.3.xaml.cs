namespace DorriFen.Driver.Views
{
    using Rg.Plugins.Popup.Pages;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WatchAdSuccessfulPopupPage : RGPopupPage
    {
        /// <summary>
        /// Builds the controls declared in the markup; without it the popup is empty.
        /// </summary>
        public WatchAdSuccessfulPopupPage() => this.InitializeComponent();
    }
}
