using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GetRewardsPage : MainNavigationPage
    {
        public GetRewardsPage()
        {
            App.Log("Start Constructing GetRewardsPage");
            // Log calls bracket InitializeComponent, so a missing finish entry points to a failure
            // while loading the layout.
            InitializeComponent();
            App.Log("Finished Constructing GetRewardsPage");
        }

    }
}
