/*
 * Page that lets its bound view model decide whether a back-button press navigates back or is
 * swallowed.
 */
using DorriFen.Driver.Behaviors;
using DorriFen.Driver.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace DorriFen.Driver.Views
{
	public partial class GetAddressPage : ContentPage
	{
		public GetAddressPage()
		{
			InitializeComponent();
		}

		protected override bool OnBackButtonPressed()
		{
			var isBackCommand = (BindingContext as ViewModelBase).OnBackButtonPressed();
			App.Log($"HARD/SOFT WARE BACK BUTTON PRESSED {isBackCommand}", "OnBackButtonPressed");
			if (!isBackCommand)
			{
				// Returning true marks the press as handled, so the page stays open.
				return true;
			}
			return base.OnBackButtonPressed();
		}
    }
}
