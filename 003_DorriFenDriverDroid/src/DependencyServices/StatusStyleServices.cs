/*
 * Colors the Android status bar of the current activity on request from shared code.
 */
using DorriFen.Driver.DependencyServices;
using DorriFen.Driver.Droid.DependencyServices;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(StatusStyleServices))]
namespace DorriFen.Driver.Droid.DependencyServices
{
	[Android.Runtime.Preserve(AllMembers = true)]
	public class StatusStyleServices : IStatusStyle
	{
		public void SetStatusStyle(int status)
		{
			var window = ((Android.App.Activity)Xamarin.Forms.Forms.Context).Window;
			// Translucency is cleared and DrawsSystemBarBackgrounds set so that SetStatusBarColor
			// takes effect, and this happens for any status value.
			window.ClearFlags(Android.Views.WindowManagerFlags.TranslucentStatus);
			window.AddFlags(Android.Views.WindowManagerFlags.DrawsSystemBarBackgrounds);

			switch (status)
			{
				// Status 0 and 1 both use Constants.STATUS_BAR_COLOR, and other values set no
				// color.
				case 0:
					window.SetStatusBarColor(Constants.STATUS_BAR_COLOR.ToAndroid());
					break;
				case 1:
					window.SetStatusBarColor(Constants.STATUS_BAR_COLOR.ToAndroid());
					break;
			}
		}
	}
}
