// Stand-in for Android's media players (Mono.Android: Android.Media, Android.Net), written from the Android head's calls: a video "plays" by its position advancing in real time up to the duration in its MP4 header.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Net
{
    public sealed class Uri
    {
        readonly string _uri;

        Uri(string uri)
        {
            _uri = uri;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return _uri;
        }
    }
}

namespace Java.Lang
{
    public class IllegalStateException : System.Exception
    {
    }
}

namespace Android.Media
{
    public enum MediaInfo
    {
        Unknown = 1,
        VideoRenderingStart = 3
    }

    public enum MetadataKey
    {
        Duration = 9,
        VideoWidth = 18,
        VideoHeight = 19
    }

    public enum Option
    {
        PreviousSync = 0,
        NextSync = 1,
        ClosestSync = 2,
        Closest = 3
    }

    // Reads duration and picture size from an MP4 file (file path, file:// or http(s):// URL).
    internal static class Mp4Header
    {
        static readonly HttpClient _http = new HttpClient();

        public static async Task<(int DurationMs, int Width, int Height)> ReadAsync(string source)
        {
            byte[] data;
            if (source.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || source.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                data = await _http.GetByteArrayAsync(source).ConfigureAwait(false);
            }
            else
            {
                data = File.ReadAllBytes(source.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new System.Uri(source).LocalPath : source);
            }
            int duration = -1, width = 0, height = 0;
            Walk(data, 0, data.Length, ref duration, ref width, ref height);
            if (duration < 0)
            {
                throw new InvalidDataException("No MP4 movie header in " + source);
            }
            return (duration, width, height);
        }

        static void Walk(byte[] d, long start, long end, ref int duration, ref int width, ref int height)
        {
            long pos = start;
            while (pos + 8 <= end)
            {
                long size = Read(d, pos, 4);
                string type = Encoding.ASCII.GetString(d, (int)pos + 4, 4);
                int header = 8;
                if (size == 1)
                {
                    size = Read(d, pos + 8, 8);
                    header = 16;
                }
                else if (size == 0)
                {
                    size = end - pos;
                }
                if (size < header || pos + size > end)
                {
                    return;
                }
                long body = pos + header;
                if (type == "moov" || type == "trak")
                {
                    Walk(d, body, pos + size, ref duration, ref width, ref height);
                }
                else if (type == "mvhd")
                {
                    bool v1 = d[body] == 1;
                    long p = body + 4 + (v1 ? 16 : 8);
                    long timescale = Read(d, p, 4);
                    long units = Read(d, p + 4, v1 ? 8 : 4);
                    duration = timescale > 0 ? (int)(units * 1000 / timescale) : 0;
                }
                else if (type == "tkhd" && Read(d, pos + size - 8, 4) > 0)
                {
                    width = (int)(Read(d, pos + size - 8, 4) >> 16);
                    height = (int)(Read(d, pos + size - 4, 4) >> 16);
                }
                pos += size;
            }
        }

        static long Read(byte[] d, long pos, int count)
        {
            long value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | d[pos + i];
            }
            return value;
        }
    }

    public class MediaPlayer
    {
        public class VideoSizeChangedEventArgs : EventArgs
        {
            public VideoSizeChangedEventArgs(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; }
            public int Height { get; }
        }

        public class InfoEventArgs : EventArgs
        {
            public InfoEventArgs(MediaInfo what, int extra)
            {
                What = what;
                Extra = extra;
            }

            public MediaInfo What { get; }
            public int Extra { get; }
        }

        string _source;
        int _prepareId;
        int _playId;
        bool _prepared;
        bool _playing;
        int _position;
        DateTime _startedAt;
        Surface _surface;
        bool _released;

        public event EventHandler Prepared;
        public event EventHandler Completion;
        public event EventHandler<VideoSizeChangedEventArgs> VideoSizeChanged;
        public event EventHandler<InfoEventArgs> Info;

        public int Duration { get; private set; }

        public int CurrentPosition => Alive() && _playing ? Math.Min(Duration, _position + (int)(DateTime.UtcNow - _startedAt).TotalMilliseconds) : _position;

        public bool IsPlaying => Alive() && _playing;

        internal bool StartWhenPrepared { get; set; }

        // A bundled sound (res/raw): ready at once; its length is not read, so it ends at once.
        public static MediaPlayer Create(Context context, int resid)
        {
            return new MediaPlayer { _source = "raw:" + resid, _prepared = true };
        }

        public void SetDataSource(Context context, Android.Net.Uri uri)
        {
            Alive();
            _source = uri.ToString();
        }

        public void SetDataSource(string path)
        {
            Alive();
            _source = path;
        }

        public void SetSurface(Surface surface)
        {
            Alive();
            _surface = surface;
        }

        /// <summary>
        /// Empty body: the holder is ignored, so only a surface set with SetSurface is told of
        /// frames. Android draws the video into the holder's surface.
        /// </summary>
        public void SetDisplay(ISurfaceHolder holder)
        {
        }

        public void PrepareAsync()
        {
            Alive();
            int id = ++_prepareId;
            string source = _source;
            Mp4Header.ReadAsync(source).ContinueWith(t => MainLoop.Post(() =>
            {
                if (id != _prepareId)
                {
                    return;
                }
                if (t.IsFaulted)
                {
                    // A source that cannot be read or has no movie header is only logged. The
                    // player stays unprepared and no error event is raised, while Android reports
                    // the failure through its Error listener.
                    Console.Error.WriteLine("MediaPlayer: cannot play " + source + ": " + t.Exception.GetBaseException().Message);
                    return;
                }
                Duration = t.Result.DurationMs;
                _prepared = true;
                if (t.Result.Width > 0)
                {
                    VideoSizeChanged?.Invoke(this, new VideoSizeChangedEventArgs(t.Result.Width, t.Result.Height));
                }
                Prepared?.Invoke(this, EventArgs.Empty);
                if (StartWhenPrepared)
                {
                    Start();
                }
            }));
        }

        public void Start()
        {
            Alive();
            if (!_prepared || _playing)
            {
                return;
            }
            if (_position >= Duration)
            {
                _position = 0;
            }
            _playing = true;
            Play();
            MainLoop.Post(() => Info?.Invoke(this, new InfoEventArgs(MediaInfo.VideoRenderingStart, 0)));
        }

        public void Pause()
        {
            Alive();
            if (_playing)
            {
                _position = CurrentPosition;
                _playing = false;
                _playId++;
            }
        }

        public void SeekTo(int msec)
        {
            Alive();
            // No seek-complete event follows, unlike Android's SeekComplete; the position is
            // clamped to 0..Duration at once.
            _position = Math.Max(0, Math.Min(Duration, msec));
            if (_playing)
            {
                Play();
            }
        }

        public void Stop()
        {
            Alive();
            _playing = false;
            _prepared = false;
            _position = 0;
            _playId++;
        }

        public void Reset()
        {
            Stop();
            _prepareId++;
            _source = null;
            Duration = 0;
            StartWhenPrepared = false;
        }

        // Android's release() may be called again; any other call on a released player throws.
        public void Release()
        {
            if (!_released)
            {
                Reset();
                _surface = null;
                _released = true;
            }
        }

        bool Alive()
        {
            if (_released)
            {
                throw new Java.Lang.IllegalStateException();
            }
            return true;
        }

        // Runs the clock from _position: a frame every 40 ms to the surface, and Completion at the end.
        void Play()
        {
            int id = ++_playId;
            _startedAt = DateTime.UtcNow;
            MainLoop.StartTimer(TimeSpan.FromMilliseconds(40), () =>
            {
                if (id != _playId)
                {
                    return false;
                }
                // No picture is decoded: each tick only tells the surface's texture that a frame
                // is ready.
                _surface?.Texture.FrameAvailable();
                return true;
            });
            MainLoop.StartTimer(TimeSpan.FromMilliseconds(Duration - _position), () =>
            {
                if (id == _playId)
                {
                    _position = Duration;
                    _playing = false;
                    _playId++;
                    Completion?.Invoke(this, EventArgs.Empty);
                }
                return false;
            });
        }
    }

    public class MediaMetadataRetriever
    {
        (int DurationMs, int Width, int Height) _header;

        public async Task SetDataSourceAsync(string uri, IDictionary<string, string> headers)
        {
            // The headers are ignored, unlike Android's SetDataSource with headers, which sends
            // them with the request.
            _header = await Mp4Header.ReadAsync(uri);
        }

        public string ExtractMetadata(MetadataKey keyCode)
        {
            switch (keyCode)
            {
                case MetadataKey.Duration:
                    return _header.DurationMs.ToString();
                case MetadataKey.VideoWidth:
                    return _header.Width.ToString();
                case MetadataKey.VideoHeight:
                    return _header.Height.ToString();
                default:
                    return null;
            }
        }

        // The frame has the video's size; its pixels are blank.
        public Bitmap GetFrameAtTime(long timeUs, Option option)
        {
            // The time and option are ignored, so every call gives a blank frame of the same size.
            return _header.Width > 0 ? new Bitmap(_header.Width, _header.Height) : null;
        }

        /// <summary>
        /// Empty body, where Android frees the retriever's native resources.
        /// </summary>
        public void Release()
        {
        }
    }
}
