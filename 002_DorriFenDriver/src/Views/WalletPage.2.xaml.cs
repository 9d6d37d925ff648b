using Xamarin.Forms;

namespace DorriFen.Driver.Views
{
    public partial class WalletPage : MainNavigationPage
    {
        /// <summary>
        /// Builds a template for an empty, see-through placeholder; each use of the template makes
        /// a fresh BoxView.
        /// </summary>
        DataTemplate CreateTransparentTemplate()
        {
            // Fill on both axes lets the BoxView stretch to whatever space the layout gives it.
            return new DataTemplate(() => new BoxView()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Transparent
            });
        }
    }
}
