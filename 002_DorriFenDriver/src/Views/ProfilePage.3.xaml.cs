using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : MainNavigationPage
    {
		/// <summary>
		/// Builds the controls declared in the page's compiled XAML.
		/// </summary>
		public ProfilePage()
		{
			InitializeComponent();
		}
    }
}
