/*
 * Starts the Prism and Xamarin.Forms app and holds state shared across it. OnInitialized loads the
 * XAML, caches the event aggregator, registers the Syncfusion license, hooks Firebase push events,
 * makes sure an "Email" property exists, then navigates to MainPage. RegisterTypes puts the static
 * helper objects into the container as single instances and maps each page to its view model.
 * Static properties carry screen metrics and the push token for other code to read. Logout and
 * OnResume only work after OnInitialized has set the event aggregator and login data exists in
 * DataClass.
 */
using Prism;
using Prism.Ioc;
using Prism.Services;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Xaml;
using DorriFen.Driver.Extensions;
using Xamarin.Forms;
using DorriFen.Driver.Models;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Plugin.FirebasePushNotification.Abstractions;
using Prism.DryIoc;
using Prism.Events;
using DorriFen.Driver.Helpers.DeviceOrientation;
using DorriFen.Driver.Helpers;
using Microsoft.AppCenter;
using Syncfusion.Licensing;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using DorriFen.Driver.ViewModels;
using DorriFen.Driver.Views;

namespace DorriFen.Driver
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Static screen metrics shared app-wide; this class only declares them and never assigns
        /// them.
        /// </summary>
        public static float ScreenWidth { get; set; }
        public static float ScreenHeight { get; set; }
        public static float AppScale { get; set; }
        
        public static int DeviceType { get; set; }
        /// <summary>
        /// Holds the Firebase push token, written on the main thread from PushNotification; it
        /// stays null until a token is cached or refreshed.
        /// </summary>
        public static string UDID { get; set; }
        public static float StatusBarHeight { get; set; }

        public static bool IsAddNavHeight { get; set; }

        public static float OrigScreenWidth { get ; set ; }
        public static float OrigScreenHeight { get ; set; }
        public static float TopInsets { get; set; }
        public static float BottomInsets { get ; set ; }
        public static float AdjustedHeight { get; set; }
        public static float AdjustedWidth { get ; set; }
        public static string SystemVersion { get ; set  ; }
        /// <summary>
        /// Stays null until OnInitialized resolves it from the container, so Logout must not run
        /// before then.
        /// </summary>
        private static IEventAggregator _EventAggregator;
        /// <summary>
        /// These helpers are built when the type loads, so RegisterTypes can hand the same objects
        /// to the container before any page exists.
        /// </summary>
        private static Geolocator geolocator= new Geolocator();
        private static FileReader fileReader = new FileReader();
        private static RestServices restServices = new RestServices();
        private static MediaHelper mediaHelper = new MediaHelper();
        /// <summary>
        /// Public as well as registered, so code can reach this same instance without going through
        /// the container.
        /// </summary>
        public static DeviceOrientation deviceOrientation = new DeviceOrientation();
        /// <summary>
        /// Passes a null initializer when no platform-specific registrations are supplied.
        /// </summary>
        public App() : this(null) { }
        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }
        /// <summary>
        /// The order matters: XAML resources load first, then the aggregator is cached before
        /// anything can call Logout, and navigation comes last, after the property save is awaited.
        /// </summary>
        protected async override void OnInitialized()
        {
            InitializeComponent();
            _EventAggregator = Container.Resolve<IEventAggregator>();

            AddSyncfusionLicense();

            PushNotification();

            // Seeds "Email" with an empty string on first run and persists it, so later reads find
            // the key; an existing value is left untouched.
            if (!Current.Properties.ContainsKey("Email"))
            {
                Current.Properties.Add("Email", "");
                await Current.SavePropertiesAsync();
            }
            await NavigationService.NavigateAsync("MainPage");
        }

        /// <summary>
        /// Registers the static helpers above for the interfaces the view models ask for, and every
        /// page with its view model for navigation by class name.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // With RegisterInstance, every resolve of these interfaces returns the static object
            // above rather than a new one.
            containerRegistry.RegisterInstance<IXFGeolocator>(geolocator);
            containerRegistry.RegisterInstance<IFileReader>(fileReader);
            containerRegistry.RegisterInstance<IRestService>(restServices);
            containerRegistry.RegisterInstance<IMediaHelper>(mediaHelper);
            containerRegistry.RegisterInstance<IDeviceOrientation>(deviceOrientation);

            // NavigationPage is registered on its own so navigation paths can wrap pages in it.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<MainPage, MainPageViewModel>();
            containerRegistry.RegisterForNavigation<SignInPage, SignInPageViewModel>();
            containerRegistry.RegisterForNavigation<MyMasterDetailPage, MyMasterDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<GetAddressPage, GetAddressPageViewModel>();
            containerRegistry.RegisterForNavigation<SignUpPage, SignUpPageViewModel>();
            containerRegistry.RegisterForNavigation<ProfilePage, ProfilePageViewModel>();
            containerRegistry.RegisterForNavigation<ChangePasswordPage, ChangePasswordPageViewModel>();
            containerRegistry.RegisterForNavigation<WalletPage, WalletPageViewModel>();
            containerRegistry.RegisterForNavigation<AdsTypeSelectionPage, AdsTypeSelectionPageViewModel>();
            containerRegistry.RegisterForNavigation<GetRewardsPage, GetRewardsPageViewModel>();
            containerRegistry.RegisterForNavigation<Interaction2Page, Interaction2PageViewModel>();
            containerRegistry.RegisterForNavigation<ChangePasswordMessagePopupPage, ChangePasswordMessagePopupPageViewModel>();
            containerRegistry.RegisterForNavigation<VoucherConfirmationPopupPage, VoucherConfirmationPopupPageViewModel>();
            containerRegistry.RegisterForNavigation<VoucherMessagePopupPage, VoucherMessagePopupPageViewModel>();
            containerRegistry.RegisterForNavigation<VoucherNotificationPopupPage, VoucherNotificationPopupPageViewModel>();
            containerRegistry.RegisterForNavigation<VoucherMaxMessagePopupPage, VoucherMaxMessagePopupPageViewModel>();
            containerRegistry.RegisterForNavigation<NotificationPopupPage, NotificationPopupPageViewModel>();
            containerRegistry.RegisterForNavigation<AdsDescriptionPopupPage, AdsDescriptionPopupPageViewModel>();
            containerRegistry.RegisterForNavigation<WatchAdSuccessfulPopupPage, WatchAdSuccessfulPopupPageViewModel>();
        }

        /// <summary>
        /// App Center starts with the Analytics and Crashes modules after Prism's own start
        /// handling.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            StartAppCenter();
        }

        protected override void OnSleep()
        {
            base.OnSleep();
        }

        /// <summary>
        /// On resume, the last stored position is sent again under the user's id on the drivers
        /// channel, but only when DataClass shows a login and a non-empty token.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if(DataClass.GetInstance.is_login && !string.IsNullOrEmpty(DataClass.GetInstance.token))
            {
                LocationExtension.Update(Constants.DRIVERS_CHANNEL, DataClass.GetInstance.user.id, DataClass.GetInstance.position);
            }
        }

        private void StartAppCenter()
        {
            AppCenter.Start("ios={IOS_APP_SECRET};" +
                               "android={ANDROID_APP_SECRET}",
                               typeof(Analytics), typeof(Crashes));
        }

        private void AddSyncfusionLicense()
        {
            SyncfusionLicenseProvider.RegisterLicense("{SYNCFUSION_LICENSE_KEY}");
        }

        /// <summary>
        /// Navigation is done by whoever subscribes to NavigatePageEvent; this only publishes a
        /// request for SignInPage with empty parameters and both flags false.
        /// </summary>
        public static void Logout()
        {
            _EventAggregator.GetEvent<NavigatePageEvent>().Publish(new NavigationParams(
                              "SignInPage", new Prism.Navigation.NavigationParameters(), false, false));
        }

        /// <summary>
        /// memberName is filled with the calling member's name, e.g. Log("x") from OnResume prints
        /// "14:05:09.123 PM [DorriFen]-[OnResume]: x" between two banner lines above and two below.
        /// </summary>
        public static void Log(string msg, [CallerMemberName] string memberName = "")
        {
            Console.WriteLine("==================================================================================================");
            Console.WriteLine("==================================================================================================");
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff tt") +" [DorriFen]-["+memberName+"]: "+ msg);
            Console.WriteLine("==================================================================================================");
            Console.WriteLine("==================================================================================================");
        }

        /// <summary>
        /// Called once from OnInitialized; each call adds another set of handlers, because +=
        /// subscribes again.
        /// </summary>
        private  void PushNotification()
        {
            
            // Registration is requested before the token is read, although the token may not be
            // ready yet.
            CrossFirebasePushNotification.Current.RegisterForPushNotifications();

            // If no token is cached yet, for example on a first launch, UDID is filled only when
            // OnTokenRefresh fires.
            if (!string.IsNullOrEmpty(CrossFirebasePushNotification.Current.Token))
            {
                // The write to UDID and the log line are queued on the main thread, so UDID is not
                // yet set when this method returns.
                Device.BeginInvokeOnMainThread(() =>
                {
                    UDID = CrossFirebasePushNotification.Current.Token;
                    Log("Token Cached: " + UDID, nameof(PushNotification));
                });
            }

            // Each refresh replaces UDID, so it always holds the most recent token delivered.
            CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Log("Token Refresh: " + p.Token, nameof(PushNotification));
                    UDID = p.Token;
                });
            };

            //Get Notification Opened Response
            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Log("Push Notification Opened:", nameof(PushNotification));
                });
            };

            //Get Error
            CrossFirebasePushNotification.Current.OnNotificationError += (s, p) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Log("Push Notification Error: " + p.Message, nameof(PushNotification));
                });
            };

            // Unlike the other handlers, this one logs on whatever thread raises the event, with
            // no main-thread dispatch.
            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
            {
                Log("Push Notification Received:", nameof(PushNotification));
            };

            CrossFirebasePushNotification.Current.OnNotificationAction += (s, p) =>
            {
                if (!string.IsNullOrEmpty(p.Identifier))
                {
                    foreach (var data in p.Data)
                    {
                    }
                }
            };

            CrossFirebasePushNotification.Current.OnNotificationDeleted += (s, p) =>
            {
                
            };
        }
    }

}
