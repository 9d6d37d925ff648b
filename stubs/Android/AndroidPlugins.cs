// Stand-in for the Android parts of the app's plugins (CarouselView, FFImageLoading, Websockets, Rg.Plugins.Popup, Permissions, DeviceOrientation, FirebasePushNotification), written from MainActivity's calls.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Plugin.DeviceOrientation.Abstractions;

namespace CarouselView.FormsPlugin.Android
{
    public class CarouselViewRenderer
    {
        // Keeps the plugin's assembly linked in; the carousel itself is the Forms stand-in.
        public static void Init()
        {
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}

namespace Websockets.Droid
{
    public class WebsocketConnection
    {
        public static void Link()
        {
        }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        static bool _initialized;

        // Shows popups on the headless screen: renderers for their elements, laid out over the whole screen.
        public static void Init(Context context, Bundle bundle)
        {
            if (!_initialized)
            {
                _initialized = true;
                Services.PopupNavigation.Instance.Pushed += (s, page) => Xamarin.Forms.Platform.Android.HeadlessPlatform.AddPopup(page);
                Services.PopupNavigation.Instance.Popped += (s, page) => Xamarin.Forms.Platform.Android.HeadlessPlatform.RemovePopup(page);
            }
        }

        // Back goes to the popup on top, if any; a popup that does not handle it is closed.
        public static bool SendBackPressed()
        {
            var stack = Services.PopupNavigation.Instance.PopupStack;
            if (stack.Count == 0)
            {
                return false;
            }
            var top = stack[stack.Count - 1];
            if (!top.SendBackButtonPressed())
            {
                Services.PopupNavigation.Instance.RemovePageAsync(top);
            }
            return true;
        }
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        // The phone grants at once (Plugin.Permissions stand-in), so no request waits for this answer.
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace Plugin.DeviceOrientation
{
    public class DeviceOrientationImplementation
    {
        // The screen turned. While the app has not locked the orientation the screen follows the phone, so the plugin hears it as the phone's.
        public static void NotifyOrientationChange(Android.Content.Res.Orientation newOrientation, bool isForms = true)
        {
            if (CrossDeviceOrientation.Current.LockedOrientation == null && newOrientation != Android.Content.Res.Orientation.Undefined)
            {
                CrossDeviceOrientation.Current.NotifyOrientationChanged(newOrientation == Android.Content.Res.Orientation.Landscape ? DeviceOrientations.Landscape : DeviceOrientations.Portrait);
            }
        }
    }
}

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationManager
    {
        // No push messages reach this phone, so a launch intent never carries one.
        public static void ProcessIntent(Activity activity, Intent intent, bool enableDelayedResponse = true)
        {
        }
    }
}
