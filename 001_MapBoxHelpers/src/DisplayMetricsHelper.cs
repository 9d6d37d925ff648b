/*
 * Reads the platform's display metrics once through a Xamarin.Forms dependency service and exposes
 * them from a single, lazily created instance.
 */
using Xamarin.Forms;

namespace MapBox.Helpers
{
    public class DisplayMetricsHelper
    {
        static DisplayMetricsHelper _Instance;
        public static DisplayMetricsHelper Instance
        {
            get
            {
                // The first access builds the instance, so the metrics are captured at that moment
                // and never refreshed.
                if (_Instance == null)
                {
                    _Instance = new DisplayMetricsHelper();
                }

                return _Instance;
            }
        }

        public double NativeScale { get; }
        public double ScreenWidth { get; }
        public double ScreenHeight { get; }
        public double ScreenScale { get; }

        private DisplayMetricsHelper()
        {
            var metrics = DependencyService.Get<Abstractions.IDisplayMetrics>();
            NativeScale = metrics.GetNativeScale();
            ScreenWidth = metrics.GetWidth();
            ScreenHeight = metrics.GetHeight();
            // Ratio of the width to 320 units; for example, a width of 640 gives 2.0.
            ScreenScale = ScreenWidth / 320d;
        }
    }
}
