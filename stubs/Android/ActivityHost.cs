// Stand-in for the Android system around the app (activity manager, sensors, GPS, dialogs): the host API the Device and the tests drive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Locations;
using Android.Views.InputMethods;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
    public static class ActivityHost
    {
        static readonly List<Activity> _stack = new List<Activity>();
        static readonly Queue<Intent> _pending = new Queue<Intent>();
        static readonly List<object> _dialogs = new List<object>();
        static readonly List<string> _toasts = new List<string>();
        static readonly List<System.Uri> _openedUris = new List<System.Uri>();
        static bool _phoneLandscape;
        static bool _orientationHooked;

        public static Resources Resources { get; } = new Resources();
        public static LocationManager LocationManager { get; } = new LocationManager();
        public static InputMethodManager InputMethodManager { get; } = new InputMethodManager();

        // The phone's data folder (kept Application.Properties and the app's isolated store).
        public static string DataFolder { get; private set; } = Path.Combine(Path.GetTempPath(), "dorrifen-phone");

        // The activity in front, or null when the app is not running.
        public static Activity Current => _stack.LastOrDefault();
        public static IReadOnlyList<Activity> Activities => _stack;
        public static bool IsRunning => _stack.Count > 0;

        // Open alerts (AlertArguments) and action sheets (ActionSheetArguments), oldest first; the last is on top.
        public static IReadOnlyList<object> Dialogs => _dialogs;
        public static IReadOnlyList<string> Toasts => _toasts;
        public static IReadOnlyList<System.Uri> OpenedUris => _openedUris;

        public static bool IsLandscape => Resources.Configuration.Orientation == Orientation.Landscape;

        public static void SetDataFolder(string path)
        {
            DataFolder = Path.GetFullPath(path);
        }

        public static void SetGps(double latitude, double longitude)
        {
            LocationManager.Gps = new Location { Provider = LocationManager.GpsProvider, Latitude = latitude, Longitude = longitude, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
        }

        public static void SetGpsEnabled(bool enabled)
        {
            LocationManager.GpsEnabled = enabled;
        }

        // Starts the app as the launcher does: the activity is created, started and resumed, then any activity it starts.
        // The calling thread becomes the main thread; ready main-loop work runs before this returns.
        public static Activity Launch(Type activityType)
        {
            MainLoop.Attach();
            if (Application.Context == null)
            {
                Application.Context = new Application();
            }
            HookOrientation();
            Open(activityType, null);
            ProcessPending();
            MainLoop.RunPending();
            return Current;
        }

        // The hardware back button: an open dialog is cancelled, otherwise the activity in front handles it.
        public static void BackPressed()
        {
            MainLoop.Attach();
            if (_dialogs.Count > 0)
            {
                var top = _dialogs[_dialogs.Count - 1];
                AnswerAlert(top is AlertArguments alert ? alert.Cancel : ((ActionSheetArguments)top).Cancel);
            }
            else
            {
                Current?.OnBackPressed();
            }
            MainLoop.RunPending();
        }

        // Taps a button of the dialog on top: Accept/Cancel of an alert, or a button (Cancel, Destruction included) of an action sheet.
        public static void AnswerAlert(string buttonText)
        {
            if (_dialogs.Count == 0)
            {
                throw new InvalidOperationException("No alert is open");
            }
            var top = _dialogs[_dialogs.Count - 1];
            if (top is AlertArguments alert)
            {
                if (buttonText != alert.Accept && buttonText != alert.Cancel)
                {
                    throw new ArgumentException("The alert has no button " + buttonText);
                }
                _dialogs.Remove(top);
                alert.SetResult(buttonText == alert.Accept && alert.Accept != null);
            }
            else
            {
                var sheet = (ActionSheetArguments)top;
                if (buttonText != sheet.Cancel && buttonText != sheet.Destruction && !sheet.Buttons.Contains(buttonText))
                {
                    throw new ArgumentException("The action sheet has no button " + buttonText);
                }
                _dialogs.Remove(top);
                sheet.SetResult(buttonText);
            }
            MainLoop.RunPending();
        }

        // Turns the phone. The screen follows unless the activity or the app locked its orientation.
        public static void Rotate(bool landscape)
        {
            MainLoop.Attach();
            _phoneLandscape = landscape;
            CrossDeviceOrientation.Current.NotifyOrientationChanged(landscape ? DeviceOrientations.Landscape : DeviceOrientations.Portrait);
            UpdateScreenOrientation();
            MainLoop.RunPending();
        }

        // Hands a result to the activity in front, as when a system dialog it started closes (e.g. request code 1 = the GPS dialog).
        public static void SendActivityResult(int requestCode, Result resultCode)
        {
            MainLoop.Attach();
            // The result reaches the activity while it is already resumed, and its data is always
            // null. On Android, OnActivityResult runs just before the returning activity resumes.
            Current?.PerformActivityResult(requestCode, resultCode, null);
            MainLoop.RunPending();
        }

        // Closes the app: every activity is paused, stopped and destroyed (the app sleeps), and the process's queue and animation ticker end.
        public static void Quit()
        {
            MainLoop.Attach();
            MainLoop.RunPending();
            while (_stack.Count > 0)
            {
                var activity = _stack[_stack.Count - 1];
                _stack.RemoveAt(_stack.Count - 1);
                Close(activity);
            }
            MainLoop.RunPending();
            HeadlessPlatform.Detach();
            _dialogs.Clear();
            MainLoop.Clear();
            Ticker.SetDefault(null);
            Xamarin.Forms.Application.ClearCurrent();
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            return HeadlessPlatform.GetRenderer(element);
        }

        internal static void StartActivity(Intent intent)
        {
            _pending.Enqueue(intent);
            MainLoop.Post(ProcessPending);
        }

        internal static void Finish(Activity activity)
        {
            MainLoop.Post(() =>
            {
                if (!_stack.Contains(activity))
                {
                    return;
                }
                bool wasTop = activity == Current;
                _stack.Remove(activity);
                Close(activity);
                // The activity below gets only OnStart and OnResume, after the finished one is
                // fully destroyed. Android first calls OnRestart, which this stub lacks. It also
                // resumes the activity below before it stops and destroys the finished one.
                if (wasTop && Current != null)
                {
                    Current.Perform(Activity.LifeState.Started);
                    Current.Perform(Activity.LifeState.Resumed);
                }
            });
        }

        internal static void AddDialog(object dialog)
        {
            _dialogs.Add(dialog);
        }

        internal static void ShowToast(string text)
        {
            _toasts.Add(text);
        }

        internal static void OpenUri(System.Uri uri)
        {
            _openedUris.Add(uri);
        }

        // Applies the screen orientation: the activity's request, else the app's lock (orientation plugin), else the phone's.
        internal static void UpdateScreenOrientation()
        {
            bool landscape = _phoneLandscape;
            var locked = CrossDeviceOrientation.Current.LockedOrientation;
            if (locked != null)
            {
                landscape = locked == DeviceOrientations.Landscape || locked == DeviceOrientations.LandscapeFlipped;
            }
            var requested = Current?.RequestedOrientation ?? ScreenOrientation.Unspecified;
            if (requested != ScreenOrientation.Unspecified)
            {
                landscape = requested == ScreenOrientation.Landscape;
            }
            if (landscape == IsLandscape)
            {
                return;
            }
            var metrics = Resources.DisplayMetrics;
            (metrics.WidthPixels, metrics.HeightPixels) = (metrics.HeightPixels, metrics.WidthPixels);
            Resources.Configuration.Orientation = landscape ? Orientation.Landscape : Orientation.Portrait;
            HeadlessPlatform.ScreenChanged();
            // Every activity gets OnConfigurationChanged and keeps running, whatever its
            // ConfigurationChanges say; on Android, an activity that does not declare orientation
            // and screen-size changes is destroyed and created again instead.
            foreach (var activity in _stack.ToArray())
            {
                activity.OnConfigurationChanged(new Configuration { Orientation = Resources.Configuration.Orientation });
            }
        }

        static void HookOrientation()
        {
            if (!_orientationHooked)
            {
                _orientationHooked = true;
                CrossDeviceOrientation.Current.OrientationChanged += (s, e) => MainLoop.Post(UpdateScreenOrientation);
            }
        }

        static void Open(Type type, Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.Perform(Activity.LifeState.Created);
            if (activity.IsFinishing)
            {
                activity.Perform(Activity.LifeState.Destroyed);
                return;
            }
            activity.Perform(Activity.LifeState.Started);
            activity.Perform(Activity.LifeState.Resumed);
            _stack.Add(activity);
        }

        static void ProcessPending()
        {
            while (_pending.Count > 0)
            {
                var intent = _pending.Dequeue();
                var previous = Current;
                if (previous != null && previous.State == Activity.LifeState.Resumed)
                {
                    previous.Perform(Activity.LifeState.Paused);
                }
                Open(intent.ComponentType, intent);
                if (previous != null)
                {
                    if (previous.IsFinishing || previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    {
                        _stack.Remove(previous);
                        Close(previous);
                    }
                    else
                    {
                        previous.Perform(Activity.LifeState.Stopped);
                    }
                }
            }
        }

        static void Close(Activity activity)
        {
            if (activity.State == Activity.LifeState.Resumed)
            {
                activity.Perform(Activity.LifeState.Paused);
            }
            if (activity.State == Activity.LifeState.Paused)
            {
                activity.Perform(Activity.LifeState.Stopped);
            }
            if (activity.State != Activity.LifeState.Destroyed)
            {
                activity.Perform(Activity.LifeState.Destroyed);
            }
        }
    }
}
