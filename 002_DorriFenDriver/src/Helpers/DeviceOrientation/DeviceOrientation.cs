using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;

namespace DorriFen.Driver.Helpers.DeviceOrientation
{
    /// <summary>
    /// The app's orientation helper over the DeviceOrientation plugin.
    /// </summary>
    public class DeviceOrientation : IDeviceOrientation
    {
        public void SetLockOrientation(DeviceOrientations orientation)
        {
            CrossDeviceOrientation.Current.LockOrientation(orientation);
        }

        public void UnlockOrientation()
        {
            CrossDeviceOrientation.Current.UnlockOrientation();
        }

        public DeviceOrientations GetCurrentOrientation()
        {
            return CrossDeviceOrientation.Current.CurrentOrientation;
        }

        public void SetOrientationChangedDelegate(OrientationChangedEventHandler handler)
        {
            // Removed first, so setting the same handler twice does not call it twice.
            CrossDeviceOrientation.Current.OrientationChanged -= handler;
            CrossDeviceOrientation.Current.OrientationChanged += handler;
        }

        public void RemoveOrientationChangedDelegate(OrientationChangedEventHandler handler)
        {
            CrossDeviceOrientation.Current.OrientationChanged -= handler;
        }
    }
}
