/*
 * Builds a Xamarin.Forms page from its XAML markup, logging before and after construction.
 */
using Xamarin.Forms;

namespace DorriFen.Driver.Views
{
    public partial class AdsTypeSelectionPage : ContentPage
    {
        public AdsTypeSelectionPage()
        {
            App.Log("Start Constructing AdsType View", ".ctor");

            // Loads the XAML layout, so the two log lines bracket its loading time.
            InitializeComponent();

            App.Log("Finished Constructing AdsType View", ".ctor");
        }
    }
}
