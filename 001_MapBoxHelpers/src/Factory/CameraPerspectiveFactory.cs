using MapBox.Models;

namespace MapBox.Factory
{
    public static class CameraPerspectiveFactory
    {
        /// <summary>Jumps to the center at the given zoom level.</summary>
        public static CameraPerspective FromCenterAndZoomLevel(Position center, double zoom) => new CameraPerspective(center, zoom, false);

        /// <summary>Moves to the center and keeps the current zoom level.</summary>
        public static CameraPerspective FromCoordinates(Position center, bool animated) => new CameraPerspective(center, null, animated);
    }
}
