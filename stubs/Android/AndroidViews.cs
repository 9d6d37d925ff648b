// Stand-in for Android's views and graphics (Mono.Android: Android.Graphics, Views, Widget, Text, Support.V4), written from the Android head's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb)
        {
            ToArgb = argb;
        }

        public int ToArgb { get; }

        public static Color Transparent => new Color(0);
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Black => new Color(unchecked((int)0xFF000000));

        public static implicit operator int(Color color)
        {
            return color.ToArgb;
        }
    }

    public enum Format
    {
        Unknown = 0,
        Opaque = -1
    }

    // A bitmap of known size; its pixels are blank.
    public class Bitmap : IDisposable
    {
        public sealed class CompressFormat
        {
            public static CompressFormat Png { get; } = new CompressFormat();
        }

        public Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        // Writes a blank (transparent) PNG of the bitmap's size.
        public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream)
        {
            // The format and quality arguments are not read, and every row is zero bytes: a filter
            // byte of 0, then four zero bytes per pixel, so a width of 4 gives 17 bytes per row.
            // Android instead encodes the bitmap's actual pixels.
            var rows = new MemoryStream();
            using (var z = new ZLibStream(rows, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + Width * 4];
                for (int y = 0; y < Height; y++)
                {
                    z.Write(row, 0, row.Length);
                }
            }
            var header = new byte[13];
            WriteInt(header, 0, Width);
            WriteInt(header, 4, Height);
            header[8] = 8;
            header[9] = 6;
            stream.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            WriteChunk(stream, "IHDR", header);
            WriteChunk(stream, "IDAT", rows.ToArray());
            WriteChunk(stream, "IEND", new byte[0]);
            return Task.FromResult(true);
        }

        public void Dispose()
        {
        }

        static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            WriteInt(chunk, 0, data.Length);
            for (int i = 0; i < 4; i++)
            {
                chunk[4 + i] = (byte)type[i];
            }
            Array.Copy(data, 0, chunk, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < chunk.Length - 4; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            WriteInt(chunk, chunk.Length - 4, (int)~crc);
            stream.Write(chunk, 0, chunk.Length);
        }
    }

    public static class BitmapFactory
    {
        // The app's drawables are 1x1 placeholder PNGs.
        public static Bitmap DecodeResource(Resources res, int id)
        {
            // Neither res nor id is read, so every resource decodes to the same 1x1 bitmap,
            // whereas Android decodes the drawable's real size and pixels.
            return new Bitmap(1, 1);
        }
    }

    public class Matrix
    {
        public float ScaleX { get; private set; } = 1;
        public float ScaleY { get; private set; } = 1;
        public float TranslateX { get; private set; }
        public float TranslateY { get; private set; }

        public void SetScale(float sx, float sy)
        {
            ScaleX = sx;
            ScaleY = sy;
            TranslateX = TranslateY = 0;
        }

        public bool PostTranslate(float dx, float dy)
        {
            TranslateX += dx;
            TranslateY += dy;
            return true;
        }

        internal void Set(Matrix other)
        {
            ScaleX = other.ScaleX;
            ScaleY = other.ScaleY;
            TranslateX = other.TranslateX;
            TranslateY = other.TranslateY;
        }
    }

    // The texture a TextureView draws; a player that renders into it reports each frame.
    public class SurfaceTexture
    {
        internal SurfaceTexture(TextureView owner)
        {
            Owner = owner;
        }

        internal TextureView Owner { get; }

        internal void FrameAvailable()
        {
            if (Owner.IsAttachedToWindow)
            {
                Owner.SurfaceTextureListener?.OnSurfaceTextureUpdated(this);
            }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    public enum GradientType
    {
        LinearGradient = 0,
        RadialGradient = 1,
        SweepGradient = 2
    }

    public class GradientDrawable : Drawable
    {
        public sealed class Orientation
        {
            Orientation(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public static Orientation TopBottom { get; } = new Orientation("TOP_BOTTOM");
            public static Orientation TrBl { get; } = new Orientation("TR_BL");
            public static Orientation RightLeft { get; } = new Orientation("RIGHT_LEFT");
            public static Orientation BrTl { get; } = new Orientation("BR_TL");
            public static Orientation BottomTop { get; } = new Orientation("BOTTOM_TOP");
            public static Orientation BlTr { get; } = new Orientation("BL_TR");
            public static Orientation LeftRight { get; } = new Orientation("LEFT_RIGHT");
            public static Orientation TlBr { get; } = new Orientation("TL_BR");
        }

        public GradientDrawable(Orientation orientation, int[] colors)
        {
            GradientOrientation = orientation;
            Colors = colors;
        }

        public Orientation GradientOrientation { get; }
        public int[] Colors { get; }
        public GradientType Type { get; private set; }
        public float[] CornerRadii { get; private set; }

        public void SetGradientType(GradientType type)
        {
            Type = type;
        }

        public void SetCornerRadii(float[] radii)
        {
            CornerRadii = radii;
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        TextVariationPassword = 0x80,
        TextFlagCapCharacters = 0x1000,
        TextFlagCapWords = 0x2000,
        TextFlagCapSentences = 0x4000
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2
    }

    public enum ImeAction
    {
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6
    }

    public class InputMethodManager
    {
        // The view the soft keyboard was last opened for.
        public View ShownFor { get; private set; }

        /// <summary>
        /// No keyboard appears. The view is only recorded and true is always returned, whereas
        /// Android actually asks the input method to show.
        /// </summary>
        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            ShownFor = view;
            return true;
        }
    }
}

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    public class MotionEvent
    {
        public MotionEvent(MotionEventActions action)
        {
            Action = action;
        }

        public MotionEventActions Action { get; }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        TranslucentStatus = 0x04000000,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000)
    }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }
        public Android.Graphics.Color StatusBarColor { get; private set; }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            Flags &= ~flags;
        }

        public void SetStatusBarColor(Android.Graphics.Color color)
        {
            StatusBarColor = color;
        }
    }

    public class View : IDisposable
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Resources Resources => Context.Resources;
        public ViewGroup Parent { get; internal set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int MinimumWidth { get; private set; }
        public int MinimumHeight { get; private set; }
        public ViewStates Visibility { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; private set; }
        public bool IsAttachedToWindow { get; private set; }

        /// <summary>
        /// Padding is discarded here and never offsets children, unlike Android, which stores it
        /// and applies it during measure and layout.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void SetBackgroundColor(Android.Graphics.Color color)
        {
            Background = new ColorDrawable(color);
        }

        public void SetBackground(Drawable background)
        {
            Background = background;
        }

        public void SetMinimumWidth(int width)
        {
            MinimumWidth = width;
        }

        public void SetMinimumHeight(int height)
        {
            MinimumHeight = height;
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        // Sizes the view (in pixels); children that match their parent take the same size.
        public virtual void Layout(int width, int height)
        {
            // Only a size is stored, with no position, unlike Android's View.Layout, which takes
            // left, top, right and bottom edges after a measure pass.
            Width = width;
            Height = height;
        }

        internal virtual void AttachToWindow()
        {
            IsAttachedToWindow = true;
            OnAttachedToWindow();
        }

        internal virtual void DetachFromWindow()
        {
            IsAttachedToWindow = false;
            OnDetachedFromWindow();
        }

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (IsAttachedToWindow)
            {
                DetachFromWindow();
            }
        }
    }

    public class ViewGroup : View
    {
        public class LayoutParams
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }
        }

        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index)
        {
            return _children[index];
        }

        public virtual void AddView(View child)
        {
            AddView(child, child.LayoutParameters ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent));
        }

        public virtual void AddView(View child, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            child.Parent = this;
            _children.Add(child);
            // The child is sized at once when it is added, whereas Android only requests a layout
            // pass that runs later.
            LayoutChild(child);
            if (IsAttachedToWindow)
            {
                child.AttachToWindow();
            }
        }

        public virtual void RemoveView(View child)
        {
            if (_children.Remove(child))
            {
                child.Parent = null;
                if (child.IsAttachedToWindow)
                {
                    child.DetachFromWindow();
                }
            }
        }

        public override void Layout(int width, int height)
        {
            base.Layout(width, height);
            foreach (var child in _children)
            {
                LayoutChild(child);
            }
        }

        void LayoutChild(View child)
        {
            var p = child.LayoutParameters;
            // Sizes come from the layout params alone, with no measure pass. MatchParent, or no
            // params, takes the parent's size, and any other value is used as pixels. WrapContent
            // takes the child's minimum size rather than its content, so a WrapContent child of a
            // 1080x1920 group with no minimum set gets 0x0.
            int w = p == null || p.Width == LayoutParams.MatchParent ? Width : p.Width == LayoutParams.WrapContent ? child.MinimumWidth : p.Width;
            int h = p == null || p.Height == LayoutParams.MatchParent ? Height : p.Height == LayoutParams.WrapContent ? child.MinimumHeight : p.Height;
            child.Layout(w, h);
        }

        internal override void AttachToWindow()
        {
            base.AttachToWindow();
            foreach (var child in _children.ToArray())
            {
                child.AttachToWindow();
            }
        }

        internal override void DetachFromWindow()
        {
            foreach (var child in _children.ToArray())
            {
                child.DetachFromWindow();
            }
            base.DetachFromWindow();
        }
    }

    public class Surface
    {
        public Surface(SurfaceTexture surfaceTexture)
        {
            Texture = surfaceTexture;
        }

        internal SurfaceTexture Texture { get; }
    }

    public interface ISurfaceHolder
    {
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height);
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    // Its surface exists while the view is attached to the window.
    public class TextureView : View
    {
        public interface ISurfaceTextureListener
        {
            void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);
            bool OnSurfaceTextureDestroyed(SurfaceTexture surface);
            void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);
            void OnSurfaceTextureUpdated(SurfaceTexture surface);
        }

        readonly Matrix _transform = new Matrix();
        SurfaceTexture _texture;

        public TextureView(Context context) : base(context)
        {
        }

        public ISurfaceTextureListener SurfaceTextureListener { get; set; }

        public Matrix GetTransform(Matrix transform)
        {
            transform = transform ?? new Matrix();
            transform.Set(_transform);
            return transform;
        }

        public void SetTransform(Matrix transform)
        {
            _transform.Set(transform);
        }

        protected override void OnAttachedToWindow()
        {
            _texture = new SurfaceTexture(this);
            SurfaceTextureListener?.OnSurfaceTextureAvailable(_texture, Width, Height);
        }

        protected override void OnDetachedFromWindow()
        {
            if (_texture != null)
            {
                SurfaceTextureListener?.OnSurfaceTextureDestroyed(_texture);
                _texture = null;
            }
        }

        public override void Layout(int width, int height)
        {
            bool changed = width != Width || height != Height;
            base.Layout(width, height);
            if (changed && _texture != null)
            {
                SurfaceTextureListener?.OnSurfaceTextureSizeChanged(_texture, width, height);
            }
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast
    {
        Toast(string text)
        {
            Text = text;
        }

        public string Text { get; }

        /// <summary>
        /// The context and duration are ignored and only the text is kept, unlike Android, where
        /// the duration sets how long the toast stays.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            Android.App.ActivityHost.ShowToast(Text);
        }
    }

    public class TextView : View
    {
        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(Android.Views.InputMethods.ImeAction actionId)
            {
                ActionId = actionId;
            }

            public Android.Views.InputMethods.ImeAction ActionId { get; }
            public bool Handled { get; set; } = true;
        }

        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }
        public float TextSize { get; set; } = 14 * 3;
        public Android.Text.InputTypes InputType { get; set; } = Android.Text.InputTypes.ClassText;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        // The keyboard's action key (Next, Done...) pressed in this view.
        public void OnEditorAction(Android.Views.InputMethods.ImeAction actionCode)
        {
            EditorAction?.Invoke(this, new EditorActionEventArgs(actionCode));
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public sealed class ScaleType
        {
            public static ScaleType CenterCrop { get; } = new ScaleType();
            public static ScaleType FitCenter { get; } = new ScaleType();
        }

        public ImageView(Context context) : base(context)
        {
        }

        public Bitmap Bitmap { get; private set; }

        /// <summary>
        /// The scale type is ignored, so nothing is cropped or fitted, unlike Android's ImageView,
        /// which scales the drawn bitmap by it.
        /// </summary>
        public void SetScaleType(ScaleType scaleType)
        {
        }

        /// <summary>
        /// Ignored here, whereas Android lets the view's bounds follow the image's aspect ratio.
        /// </summary>
        public void SetAdjustViewBounds(bool adjustViewBounds)
        {
        }

        public void SetImageBitmap(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }
    }

    public class MediaController : FrameLayout
    {
        public interface IMediaPlayerControl
        {
            int Duration { get; }
            int CurrentPosition { get; }
            bool IsPlaying { get; }
            void Start();
            void Pause();
            void SeekTo(int pos);
        }

        public MediaController(Context context) : base(context)
        {
        }

        public IMediaPlayerControl Player { get; private set; }

        public void SetMediaPlayer(IMediaPlayerControl player)
        {
            Player = player;
        }
    }

    // Plays through a MediaPlayer of its own.
    public class VideoView : View, MediaController.IMediaPlayerControl
    {
        readonly Android.Media.MediaPlayer _player = new Android.Media.MediaPlayer();

        public VideoView(Context context) : base(context)
        {
            _player.Prepared += (s, e) => Prepared?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Prepared;

        public MediaController MediaController { get; private set; }
        public int Duration => _player.Duration;
        public int CurrentPosition => _player.CurrentPosition;
        public bool IsPlaying => _player.IsPlaying;

        public void SetMediaController(MediaController controller)
        {
            MediaController = controller;
        }

        public void SetVideoURI(Android.Net.Uri uri)
        {
            _player.Reset();
            _player.SetDataSource(Context, uri);
            _player.PrepareAsync();
        }

        public void SetVideoPath(string path)
        {
            _player.Reset();
            _player.SetDataSource(path);
            _player.PrepareAsync();
        }

        // Like Android's VideoView, a start before the video is prepared plays once it is.
        public void Start()
        {
            _player.StartWhenPrepared = true;
            _player.Start();
        }

        public void Pause()
        {
            _player.StartWhenPrepared = false;
            _player.Pause();
        }

        public void SeekTo(int msec)
        {
            _player.SeekTo(msec);
        }

        public void StopPlayback()
        {
            _player.Stop();
            _player.Release();
        }
    }
}

namespace Android.Support.V4.View
{
    public static class GravityCompat
    {
        public const int Start = 0x00800003;
        public const int End = 0x00800005;
    }
}

namespace Android.Support.V4.Widget
{
    // A drawer that is either open or closed.
    public class DrawerLayout : ViewGroup
    {
        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }

        bool _open;

        public DrawerLayout(Context context) : base(context)
        {
        }

        public event EventHandler DrawerOpened;
        public event EventHandler DrawerClosed;

        /// <summary>
        /// One flag serves every gravity, so start and end drawers cannot differ, unlike Android's
        /// DrawerLayout, which tracks each drawer by its gravity. Opening and closing take effect
        /// at once, and the events fire synchronously rather than after the slide animation.
        /// </summary>
        public bool IsDrawerOpen(int gravity)
        {
            return _open;
        }

        public void OpenDrawer(int gravity)
        {
            if (!_open)
            {
                _open = true;
                DrawerOpened?.Invoke(this, EventArgs.Empty);
            }
        }

        public void CloseDrawers()
        {
            if (_open)
            {
                _open = false;
                DrawerClosed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
