using System;
using MapBox.Models;

namespace DorriFen.Driver.Behaviors
{
    /// <summary>
    /// Lets a view model move the map's camera: the bound MoveCameraBehavior carries the request
    /// to the map. With no map bound the request is dropped.
    /// </summary>
    public class MoveCameraRequest
    {
        internal event Action<CameraPerspective> MoveCameraRequested;

        public void MoveCamera(CameraPerspective camera) => MoveCameraRequested?.Invoke(camera);
    }

    /// <summary>
    /// Places the camera where the map should start (see Map.SetInitialCamera), through
    /// InitialCameraBehavior.
    /// </summary>
    public class InitialCameraRequest : MoveCameraRequest
    {
    }

    /// <summary>
    /// Asks the bound map whether a position lies on water; false when no map is bound.
    /// </summary>
    public class LocationIsOnWaterRequest
    {
        internal Func<Position, bool> CheckLocationRequested;

        public bool CheckLocation(Position position) => CheckLocationRequested?.Invoke(position) ?? false;
    }
}
