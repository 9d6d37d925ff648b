/*
 * Shows a short Android toast with the given text over the Forms context, for shared code via the
 * dependency service.
 */
using DorriFen.Driver.DependencyServices;
using DorriFen.Driver.Droid.DependencyServices;
using Android.Widget;

[assembly: Xamarin.Forms.Dependency(typeof(ToastServices))]
namespace DorriFen.Driver.Droid.DependencyServices
{
	public class ToastServices : IToastServices
	{
		public void DisplayToast(string text)
		{
			Toast.MakeText(Xamarin.Forms.Forms.Context, text, ToastLength.Short).Show();
		}
	}
}
