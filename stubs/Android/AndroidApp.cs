// Stand-in for Android's application layer (Mono.Android: Android.App, Content, OS, Runtime, Util, Locations), written from the Android head's calls.
using System;
using System.IO;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Locations;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public static class Build
    {
        public static class VERSION
        {
            // Android 9 (API 28), a phone of the Support-library generation.
            public static string Sdk => "28";
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public float Density { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    // Reads the package from Properties/AndroidManifest.xml, which the head copies next to its assembly.
    public class PackageManager
    {
        static PackageInfo _info;

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var info = Installed;
            if (info.PackageName != packageName)
            {
                // An unknown package name throws InvalidOperationException here, where Android
                // throws PackageManager.NameNotFoundException. The flags are ignored.
                throw new InvalidOperationException("Package not installed: " + packageName);
            }
            return info;
        }

        internal static PackageInfo Installed
        {
            get
            {
                if (_info == null)
                {
                    XNamespace android = "http://schemas.android.com/apk/res/android";
                    var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;
                    _info = new PackageInfo
                    {
                        PackageName = (string)manifest.Attribute("package"),
                        VersionName = (string)manifest.Attribute(android + "versionName"),
                        VersionCode = (int)manifest.Attribute(android + "versionCode")
                    };
                }
                return _info;
            }
        }
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
        Square = 3
    }

    public class Configuration
    {
        public Orientation Orientation { get; set; }
    }

    // The phone's resources: a 1080x1920 px screen at density 3 with a 72 px status bar.
    public class Resources
    {
        const int StatusBarHeightId = 0x01050000;

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { Density = 3, WidthPixels = 1080, HeightPixels = 1920 };

        public Configuration Configuration { get; } = new Configuration { Orientation = Orientation.Portrait };

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // Only the status bar height is known. Every other name gives 0, as Android gives for
            // a resource it cannot find.
            return name == "status_bar_height" && defType == "dimen" && defPackage == "android" ? StatusBarHeightId : 0;
        }

        public int GetDimensionPixelSize(int id)
        {
            if (id != StatusBarHeightId)
            {
                // For an unknown id this stub throws ArgumentException, where Android throws
                // Resources.NotFoundException. The status bar is a fixed 72 px.
                throw new ArgumentException("Resource not found: 0x" + id.ToString("x8"));
            }
            return 72;
        }
    }
}

namespace Android.Content
{
    public abstract class Context
    {
        public const string InputMethodService = "input_method";
        public const string LocationService = "location";

        public Resources Resources => Android.App.ActivityHost.Resources;

        public string PackageName => PackageManager.Installed.PackageName;

        public PackageManager PackageManager { get; } = new PackageManager();

        public object GetSystemService(string name)
        {
            switch (name)
            {
                case LocationService:
                    return Android.App.ActivityHost.LocationManager;
                case InputMethodService:
                    return Android.App.ActivityHost.InputMethodManager;
                default:
                    // Every other service name gives null here, including names for which Android
                    // does provide a service.
                    return null;
            }
        }

        public virtual void StartActivity(Intent intent)
        {
            Android.App.ActivityHost.StartActivity(intent);
        }
    }

    public class Intent
    {
        public Intent(Context packageContext, Type type)
        {
            // The package context is ignored; only the activity type is kept.
            ComponentType = type;
        }

        public Type ComponentType { get; }
    }
}

namespace Android.Locations
{
    public class Location
    {
        public string Provider { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public long Time { get; set; }
    }

    // The phone's location service: GPS is on and reports the position the host sets.
    public class LocationManager
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        internal bool GpsEnabled { get; set; } = true;
        internal Location Gps { get; set; }

        public bool IsProviderEnabled(string provider)
        {
            // The network provider always reports disabled here, whereas Android reports its real
            // state.
            return provider == GpsProvider && GpsEnabled;
        }

        public Location GetLastKnownLocation(string provider)
        {
            return IsProviderEnabled(provider) ? Gps : null;
        }
    }
}

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; internal set; }
    }

    public class Activity : Context
    {
        internal enum LifeState { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

        ScreenOrientation _requestedOrientation = ScreenOrientation.Unspecified;

        internal LifeState State { get; set; }

        public Intent Intent { get; internal set; }

        public Window Window { get; } = new Window();

        public bool IsFinishing { get; private set; }

        public ScreenOrientation RequestedOrientation
        {
            get => _requestedOrientation;
            set
            {
                _requestedOrientation = value;
                ActivityHost.UpdateScreenOrientation();
            }
        }

        public void Finish()
        {
            if (!IsFinishing)
            {
                IsFinishing = true;
                ActivityHost.Finish(this);
            }
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        internal void Perform(LifeState state)
        {
            State = state;
            switch (state)
            {
                case LifeState.Created:
                    // OnCreate always receives a null bundle, because ActivityHost never recreates
                    // an activity.
                    OnCreate(null);
                    break;
                case LifeState.Started:
                    OnStart();
                    break;
                case LifeState.Resumed:
                    OnResume();
                    break;
                case LifeState.Paused:
                    OnPause();
                    break;
                case LifeState.Stopped:
                    OnStop();
                    break;
                case LifeState.Destroyed:
                    OnDestroy();
                    break;
            }
        }

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }
    }
}
