using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MapBox.Models;
using Newtonsoft.Json.Linq;
using Plugin.DeviceOrientation.Abstractions;
using Plugin.Media.Abstractions;

namespace DorriFen.Driver
{
    /// <summary>
    /// Receives the replies of RestServices: the parsed body, or a title and message on failure.
    /// </summary>
    public interface IRestConnector
    {
        void ReceiveJSONData(JObject jsonData, int wsType);
        void ReceiveTimeoutError(string title, string error, int wsType);
    }

    /// <summary>
    /// Receives what a file reader read, with the same two calls as IRestConnector.
    /// </summary>
    public interface IFileConnector
    {
        void ReceiveJSONData(JObject jsonData, int wsType);
        void ReceiveTimeoutError(string title, string error, int wsType);
    }

    /// <summary>
    /// RestServices' public API. authHeader has no default here, so a 3-argument GetRequest
    /// binds to the first overload.
    /// </summary>
    public interface IRestService
    {
        void SetDelegate(IRestConnector weakReference);
        Task GetRequest(string url, CancellationToken ct, int wsType, int timeout = 100);
        Task GetRequest(string url, CancellationToken ct, int wsType, string authHeader, int timeout = 100);
        Task PostRequestAsync(string url, string dictionary, CancellationToken ct, int wsType, int timeout = 100);
        Task PutRequestAsync(string url, string dictionary, CancellationToken ct, int wsType, int timeout = 100);
        Task DeleteRequestAsync(string url, CancellationToken ct, int wsType, int timeout = 100);
        Task MultiPartDataContentAsync(string url, string json, Dictionary<string, Stream> streams, CancellationToken ct, HttpMethod restMethod, int wsType, int timeout = 100);
    }

    public interface IFileReader
    {
        void SetDelegate(IFileConnector connector);
    }

    /// <summary>
    /// The phone's current position, or null when it cannot be had.
    /// </summary>
    public interface IXFGeolocator
    {
        Task<GeoLocation> GetCurrentLocation();
    }

    /// <summary>
    /// A position fix (a class, so "no fix" is null; MapBox's Position is a struct).
    /// </summary>
    public class GeoLocation
    {
        public GeoLocation(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
        public double Latitude => Position.Latitude;
        public double Longitude => Position.Longitude;
    }

    public interface IMediaHelper
    {
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickVideoAsync();
        Task<MediaFile> TakeVideoAsync(StoreVideoOptions options);
    }

    public interface INetworkHelper
    {
        bool HasInternet();
        Task<bool> IsHostReachable();
    }

    /// <summary>
    /// Screen orientation lock and change notifications.
    /// </summary>
    public interface IDeviceOrientation
    {
        void SetLockOrientation(DeviceOrientations orientation);
        void UnlockOrientation();
        DeviceOrientations GetCurrentOrientation();
        void SetOrientationChangedDelegate(OrientationChangedEventHandler handler);
        void RemoveOrientationChangedDelegate(OrientationChangedEventHandler handler);
    }
}
