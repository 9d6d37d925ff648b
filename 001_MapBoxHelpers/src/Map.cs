using System;
using System.Collections.ObjectModel;
using MapBox.Models;
using Xamarin.Forms;

namespace MapBox
{
    /// <summary>
    /// The Mapbox map view. The camera (center and zoom) is kept here rather than in the platform
    /// renderer, so moving it works without a drawn map: each move updates CurrentMapCenter and
    /// ZoomLevel and raises the camera events in the order a real map does.
    /// </summary>
    public class Map : View
    {
        public static readonly BindableProperty CurrentMapCenterProperty = BindableProperty.Create(nameof(CurrentMapCenter), typeof(Position), typeof(Map), default(Position), BindingMode.TwoWay);

        static readonly BindablePropertyKey ZoomLevelPropertyKey = BindableProperty.CreateReadOnly(nameof(ZoomLevel), typeof(double), typeof(Map), 0d);
        public static readonly BindableProperty ZoomLevelProperty = ZoomLevelPropertyKey.BindableProperty;

        bool _loadStarted;

        /// <summary>The camera's center; flows out to the binding as the camera moves.</summary>
        public Position CurrentMapCenter
        {
            get { return (Position)GetValue(CurrentMapCenterProperty); }
            set { SetValue(CurrentMapCenterProperty, value); }
        }

        public double ZoomLevel
        {
            get { return (double)GetValue(ZoomLevelProperty); }
            private set { SetValue(ZoomLevelPropertyKey, value); }
        }

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public ObservableCollection<Polyline> Polylines { get; } = new ObservableCollection<Polyline>();

        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Answers whether a position lies on water; a platform renderer with map data sets it.
        /// Without one, every position counts as land.
        /// </summary>
        public Func<Position, bool> LocationOnWaterHandler { get; set; }

        public event EventHandler<EventArgs> MapLoaded;
        public event EventHandler<CameraMoveStartedEventArgs> CameraMoveStarted;
        public event EventHandler<CameraMovingEventArgs> CameraMoving;
        public event EventHandler<CameraIdledEventArgs> CameraIdled;
        public event EventHandler<CameraZoomEventArgs> CameraZoomStarted;
        public event EventHandler<CameraZoomEventArgs> CameraZooming;
        public event EventHandler<CameraZoomEventArgs> CameraZoomEnded;
        public event EventHandler<MapClickedEventArgs> MapClicked;
        public event EventHandler<PinClickedEventArgs> PinClicked;

        /// <summary>
        /// Moves the camera: move started, zoom started (if the zoom changes), moving, zooming and
        /// zoom ended, then idled with the new center and zoom in place.
        /// </summary>
        public void MoveCamera(CameraPerspective camera)
        {
            OnMainThread(() =>
            {
                double zoom = camera.Zoom ?? ZoomLevel;
                bool zooming = !zoom.Equals(ZoomLevel);

                CameraMoveStarted?.Invoke(this, new CameraMoveStartedEventArgs());
                if (zooming)
                {
                    CameraZoomStarted?.Invoke(this, new CameraZoomEventArgs(ZoomLevel));
                }
                CameraMoving?.Invoke(this, new CameraMovingEventArgs());

                CurrentMapCenter = camera.Center;
                ZoomLevel = zoom;

                if (zooming)
                {
                    CameraZooming?.Invoke(this, new CameraZoomEventArgs(zoom));
                    CameraZoomEnded?.Invoke(this, new CameraZoomEventArgs(zoom));
                }
                CameraIdled?.Invoke(this, new CameraIdledEventArgs());
            });
        }

        /// <summary>
        /// Before the map has loaded the camera is simply placed, without events; afterwards it
        /// is an ordinary move.
        /// </summary>
        public void SetInitialCamera(CameraPerspective camera)
        {
            OnMainThread(() =>
            {
                if (IsLoaded)
                {
                    MoveCamera(camera);
                    return;
                }
                CurrentMapCenter = camera.Center;
                ZoomLevel = camera.Zoom ?? ZoomLevel;
            });
        }

        public bool IsLocationOnWater(Position position)
        {
            return LocationOnWaterHandler?.Invoke(position) ?? false;
        }

        /// <summary>A tap on the map at a position (from the platform).</summary>
        public void SendMapClicked(Position position)
        {
            MapClicked?.Invoke(this, new MapClickedEventArgs(position));
        }

        /// <summary>A tap on a pin (from the platform).</summary>
        public void SendPinClicked(Pin pin)
        {
            PinClicked?.Invoke(this, new PinClickedEventArgs(pin));
        }

        /// <summary>
        /// The map loads once it has a binding context, the way a real map finishes loading its
        /// style after the page is set up: queued, so the behaviours have their bindings first.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (_loadStarted || BindingContext == null)
            {
                return;
            }
            _loadStarted = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                IsLoaded = true;
                MapLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        static void OnMainThread(Action action)
        {
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(action);
            }
            else
            {
                action();
            }
        }
    }
}
