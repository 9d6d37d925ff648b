using FFImageLoading.Forms;
using Xamarin.Forms.Shapes;

namespace DorriFen.Driver
{
    /// <summary>A cached image clipped to the largest circle that fits its bounds.</summary>
    public class CircleImage : CachedImage
    {
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (width > 0 && height > 0)
            {
                var radius = System.Math.Min(width, height) / 2;
                Clip = new EllipseGeometry(new Xamarin.Forms.Point(width / 2, height / 2), radius, radius);
            }
        }
    }
}
