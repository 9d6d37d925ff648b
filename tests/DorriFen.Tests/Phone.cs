// Boots the app as the Device does, against the stand-in server started once for the test run.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Android.App;
using DorriFen.Device;
using DorriFen.Driver;
using DorriFen.Driver.Views;
using DorriFen.Server;
using Microsoft.AspNetCore.Builder;
using Plugin.DeviceOrientation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorriFen.Tests
{
    public sealed class Phone : IDisposable
    {
        public static readonly WebApplication Server;

        public readonly string DataFolder;

        static Phone()
        {
            Server = Rest.Start("http://127.0.0.1:0");
            var url = Server.Urls.First();
            Environment.SetEnvironmentVariable("DORRIFEN_URL", url);
            Environment.SetEnvironmentVariable("DORRIFEN_OSM_URL", url);
            Environment.SetEnvironmentVariable("DORRIFEN_FAYE_URL", url.Replace("http", "ws") + "/faye");
        }

        public Phone(string dataFolder = null)
        {
            DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("phone").FullName;
            Program.Start(DataFolder);
        }

        public string Do(string command) => Program.Do(command);

        /// <summary>Signs in a seeded driver (the first by default) with this password; returns the screen once the map or an alert shows.</summary>
        public string SignIn(string password, string phoneNumber = "09171234567")
        {
            Do("type phoneNumberEntry " + phoneNumber);
            Do("type passwordEntry " + password);
            Do("tap SIGN IN");
            MainLoop.RunUntil(() => Screen.TopPage is GetAddressPage || ActivityHost.Dialogs.Count > 0, TimeSpan.FromSeconds(10));
            return Do("screen");
        }

        /// <summary>Runs the action with the app's host pointed at a port where nothing listens.</summary>
        public static void ServerUnreachable(Action action)
        {
            var root = Constants.ROOT;
            var stopped = new TcpListener(IPAddress.Loopback, 0);
            stopped.Start();
            Constants.ROOT = "http://127.0.0.1:" + ((IPEndPoint)stopped.LocalEndpoint).Port;
            stopped.Stop();
            try
            {
                action();
            }
            finally
            {
                Constants.ROOT = root;
            }
        }

        public void Dispose()
        {
            if (ActivityHost.IsRunning)
            {
                ActivityHost.Quit();
            }
            // The process ends with the app: the next boot starts with no orientation listeners or
            // lock, on a phone held upright.
            typeof(CrossDeviceOrientation).GetField("OrientationChanged", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(CrossDeviceOrientation.Current, null);
            CrossDeviceOrientation.Current.UnlockOrientation();
            ActivityHost.Rotate(false);
        }
    }
}
