using Xamarin.Forms;

namespace DorriFen.Driver.Views
{
    public partial class SignUpPage : MainNavigationPage
    {
        /// <summary>
        /// Code-behind for the driver sign-up page; markup defines layout.
        /// </summary>
        public SignUpPage ()
        {
            // Must run first so XAML-named elements exist before use.
            InitializeComponent ();
        }
    }
}
