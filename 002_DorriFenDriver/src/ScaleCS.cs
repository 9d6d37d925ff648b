using Xamarin.Forms;

namespace DorriFen.Driver
{
    /// <summary>
    /// Scales design sizes to the screen. The layouts are drawn for a 320 x 568 dp screen (the
    /// columns of a full-width row add up to 320, as DisplayMetricsHelper's ScreenWidth / 320), so
    /// widths and fonts scale by App.ScreenWidth / 320 and heights by App.ScreenHeight / 568.
    /// In the extension forms the receiver is the Android value and the argument the value for
    /// other platforms (the Scale* markup extensions pass Android ?? Value, Value).
    /// </summary>
    public static class ScaleCS
    {
        public const double DesignWidth = 320;
        public const double DesignHeight = 568;

        public static double WidthFactor => App.ScreenWidth > 0 ? App.ScreenWidth / DesignWidth : 1;
        public static double HeightFactor => App.ScreenHeight > 0 ? App.ScreenHeight / DesignHeight : 1;

        static bool IsAndroid => Device.RuntimePlatform == Device.Android;

        static double Pick(double android, double? value) => IsAndroid || value == null ? android : value.Value;

        public static double ScaleWidth(this double v, double? value = null) => Pick(v, value) * WidthFactor;
        public static double ScaleHeight(this double v, double? value = null) => Pick(v, value) * HeightFactor;
        public static double ScaleFont(this double v, double? value = null) => Pick(v, value) * WidthFactor;

        public static double ScaleWidth(this float v, float? value = null) => ScaleWidth((double)v, value);
        public static double ScaleHeight(this float v, float? value = null) => ScaleHeight((double)v, value);

        public static double ScaleWidth(this int v, int? value = null) => ScaleWidth((double)v, value);
        public static double ScaleHeight(this int v, int? value = null) => ScaleHeight((double)v, value);

        public static CornerRadius ScaleCornerRadius(CornerRadius android, CornerRadius value)
        {
            var r = IsAndroid ? android : value;
            return new CornerRadius(ScaleHeight(r.TopLeft), ScaleHeight(r.TopRight), ScaleHeight(r.BottomLeft), ScaleHeight(r.BottomRight));
        }

        /// <summary>Left and right scale by width, top and bottom by height.</summary>
        public static Thickness ScaleThickness(Thickness t)
        {
            return new Thickness(ScaleWidth(t.Left), ScaleHeight(t.Top), ScaleWidth(t.Right), ScaleHeight(t.Bottom));
        }

        /// <summary>
        /// Picks one half of an "iOS|Android" pair (the same order as Value/Android in the markup
        /// extensions); a value without '|' is used everywhere.
        /// </summary>
        public static string OnPlatform(string pair)
        {
            var parts = (pair ?? "").Split('|');
            return (IsAndroid && parts.Length > 1 ? parts[1] : parts[0]).Trim();
        }

        public static Thickness ParseThickness(string pair)
        {
            return ScaleThickness((Thickness)new ThicknessTypeConverter().ConvertFromInvariantString(OnPlatform(pair)));
        }
    }
}
