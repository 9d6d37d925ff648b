/*
 * Sign-up screen built on MainNavigationPage, with its layout compiled from XAML at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpPage : MainNavigationPage
    {
        public SignUpPage()
        {
            // Builds the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }

    }
}
