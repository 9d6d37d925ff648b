/*
 * Nine behaviours, one for each Map event, each passing that event's args to its bound Command
 * through the shared Forward handler. Attach subscribes when the behaviour joins the map. Detach
 * unsubscribes before the map reference is cleared, so a removed behaviour no longer runs its
 * command. Forward runs Command.CanExecute on the event args before Command.Execute.
 */
using MapBox;

namespace DorriFen.Driver.Behaviors
{
    /// <summary>
    /// MapLoaded fires once per map, queued after the map first gets a binding context; its args
    /// are EventArgs.Empty.
    /// </summary>
    public class MapLoadedToCommandBehavior : MapEventToCommandBehavior
    {
        protected override void Attach(Map map) => map.MapLoaded += Forward;
        protected override void Detach(Map map) => map.MapLoaded -= Forward;
    }

    /// <summary>
    /// SetInitialCamera does not raise this before the map has loaded, because it only places the
    /// camera.
    /// </summary>
    public class CameraMoveStartedToCommandBehavior : MapEventToCommandBehavior
    {
        protected override void Attach(Map map) => map.CameraMoveStarted += Forward;
        protected override void Detach(Map map) => map.CameraMoveStarted -= Forward;
    }

    public class CameraMovingToCommandBehavior : MapEventToCommandBehavior
    {
        protected override void Attach(Map map) => map.CameraMoving += Forward;
        protected override void Detach(Map map) => map.CameraMoving -= Forward;
    }

    /// <summary>
    /// Idled is raised last in each MoveCamera, after CurrentMapCenter and ZoomLevel are set, so
    /// the command sees the new camera.
    /// </summary>
    public class CameraIdledToCommandBehavior : MapEventToCommandBehavior
    {
        protected override void Attach(Map map) => map.CameraIdled += Forward;
        protected override void Detach(Map map) => map.CameraIdled -= Forward;
    }

    /// <summary>
    /// MoveCamera raises the zoom events only when the zoom level changes, so a pan with the same
    /// zoom never runs these commands.
    /// </summary>
    public class CameraZoomStartedToCommandBehavior : MapEventToCommandBehavior
    {
        protected override void Attach(Map map) => map.CameraZoomStarted += Forward;
        protected override void Detach(Map map) => map.CameraZoomStarted -= Forward;
    }

    public class CameraZoomingToCommandBehavior : MapEventToCommandBehavior
    {
        protected override void Attach(Map map) => map.CameraZooming += Forward;
        protected override void Detach(Map map) => map.CameraZooming -= Forward;
    }

    public class CameraZoomEndedToCommandBehavior : MapEventToCommandBehavior
    {
        protected override void Attach(Map map) => map.CameraZoomEnded += Forward;
        protected override void Detach(Map map) => map.CameraZoomEnded -= Forward;
    }

    /// <summary>
    /// The platform raises these through SendMapClicked and SendPinClicked; the args carry the
    /// Position or the Pin.
    /// </summary>
    public class MapClickedToCommandBehavior : MapEventToCommandBehavior
    {
        protected override void Attach(Map map) => map.MapClicked += Forward;
        protected override void Detach(Map map) => map.MapClicked -= Forward;
    }

    public class PinClickedToCommandBehavior : MapEventToCommandBehavior
    {
        protected override void Attach(Map map) => map.PinClicked += Forward;
        protected override void Detach(Map map) => map.PinClicked -= Forward;
    }
}
