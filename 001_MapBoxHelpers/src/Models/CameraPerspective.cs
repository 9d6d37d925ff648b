namespace MapBox.Models
{
    /// <summary>
    /// Where the camera should go: a center and, optionally, a zoom level (null keeps the current zoom).
    /// </summary>
    public class CameraPerspective
    {
        public CameraPerspective(Position center, double? zoom, bool animated)
        {
            Center = center;
            Zoom = zoom;
            Animated = animated;
        }

        public Position Center { get; }
        public double? Zoom { get; }
        public bool Animated { get; }
    }
}
