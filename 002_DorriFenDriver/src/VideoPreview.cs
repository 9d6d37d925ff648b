/*
 * Holds bindable state for a single-frame video preview drawn by a platform renderer. Pages set
 * VideoSource, and the renderer writes back Duration, Thumbnail and the frame size for bound views
 * to show. All five properties are ordinary settable bindables with null or 0 defaults, so the
 * preview shows nothing until the renderer fills them in.
 */
using Xamarin.Forms;

namespace DorriFen.Driver
{
    /// <summary>
    /// Shows one frame of the video at VideoSource; the renderer fills in Duration ("m:ss"),
    /// Thumbnail and the frame's ThumbnailWidth/ThumbnailHeight.
    /// </summary>
    public class VideoPreview : View
    {
        /// <summary>
        /// Kept as a plain string, not a VideoSource, so VideoSourceConverter does not run on it.
        /// </summary>
        public static readonly BindableProperty VideoSourceProperty = BindableProperty.Create(nameof(VideoSource), typeof(string), typeof(VideoPreview), null);
        public static readonly BindableProperty DurationProperty = BindableProperty.Create(nameof(Duration), typeof(string), typeof(VideoPreview), null);
        public static readonly BindableProperty ThumbnailProperty = BindableProperty.Create(nameof(Thumbnail), typeof(ImageSource), typeof(VideoPreview), null);
        /// <summary>
        /// 0 means the frame has not been measured yet; the same holds for ThumbnailHeight.
        /// </summary>
        public static readonly BindableProperty ThumbnailWidthProperty = BindableProperty.Create(nameof(ThumbnailWidth), typeof(double), typeof(VideoPreview), 0d);
        public static readonly BindableProperty ThumbnailHeightProperty = BindableProperty.Create(nameof(ThumbnailHeight), typeof(double), typeof(VideoPreview), 0d);

        public string VideoSource
        {
            get { return (string)GetValue(VideoSourceProperty); }
            set { SetValue(VideoSourceProperty, value); }
        }

        public string Duration
        {
            get { return (string)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public ImageSource Thumbnail
        {
            get { return (ImageSource)GetValue(ThumbnailProperty); }
            set { SetValue(ThumbnailProperty, value); }
        }

        public double ThumbnailWidth
        {
            get { return (double)GetValue(ThumbnailWidthProperty); }
            set { SetValue(ThumbnailWidthProperty, value); }
        }

        public double ThumbnailHeight
        {
            get { return (double)GetValue(ThumbnailHeightProperty); }
            set { SetValue(ThumbnailHeightProperty, value); }
        }
    }
}
