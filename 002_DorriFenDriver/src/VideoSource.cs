/*
 * Describes where a video comes from: a URI, a file or a resource path, each as its own subclass
 * so the renderer can tell them apart by type. Strings reach it through the implicit conversion
 * or, in XAML, through VideoSourceConverter, and both treat the text as a URI.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorriFen.Driver
{
    /// <summary>Where a VideoPlayer reads its video from. A string converts to a UriVideoSource.</summary>
    [TypeConverter(typeof(VideoSourceConverter))]
    public abstract class VideoSource
    {
        public static VideoSource FromUri(string uri) => new UriVideoSource { Uri = uri };

        public static VideoSource FromFile(string file) => new FileVideoSource { File = file };

        public static VideoSource FromResource(string path) => new ResourceVideoSource { Path = path };

        /// <summary>
        /// Null, empty or whitespace text gives null rather than a source with a blank Uri.
        /// </summary>
        public static implicit operator VideoSource(string uri) => string.IsNullOrWhiteSpace(uri) ? null : FromUri(uri);
    }

    public class UriVideoSource : VideoSource
    {
        public string Uri { get; set; }

        /// <summary>
        /// Returns the raw location, so logging or display shows the URI itself.
        /// </summary>
        public override string ToString() => Uri;
    }

    public class FileVideoSource : VideoSource
    {
        public string File { get; set; }

        public override string ToString() => File;
    }

    public class ResourceVideoSource : VideoSource
    {
        public string Path { get; set; }

        public override string ToString() => Path;
    }

    /// <summary>XAML: a literal string is a video URI.</summary>
    public class VideoSourceConverter : TypeConverter
    {
        /// <summary>
        /// Goes through the implicit operator, so a blank XAML value also gives null.
        /// </summary>
        public override object ConvertFromInvariantString(string value) => (VideoSource)value;
    }
}
