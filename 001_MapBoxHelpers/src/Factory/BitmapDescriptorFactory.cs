using MapBox.Models;

namespace MapBox.Factory
{
    public static class BitmapDescriptorFactory
    {
        /// <summary>
        /// An image from the bitmaps given to the platform renderer, by key (e.g. "DriverPin").
        /// </summary>
        public static BitmapDescriptor FromBundle(string name) => new BitmapDescriptor(name);
    }
}
