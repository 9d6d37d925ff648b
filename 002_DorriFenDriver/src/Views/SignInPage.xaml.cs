/*
 * Page code-behind that only builds its content from the paired XAML markup.
 */
using Prism.Services;
using DorriFen.Driver.Behaviors;
using Xamarin.Forms;

namespace DorriFen.Driver.Views
{
    public partial class SignInPage : MainNavigationPage
    {
        public SignInPage()
        {
            // Creates the XAML-declared controls, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
