/*
 * Scales one design size for XAML bindings. Convert reads a "key=value" parameter, picks the
 * platform half of the value through ScaleCS.OnPlatform and scales it with ScaleCS by the width or
 * height factor. ToTarget then shapes the number for the property being set.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver
{
    /// <summary>
    /// Converter bound to "." that ignores the value and scales the design size in its parameter:
    /// "width=40", "height=41", "fontSize=12" or "thickness=l,t,r,b" (each may be an "iOS|Android"
    /// pair). The result has the type of the target property (double, GridLength, Thickness, int,
    /// float or CornerRadius). Also usable inline as {local:ScaleXAML}.
    /// </summary>
    [AcceptEmptyServiceProvider]
    public class ScaleXAML : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = parameter as string;
            var split = text?.IndexOf('=') ?? -1;
            if (split < 0)
            {
                // With no parameter, or no '=' in it, the bound value passes through unscaled.
                return value;
            }
            var key = text.Substring(0, split).Trim();
            // Everything after the first '=', so a comma list for thickness stays whole.
            var design = text.Substring(split + 1);

            if (key.Equals("thickness", StringComparison.OrdinalIgnoreCase))
            {
                // Returns a Thickness whatever the target type, scaled per side by ScaleCS.
                return ScaleCS.ParseThickness(design);
            }
            // Parsed with the invariant culture, so "12.5" reads the same on every device. On
            // Android "12|14" gives 14; on other platforms it gives 12.
            var size = double.Parse(ScaleCS.OnPlatform(design), CultureInfo.InvariantCulture);
            double scaled;
            switch (key.ToLowerInvariant())
            {
                case "width":
                    scaled = ScaleCS.ScaleWidth(size);
                    break;
                case "height":
                    scaled = ScaleCS.ScaleHeight(size);
                    break;
                // Font sizes scale by the width factor, like widths.
                case "fontsize":
                    scaled = ScaleCS.ScaleFont(size);
                    break;
                default:
                    throw new ArgumentException($"Unknown scale parameter '{text}'", nameof(parameter));
            }
            return ToTarget(scaled, targetType);
        }

        static object ToTarget(double scaled, Type targetType)
        {
            if (targetType == typeof(GridLength))
                return new GridLength(scaled);
            if (targetType == typeof(Thickness))
                return new Thickness(scaled);
            // Rounded, not truncated: 40.6 becomes 41.
            if (targetType == typeof(int))
                return (int)Math.Round(scaled);
            if (targetType == typeof(float))
                return (float)scaled;
            if (targetType == typeof(CornerRadius))
                return new CornerRadius(scaled);
            return scaled;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returning itself lets {local:ScaleXAML} serve as a binding's Converter.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
