using System;
using System.Threading.Tasks;
using DorriFen.Driver.DependencyServices;
using MapBox.Models;
using Xamarin.Forms;

namespace DorriFen.Driver
{
    /// <summary>
    /// The phone's position, read from the platform's ILocation. A new position is stored in
    /// DataClass.position, whose change handler invokes UpdatePosition for the signed-in driver.
    /// While listening, the position is polled every few seconds.
    /// </summary>
    public class Geolocator : IXFGeolocator
    {
        static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(3);

        static Geolocator _instance;
        public static Geolocator instance => _instance ?? (_instance = new Geolocator());

        public EventHandler<Position> UpdatePosition;

        bool _isListening;

        public Geolocator()
        {
            if (_instance == null)
                _instance = this;
        }

        public async Task<GeoLocation> GetCurrentLocation()
        {
            ILocation location = DependencyService.Get<ILocation>();
            if (location == null)
                return null;
            Position position;
            try
            {
                position = await location.GetCurrentLocation();
            }
            catch (Exception ex)
            {
                App.Log("No location: " + ex.Message);
                return null;
            }
            if (Device.IsInvokeRequired)
                Device.BeginInvokeOnMainThread(() => Store(position));
            else
                Store(position);
            return new GeoLocation(position);
        }

        public Task StartListening()
        {
            if (!_isListening)
            {
                _isListening = true;
                Device.StartTimer(PollInterval, () =>
                {
                    Poll();
                    return _isListening;
                });
            }
            return Task.CompletedTask;
        }

        async void Poll()
        {
            try
            {
                await GetCurrentLocation();
            }
            catch (Exception ex)
            {
                App.Log("Location poll failed: " + ex.Message);
            }
        }

        static void Store(Position position)
        {
            Position last = DataClass.GetInstance.position;
            if (last.Latitude != position.Latitude || last.Longitude != position.Longitude)
                DataClass.GetInstance.position = position;
        }
    }
}
