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
            if (oldValue is MoveCameraRequest oldRequest)
            {
                oldRequest.MoveCameraRequested -= behavior.OnMoveCameraRequested;
            }
            if (newValue is MoveCameraRequest newRequest)
            {
                newRequest.MoveCameraRequested += behavior.OnMoveCameraRequested;
            }
        }

        void OnMoveCameraRequested(CameraPerspective camera) => AssociatedObject?.MoveCamera(camera);
    }

    public class InitialCameraBehavior : MapBehavior
    {
        public static readonly BindableProperty RequestProperty = BindableProperty.Create(nameof(Request), typeof(InitialCameraRequest), typeof(InitialCameraBehavior), propertyChanged: OnRequestChanged);

        public InitialCameraRequest Request
        {
            get { return (InitialCameraRequest)GetValue(RequestProperty); }
            set { SetValue(RequestProperty, value); }
        }

        static void OnRequestChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (InitialCameraBehavior)bindable;
            if (oldValue is InitialCameraRequest oldRequest)
            {
                oldRequest.MoveCameraRequested -= behavior.OnMoveCameraRequested;
            }
            if (newValue is InitialCameraRequest newRequest)
            {
                newRequest.MoveCameraRequested += behavior.OnMoveCameraRequested;
            }
        }

        void OnMoveCameraRequested(CameraPerspective camera) => AssociatedObject?.SetInitialCamera(camera);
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
                oldRequest.CheckLocationRequested = null;
            }
            if (newValue is LocationIsOnWaterRequest newRequest)
            {
                newRequest.CheckLocationRequested = behavior.OnCheckLocationRequested;
            }
        }

        bool OnCheckLocationRequested(Position position) => AssociatedObject?.IsLocationOnWater(position) ?? false;
    }
}
