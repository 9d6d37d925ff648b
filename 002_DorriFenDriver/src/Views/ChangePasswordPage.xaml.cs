/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChangePasswordPage : MainNavigationPage
	{
        #region CONSTRUCTORS

        public ChangePasswordPage()
		{
			// Builds the XAML-declared controls; they are null until this call runs.
			InitializeComponent ();
		}

		#endregion
	}
}
