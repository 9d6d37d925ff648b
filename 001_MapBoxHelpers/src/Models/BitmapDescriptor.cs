namespace MapBox.Models
{
    /// <summary>
    /// A pin image, named by its key in the bitmaps the platform renderer was given at start-up.
    /// </summary>
    public class BitmapDescriptor
    {
        public BitmapDescriptor(string bundleName)
        {
            BundleName = bundleName;
        }

        public string BundleName { get; }
    }
}
