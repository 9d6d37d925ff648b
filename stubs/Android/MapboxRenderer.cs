// Stand-in for the Mapbox Android map renderer (written from this app's calls): keeps what Init is given, draws nothing.
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;

namespace MapBox.Android
{
    public class MapboxRenderer
    {
        public static Context Context { get; private set; }
        public static Bundle Bundle { get; private set; }
        public static string AccessToken { get; private set; }
        /// <summary>Pin images by the names BitmapDescriptorFactory.FromBundle uses.</summary>
        public static IReadOnlyDictionary<string, Bitmap> Bitmaps { get; private set; } = new Dictionary<string, Bitmap>();

        public static void Init(Context context, Bundle bundle, string accessToken, Dictionary<string, Bitmap> bitmaps)
        {
            Context = context;
            Bundle = bundle;
            AccessToken = accessToken;
            Bitmaps = bitmaps;
        }
    }
}
