using System;
using System.Threading.Tasks;
using Android.Locations;
using DorriFen.Driver.DependencyServices;
using DorriFen.Driver.Droid.DependencyServices;
using MapBox.Models;

[assembly: Xamarin.Forms.Dependency(typeof(LocationServices))]
namespace DorriFen.Driver.Droid.DependencyServices
{
    /// <summary>
    /// One instance serves both interfaces. The pending answers are static because MainActivity
    /// completes them: Gtcs with the result of the GPS-enable dialog (request code 1, in
    /// OnActivityResult) and Stcs with the GPS state when the app comes back from Settings (OnResume).
    /// </summary>
    public class LocationServices : ILocation, IOpenAppSettings
    {
        public static TaskCompletionSource<bool> Gtcs;
        public static TaskCompletionSource<bool> Stcs;

        /// <summary>
        /// The last GPS fix. Throws when GPS is off or has no fix yet.
        /// </summary>
        public Task<Position> GetCurrentLocation()
        {
            var manager = (LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService);
            var location = manager.GetLastKnownLocation(LocationManager.GpsProvider);
            if (location == null)
            {
                throw new InvalidOperationException("No GPS fix");
            }
            return Task.FromResult(new Position(location.Latitude, location.Longitude));
        }
    }
}
