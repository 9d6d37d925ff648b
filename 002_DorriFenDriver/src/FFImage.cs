using FFImageLoading.Forms;
using Xamarin.Forms;

namespace DorriFen.Driver
{
    /// <summary>A cached image that can be tinted with one colour (Tint; Default means no tint).</summary>
    public class FFImage : CachedImage
    {
        public static readonly BindableProperty TintProperty = BindableProperty.Create(nameof(Tint), typeof(Color), typeof(FFImage), Color.Default);

        public Color Tint
        {
            get { return (Color)GetValue(TintProperty); }
            set { SetValue(TintProperty, value); }
        }
    }
}
