/*
 * Connects request objects held by a view model to the map. MoveCameraBehavior subscribes to its
 * bound MoveCameraRequest's event and forwards each camera to Map.MoveCamera.
 * InitialCameraBehavior reuses that wiring but calls SetInitialCamera. LocationIsOnWaterBehavior
 * instead installs a callback on its LocationIsOnWaterRequest, so that CheckLocation answers
 * through Map.IsLocationOnWater.
 */
using MapBox;
using MapBox.Models;
using Xamarin.Forms;

namespace DorriFen.Driver.Behaviors
{
    public class MoveCameraBehavior : MapBehavior
    {
        public static readonly BindableProperty RequestProperty = BindableProperty.Create(nameof(Request), typeof(MoveCameraRequest), typeof(MoveCameraBehavior), propertyChanged: OnRequestChanged);

        public MoveCameraRequest Request
        {
            get { return (MoveCameraRequest)GetValue(RequestProperty); }
            set { SetValue(RequestProperty, value); }
        }

        static void OnRequestChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (MoveCameraBehavior)bindable;
            // Unhooking the replaced request stops it from moving this map.
            if (oldValue is MoveCameraRequest oldRequest)
            {
                oldRequest.MoveCameraRequested -= behavior.OnMoveCameraRequested;
            }
            if (newValue is MoveCameraRequest newRequest)
            {
                newRequest.MoveCameraRequested += behavior.OnMoveCameraRequested;
            }
        }

        /// <summary>
        /// When the behaviour is detached, AssociatedObject is null and the request is dropped.
        /// </summary>
        protected virtual void OnMoveCameraRequested(CameraPerspective camera) => AssociatedObject?.MoveCamera(camera);
    }

    /// <summary>
    /// Carries an InitialCameraRequest to the map: the camera is placed where the map starts.
    /// </summary>
    public class InitialCameraBehavior : MoveCameraBehavior
    {
        /// <summary>
        /// Before MapLoaded this places the camera without events; afterwards it acts as an
        /// ordinary MoveCamera.
        /// </summary>
        protected override void OnMoveCameraRequested(CameraPerspective camera) => AssociatedObject?.SetInitialCamera(camera);
    }

    public class LocationIsOnWaterBehavior : MapBehavior
    {
        public static readonly BindableProperty RequestProperty = BindableProperty.Create(nameof(Request), typeof(LocationIsOnWaterRequest), typeof(LocationIsOnWaterBehavior), propertyChanged: OnRequestChanged);

        public LocationIsOnWaterRequest Request
        {
            get { return (LocationIsOnWaterRequest)GetValue(RequestProperty); }
            set { SetValue(RequestProperty, value); }
        }

        static void OnRequestChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (LocationIsOnWaterBehavior)bindable;
            if (oldValue is LocationIsOnWaterRequest oldRequest)
            {
                // With the callback cleared, the old request's CheckLocation answers false.
                oldRequest.CheckLocationRequested = null;
            }
            if (newValue is LocationIsOnWaterRequest newRequest)
            {
                // This is an assignment, not a subscription, so a request holds one callback and
                // the behaviour bound last answers.
                newRequest.CheckLocationRequested = behavior.OnCheckLocationRequested;
            }
        }

        /// <summary>
        /// Returns false when detached, and Map itself returns false when no LocationOnWaterHandler
        /// is set.
        /// </summary>
        bool OnCheckLocationRequested(Position position) => AssociatedObject?.IsLocationOnWater(position) ?? false;
    }
}
