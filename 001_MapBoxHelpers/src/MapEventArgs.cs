/*
 * Argument types for the Map events. The camera-move and camera-idle events carry no data, the
 * zoom events carry a zoom level, and the click events carry the tapped position or pin.
 */
using System;
using MapBox.Models;

namespace MapBox
{
    public class CameraMoveStartedEventArgs : EventArgs
    {
    }

    public class CameraMovingEventArgs : EventArgs
    {
    }

    public class CameraIdledEventArgs : EventArgs
    {
    }

    /// <summary>
    /// For CameraZoomStarted this is the level before the move; for CameraZooming and
    /// CameraZoomEnded it is the new level.
    /// </summary>
    public class CameraZoomEventArgs : EventArgs
    {
        public CameraZoomEventArgs(double zoom)
        {
            Zoom = zoom;
        }

        public double Zoom { get; }
    }

    public class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public class PinClickedEventArgs : EventArgs
    {
        public PinClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
    }
}
