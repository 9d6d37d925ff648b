/*
 * Reports the running app's version to shared code through the Xamarin.Forms dependency service,
 * reading this package's own PackageInfo on each call.
 */
using DorriFen.Driver.DependencyServices;
using DorriFen.Driver.Droid.DependencyServices;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(AppVersion))]
namespace DorriFen.Driver.Droid.DependencyServices
{
	[Android.Runtime.Preserve(AllMembers = true)]
	public class AppVersion : IAppVersion
	{
		public string GetVersion()
		{
			Context appContext = Android.App.Application.Context;
			// VersionName is the user-facing version string.
			return appContext.PackageManager.GetPackageInfo(appContext.PackageName, new Android.Content.PM.PackageInfoFlags()).VersionName;
		}

		public string GetBuild()
		{
			Context appContext = Android.App.Application.Context;
			// VersionCode is the integer build number, returned here as text.
			return appContext.PackageManager.GetPackageInfo(appContext.PackageName, new Android.Content.PM.PackageInfoFlags()).VersionCode.ToString();
		}
	}
}
