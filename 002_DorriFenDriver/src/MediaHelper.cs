/*
 * Wraps the Media and Permissions plugins so the app can pick or capture a photo or video behind a
 * permission check. Every method follows the same path: read two permission statuses, request both
 * when either is not granted, then, only if both end up granted, test that the platform supports
 * the action and call CrossMedia. Denial shows an alert whose Settings button opens the app's
 * settings page. A refusal, an unsupported action or a null result from the plugin all come back
 * as null, so callers cannot tell these cases apart from the return value.
 */
using System;
using System.Threading.Tasks;

using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace DorriFen.Driver
{
    /// <summary>
    /// Tells the Xamarin linker to keep all members of this class even when no code references them
    /// directly.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class MediaHelper : IMediaHelper
    {
        public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            PermissionStatus photosStatus = PermissionStatus.Unknown;
            PermissionStatus storageStatus = PermissionStatus.Unknown;

            // Both statuses are read before deciding, so a single request covers whichever of the
            // two is missing.
            photosStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
            storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

            // The request asks for both permissions together even when one of them was already
            // granted.
            if (photosStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Photos, Permission.Storage);

                // If the result dictionary lacks either key, the checked statuses stay in place;
                // since at least one was not granted, the method then falls to the denial alert.
                if (results.ContainsKey(Permission.Photos) && results.ContainsKey(Permission.Storage))
                {
                    photosStatus = results[Permission.Photos];
                    storageStatus = results[Permission.Storage];
                }
            }

            // Both statuses must be exactly Granted; any other value, Unknown included, takes the
            // denial path.
            if (photosStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
            {
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    // The alert is not awaited, so null returns at once while the alert is still
                    // showing; with no current application or main page the ?. chain shows
                    // nothing.
                    Application.Current?.MainPage?.DisplayAlert("Not Supported", "Picking photo is not supported.", "Okay");
                    return null;
                }
                // A null options argument is passed through to the plugin unchanged.
                MediaFile photo = await CrossMedia.Current.PickPhotoAsync(options);
                // Both branches return photo, so a null from the plugin reaches the caller as
                // null.
                if (photo == null)
                {
                    return null;
                }
                else
                {
                    return photo;
                }
            }
            else
            {
                // The two-button DisplayAlert yields Task<bool>, true when Settings is tapped;
                // setting is null when there is no application or main page, and then nothing is
                // shown.
                var setting = Application.Current?.MainPage?.DisplayAlert("Permissions Denied", "Photos and Storage permissions are required so you can upload a display picture for your profile. Please go into Settings and turn on permissions for the app.", "Settings", "Maybe Later");
                if (setting != null)
                {
                    // Awaiting here holds the method until the user answers, so settings open only
                    // after a Settings tap.
                    if (await setting)
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }
                }
            }

            // Reached from the denial path; null is returned whether or not settings were opened,
            // so a permission granted there takes effect only on a later call.
            return null;
        }

        /// <summary>
        /// Same flow as PickPhotoAsync, but with Camera in place of Photos and a
        /// camera-availability check before capture.
        /// </summary>
        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            PermissionStatus cameraStatus = PermissionStatus.Unknown;
            PermissionStatus storageStatus = PermissionStatus.Unknown;

            cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

            if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera, Permission.Storage);

                if (results.ContainsKey(Permission.Camera) && results.ContainsKey(Permission.Storage))
                {
                    cameraStatus = results[Permission.Camera];
                    storageStatus = results[Permission.Storage];
                }
            }

            if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
            {
                // Capture needs both a camera present and photo capture supported; failing either
                // shows a non-awaited alert and returns null.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    Application.Current?.MainPage?.DisplayAlert("Not Supported", "No camera available or taking photo is not supported.", "Okay");
                    return null;
                }
                // options is handed to the plugin as given; the capture result, or null, is
                // returned unchanged.
                MediaFile photo = await CrossMedia.Current.TakePhotoAsync(options);
                if (photo == null)
                {
                    return null;
                }
                else
                {
                    return photo;
                }
            }
            else
            {
                var setting = Application.Current?.MainPage?.DisplayAlert("Permissions Denied", "Camera and Storage permissions are required so you can take a photo as display picture for your profile. Please go into Settings and turn on permissions for the app.", "Settings", "Maybe Later");
                if (setting != null)
                {
                    if (await setting)
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the Photos and Storage permissions, as photo picking does, and takes no options.
        /// </summary>
        public async Task<MediaFile> PickVideoAsync()
        {
            PermissionStatus photosStatus = PermissionStatus.Unknown;
            PermissionStatus storageStatus = PermissionStatus.Unknown;

            photosStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
            storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

            if (photosStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Photos, Permission.Storage);

                if (results.ContainsKey(Permission.Photos) && results.ContainsKey(Permission.Storage))
                {
                    photosStatus = results[Permission.Photos];
                    storageStatus = results[Permission.Storage];
                }
            }

            if (photosStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
            {
                if (!CrossMedia.Current.IsPickVideoSupported)
                {
                    Application.Current?.MainPage?.DisplayAlert("Not Supported", "Picking video is not supported.", "Okay");
                    return null;
                }
                MediaFile photo = await CrossMedia.Current.PickVideoAsync();
                if (photo == null)
                {
                    return null;
                }
                else
                {
                    return photo;
                }
            }
            else
            {
                var setting = Application.Current?.MainPage?.DisplayAlert("Permissions Denied", "Photos and Storage permissions are required to Pick Video. Please go into Settings and turn on permissions for the app.", "Settings", "Maybe Later");
                if (setting != null)
                {
                    if (await setting)
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Checks Camera and Microphone only; Storage is neither checked nor requested here, unlike
        /// the other three methods.
        /// </summary>
        public async Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
        {
            PermissionStatus cameraStatus = PermissionStatus.Unknown;
            PermissionStatus microphoneStatus = PermissionStatus.Unknown;

            cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            microphoneStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Microphone);

            if (cameraStatus != PermissionStatus.Granted || microphoneStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera, Permission.Microphone);

                if (results.ContainsKey(Permission.Camera) && results.ContainsKey(Permission.Microphone))
                {
                    cameraStatus = results[Permission.Camera];
                    microphoneStatus = results[Permission.Microphone];
                }
            }

            if (cameraStatus == PermissionStatus.Granted && microphoneStatus == PermissionStatus.Granted)
            {
                // Requires a camera and video capture support, mirroring the photo capture check.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakeVideoSupported)
                {
                    Application.Current?.MainPage?.DisplayAlert("Not Supported", "No camera available or taking video is not supported.", "Okay");
                    return null;
                }
                MediaFile video = await CrossMedia.Current.TakeVideoAsync(options);
                if (video == null)
                {
                    return null;
                }
                else
                {
                    return video;
                }
            }
            else
            {
                var setting = Application.Current?.MainPage?.DisplayAlert("Permissions Denied", "Camera and Microphone permissions are required to Take Video. Please go into Settings and turn on permissions for the app.", "Settings", "Maybe Later");
                if (setting != null)
                {
                    if (await setting)
                    {
                        // Runs only after Settings is tapped; the method still returns null below.
                        CrossPermissions.Current.OpenAppSettings();
                    }
                }
            }

            return null;
        }
    }
}
