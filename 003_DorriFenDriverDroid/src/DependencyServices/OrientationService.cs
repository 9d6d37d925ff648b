/*
 * Lets shared code lock the screen to portrait or landscape by setting RequestedOrientation on the
 * activity behind Xamarin.Forms.Forms.Context, reached through the dependency service.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using DorriFen.Driver.Droid.DependencyServices;
using DorriFen.Driver.DependencyServices;

[assembly: Xamarin.Forms.Dependency(typeof(OrientationService))]
namespace DorriFen.Driver.Droid.DependencyServices
{
	[Activity(
		Label = "Main",
		ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
		ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
	public class OrientationService : IOrientationService
	{
		/// <summary>
		/// Only Landscape and Portrait are mapped, and any other value leaves the current request
		/// as it is. The cast requires the Forms context to be an Activity.
		/// </summary>
		public void ChangeOrientation(Driver.DependencyServices.ScreenOrientation orientation)
		{
			if (orientation == Driver.DependencyServices.ScreenOrientation.Landscape)
			{
				((Activity)Xamarin.Forms.Forms.Context).RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;
			}
			else if (orientation == Driver.DependencyServices.ScreenOrientation.Portrait)
			{
				((Activity)Xamarin.Forms.Forms.Context).RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
			}
		}
	}
}
