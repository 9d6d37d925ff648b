using System.Threading.Tasks;

namespace DorriFen.Driver.DependencyServices
{
    /// <summary>
    /// Status bar style; the platform handles 0 (dark) and 1 (light).
    /// </summary>
    public interface IStatusStyle
    {
        void SetStatusStyle(int status);
    }

    public enum StatusMode
    {
        Dark = 0,
        Light = 1
    }

    public enum StatusStyle
    {
        Dark = 0,
        Light = 1
    }

    public interface IAppVersion
    {
        string GetVersion();
        string GetBuild();
    }

    /// <summary>
    /// 0 stops the sound; 1 and 2 play the notification sounds.
    /// </summary>
    public interface IPlaySystemSound
    {
        void PlaySystemSound(int type);
    }

    public enum ScreenOrientation
    {
        Landscape,
        Portrait
    }

    public interface IOrientationService
    {
        void ChangeOrientation(ScreenOrientation orientation);
    }

    public interface IToastServices
    {
        void DisplayToast(string text);
    }

    /// <summary>
    /// The phone's current GPS position, or null when none is known.
    /// </summary>
    public interface ILocation
    {
        Task<MapBox.Models.Position> GetCurrentLocation();
    }

    public interface IOpenAppSettings
    {
    }
}
