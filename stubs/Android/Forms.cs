// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: a headless Android platform for Xamarin.Forms (main-thread queue, timers, animation ticker, screen metrics, kept properties).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly object _subscriber = new object();

        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
            {
                return;
            }
            foreach (var name in activity.GetType().Assembly.GetReferencedAssemblies())
            {
                Assembly.Load(name);
            }
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            // The idiom is always Phone in this stub, whereas Xamarin.Forms picks Tablet when the
            // screen's smallest width is 600 dp or more.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesDeserializer>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            MessagingCenter.Subscribe<Page, AlertArguments>(_subscriber, Page.AlertSignalName, (page, args) => ActivityHost.AddDialog(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(_subscriber, Page.ActionSheetSignalName, (page, args) => ActivityHost.AddDialog(args));
            IsInitialized = true;
        }
    }

    sealed class HeadlessPlatformServices : IPlatformServices
    {
        static readonly HttpClient _http = new HttpClient();

        public bool IsInvokeRequired => !MainLoop.IsMainThread;

        /// <summary>
        /// Always Light in this stub, whereas Xamarin.Forms reads the device's night mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            MainLoop.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new LoopTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        // Android's default text sizes (sp).
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Subtitle:
                    return 16;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            // The name is ignored and Color.Default comes back in this stub, whereas Xamarin.Forms
            // resolves Android's named platform colors.
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await _http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new FolderStorage();
        }

        public void OpenUriAction(Uri uri)
        {
            ActivityHost.OpenUri(uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            MainLoop.StartTimer(interval, callback);
        }

        public void QuitApplication()
        {
            MainLoop.Post(ActivityHost.Quit);
        }

        // Nothing is drawn, so native views measure nothing.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(0, 0));
        }
    }

    // Android's animation ticker: while animations run, a frame every 16 ms on the main loop.
    sealed class LoopTicker : Ticker
    {
        int _run;

        protected override void EnableTimer()
        {
            int run = ++_run;
            MainLoop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (run == _run)
                {
                    SendSignals();
                }
                return run == _run;
            });
        }

        protected override void DisableTimer()
        {
            _run++;
        }
    }

    sealed class HeadlessDeviceInfo : DeviceInfo
    {
        public HeadlessDeviceInfo()
        {
            CurrentOrientation = ActivityHost.IsLandscape ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(ActivityHost.Resources.DisplayMetrics.WidthPixels, ActivityHost.Resources.DisplayMetrics.HeightPixels);

        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);

        public override double ScalingFactor => ActivityHost.Resources.DisplayMetrics.Density;

        internal void ScreenChanged()
        {
            CurrentOrientation = ActivityHost.IsLandscape ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
            OnPropertyChanged(nameof(PixelScreenSize));
            OnPropertyChanged(nameof(ScaledScreenSize));
        }
    }

    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // Empty in this stub, so Device.Styles keys such as TitleStyle and BodyStyle find no
            // style, whereas Xamarin.Forms fills them from Android's text appearances.
            return new ResourceDictionary();
        }
    }

    // Keeps Application.Properties in PropertyStore.forms in the phone's data folder.
    sealed class PropertiesDeserializer : IDeserializer
    {
        static string FilePath => Path.Combine(ActivityHost.DataFolder, "PropertyStore.forms");

        static DataContractSerializer Serializer => new DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = null;
            if (File.Exists(FilePath))
            {
                using (var stream = File.OpenRead(FilePath))
                {
                    properties = (Dictionary<string, object>)Serializer.ReadObject(stream);
                }
            }
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(ActivityHost.DataFolder);
            using (var stream = File.Create(FilePath))
            {
                Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            }
            return Task.CompletedTask;
        }
    }

    // The app's isolated store: files under the phone's data folder.
    sealed class FolderStorage : IIsolatedStorageFile
    {
        static string Full(string path)
        {
            return Path.Combine(ActivityHost.DataFolder, path);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(Directory.Exists(Full(path)));
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            return Task.FromResult(File.Exists(Full(path)));
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return OpenFileAsync(path, mode, access, FileShare.Read);
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
