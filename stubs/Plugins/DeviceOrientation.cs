// Stand-in for Plugin.DeviceOrientation (written from this app's calls): the screen turns with the phone unless the app locks it.
using System;
using Plugin.DeviceOrientation.Abstractions;

namespace Plugin.DeviceOrientation.Abstractions
{
    public enum DeviceOrientations
    {
        Undefined,
        Landscape,
        Portrait,
        LandscapeFlipped,
        PortraitFlipped
    }

    public delegate void OrientationChangedEventHandler(object sender, OrientationChangedEventArgs e);

    public class OrientationChangedEventArgs : EventArgs
    {
        public DeviceOrientations Orientation { get; set; }
    }
}

namespace Plugin.DeviceOrientation
{
    public class CrossDeviceOrientation
    {
        private DeviceOrientations _phoneOrientation = DeviceOrientations.Portrait;

        public static CrossDeviceOrientation Current { get; } = new CrossDeviceOrientation();

        // Orientation of the screen as the app sees it.
        public DeviceOrientations CurrentOrientation { get; private set; } = DeviceOrientations.Portrait;

        // The orientation the app locked the screen to, or null when the screen follows the phone.
        public DeviceOrientations? LockedOrientation { get; private set; }

        public event OrientationChangedEventHandler OrientationChanged;

        public void LockOrientation(DeviceOrientations orientation)
        {
            LockedOrientation = orientation;
            SetScreen(orientation);
        }

        public void UnlockOrientation()
        {
            LockedOrientation = null;
            SetScreen(_phoneOrientation);
        }

        // Called by the phone when it is turned; the screen follows unless it is locked.
        public void NotifyOrientationChanged(DeviceOrientations orientation)
        {
            _phoneOrientation = orientation;
            if (LockedOrientation == null)
                SetScreen(orientation);
        }

        private void SetScreen(DeviceOrientations orientation)
        {
            if (orientation == CurrentOrientation)
                return;
            CurrentOrientation = orientation;
            OrientationChanged?.Invoke(this, new OrientationChangedEventArgs { Orientation = orientation });
        }
    }
}
