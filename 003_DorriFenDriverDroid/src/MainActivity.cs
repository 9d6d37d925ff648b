/*
 * Android launch activity that converts the display size into density-independent units, stores it
 * and other platform facts in static App properties, initializes the map, carousel, image,
 * websocket and popup libraries, locks landscape and loads the shared Forms app. The app is loaded
 * with a Prism initializer that registers static platform service instances. Lifecycle callbacks
 * flip the static IsPlaying flag and complete task sources held by LocationServices:
 * OnActivityResult resolves Gtcs for request code 1, and OnResume resolves Stcs with the GPS
 * provider state. Permission and configuration callbacks are passed on to the permissions and
 * orientation plugins.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using CarouselView.FormsPlugin.Android;
using FFImageLoading.Forms.Platform;
using MapBox.Android;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Plugin.FirebasePushNotification;
using Plugin.Permissions;
using Prism;
using Prism.Ioc;
using DorriFen.Driver.Behaviors;
using DorriFen.Driver.DependencyServices;
using DorriFen.Driver.Droid.DependencyServices;
using DorriFen.Driver.Views;
using Rg.Plugins.Popup;
using Websockets.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidApp = Android.App.Application;

namespace DorriFen.Driver.Droid
{
	/// <summary>
	/// Because orientation and screen-size changes are declared here, rotation does not recreate
	/// the activity; OnConfigurationChanged runs instead.
	/// </summary>
	[Activity(Label = "DorriFen", Icon = "@mipmap/ic_launcher", Theme = "@style/MainTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class MainActivity : FormsAppCompatActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			Forms.Init(this, bundle);

			// Both layouts must be set before base.OnCreate, which reads them.
			TabLayoutResource = Resource.Layout.Tabbar;
			ToolbarResource = Resource.Layout.Toolbar;

			var density = Resources.DisplayMetrics.Density;

			// Pixels divided by density give dp units; for example 1080 px at density 3 gives 360.
			App.ScreenWidth = Resources.DisplayMetrics.WidthPixels / density;
			App.ScreenHeight = Resources.DisplayMetrics.HeightPixels / density;

			App.AppScale = density;

			App.DeviceType = 1;


			// GetIdentifier returns 0 when the resource is absent, and then the status bar height
			// stays unset and ScreenHeight is not reduced.
			var statusBarHeightId = Resources.GetIdentifier("status_bar_height", "dimen", "android");

			if (statusBarHeightId > 0)
			{
				App.StatusBarHeight = Resources.GetDimensionPixelSize(statusBarHeightId) / density;

				// For example, a 72 px bar at density 3 is 24 dp, so a height of 640 becomes 616.
				App.ScreenHeight -= App.StatusBarHeight;
			}

			// The Orig values keep the full height, without the status bar subtraction.
			App.OrigScreenWidth = Resources.DisplayMetrics.WidthPixels / density;
			App.OrigScreenHeight = Resources.DisplayMetrics.HeightPixels / density;

			App.TopInsets = 0;

			App.BottomInsets = 0;

			App.SystemVersion = Build.VERSION.Sdk;

			base.OnCreate(bundle);

			Dictionary<string, Bitmap> bitmaps = new Dictionary<string, Bitmap>();

			// Dictionary.Add throws on a repeated key, so each pin name must be unique.
			bitmaps.Add("DriverPin", BitmapFactory.DecodeResource(Resources, Resource.Drawable.DriverPin));
			bitmaps.Add("PLargePin", BitmapFactory.DecodeResource(Resources, Resource.Drawable.PLargePin));
			bitmaps.Add("PMediumPin", BitmapFactory.DecodeResource(Resources, Resource.Drawable.PMediumPin));
			bitmaps.Add("PSmalPin", BitmapFactory.DecodeResource(Resources, Resource.Drawable.PSmalPin));

			MapboxRenderer.Init(this, bundle, Constants.MAPBOX_KEY, bitmaps);
			FormsMapboxMapsBindings.Init();
			CarouselViewRenderer.Init();
			CachedImageRenderer.Init(false);

			WebsocketConnection.Link();
			Popup.Init(this, bundle);

			CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Landscape);

			LoadApplication(new App(new AndroidInitializer()));

			// Handles a launch intent that may carry a push notification.
			FirebasePushNotificationManager.ProcessIntent(this, Intent, true);
		}

		public class AndroidInitializer : IPlatformInitializer
		{
			public void RegisterTypes(IContainerRegistry container)
			{
				container.RegisterInstance<IAppVersion>(appVersion);
				container.RegisterInstance<IStatusStyle>(statusStyleServices);
				container.RegisterInstance<IPlaySystemSound>(playSystemSoundServices);
				container.RegisterInstance<ILocation>(locationServices);
				// The same LocationServices instance serves both interfaces.
				container.RegisterInstance<IOpenAppSettings>(locationServices);
				container.RegisterInstance<IOrientationService>(orientationService);
				container.RegisterInstance<IToastServices>(toastServices);
			}
		}

		/// <summary>
		/// These are static, so every AndroidInitializer and every activity instance registers the
		/// same objects.
		/// </summary>
		static AppVersion appVersion = new AppVersion();
		static StatusStyleServices statusStyleServices = new StatusStyleServices();
		static PlaySystemSoundServices playSystemSoundServices = new PlaySystemSoundServices();
		static LocationServices locationServices = new LocationServices();
		static OrientationService orientationService = new OrientationService();
		static ToastServices toastServices = new ToastServices();

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			switch (requestCode)
			{
				// Only request code 1 is handled. Result codes other than Ok and Canceled leave
				// Gtcs pending. TrySetResult does not throw if the source is already completed.
				case 1:
					if (resultCode == Result.Ok)
					{
						System.Console.WriteLine("GPSLocationPermission On!");

						LocationServices.Gtcs?.TrySetResult(true);
					}
					else if (resultCode == Result.Canceled)
					{
						System.Console.WriteLine("GPSLocationPermission Off!");

						LocationServices.Gtcs?.TrySetResult(false);
					}
					break;
			}
		}

		/// <summary>
		/// Set to false on stop, pause and destroy, and set back to true on resume.
		/// </summary>
		public static bool IsPlaying = true;

		protected override void OnStop()
		{
			IsPlaying = false;

			base.OnStop();
		}

		protected override void OnPause()
		{
			IsPlaying = false;

			base.OnPause();
		}

		protected override void OnDestroy()
		{
			IsPlaying = false;

			base.OnDestroy();
		}

		protected override void OnResume()
		{
			base.OnResume();

			IsPlaying = true;

			var manager = (LocationManager)GetSystemService(LocationService);

			// Completes any pending GPS check with whether the GPS provider is currently enabled;
			// if Stcs is null, nothing happens.
			LocationServices.Stcs?.TrySetResult(manager.IsProviderEnabled(LocationManager.GpsProvider));
		}


		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			// The permissions plugin is notified before the base handler runs.
			PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		public override void OnConfigurationChanged(Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);

			DeviceOrientationImplementation.NotifyOrientationChange(newConfig.Orientation, true);
		}
	}
}
