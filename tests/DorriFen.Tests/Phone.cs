// Boots the app as the Device does, against the stand-in server started once for the test run.
using System;
using System.IO;
using System.Linq;
using Android.App;
using DorriFen.Device;
using DorriFen.Server;
using Microsoft.AspNetCore.Builder;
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

        public void Dispose()
        {
            if (ActivityHost.IsRunning)
            {
                ActivityHost.Quit();
            }
        }
    }
}
