/*
 * Renders a VideoPlayer on Android in one of two modes picked by IsVideoView: a VideoView with an
 * optional MediaController, or a MediaPlayer drawing into a TextureView. The element's
 * UpdateStatus, PlayRequested, PauseRequested and StopRequested events are routed to the active
 * mode, and Source, Position and transport-control changes are applied to it. In TextureView mode
 * the MediaPlayer is created lazily by TVVideoPlayer; PlayVideo resets it, sets the source and
 * prepares it asynchronously, and its Prepared handler shows the texture, reports duration and
 * status and may start playback. Destroying the surface releases the player, and the next access
 * builds a new one. The flags isPrepared, isStop, isPlayPending and isVideoDestroyed carry state
 * between these handlers.
 */
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DorriFen.Driver;
using DorriFen.Driver.Droid;
using System;
using System.ComponentModel;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(VideoPlayer), typeof(VideoPlayerRenderer))]
namespace DorriFen.Driver.Droid
{
public class VideoPlayerRenderer : ViewRenderer<VideoPlayer, Android.Views.View>, TextureView.ISurfaceTextureListener, ISurfaceHolderCallback
{

/// <summary>
/// Holds the VideoView in VideoView mode.
/// </summary>
FrameLayout relativeLayout;
VideoView videoView;
MediaController mediaController;
/// <summary>
/// Set by the Prepared handler of either mode; until then status reports NotReady.
/// </summary>
bool isPrepared;

/// <summary>
/// Initialized false and not set elsewhere in this class, so every handler takes the TextureView
/// branch.
/// </summary>
bool IsVideoView = false;
/// <summary>
/// True from surface destruction until the texture is available again; status updates and stop then
/// leave the released player alone.
/// </summary>
bool isVideoDestroyed;
Context _context;

/// <summary>
/// Set by each stop request; cleared when a play request or a new source prepares the player again.
/// </summary>
bool isStop;
/// <summary>
/// Tells the Prepared handler to start playback even without AutoPlay.
/// </summary>
bool isPlayPending;

/// <summary>
/// Whether Completion is attached to the current player, so it is never added twice.
/// </summary>
bool _isCompletionSubscribed;
FrameLayout _mainFrameLayout;
/// <summary>
/// The TextureView, kept Gone until the player is prepared.
/// </summary>
Android.Views.View _mainVideoView;
/// <summary>
/// Backing field for TVVideoPlayer; null after RemoveVideo releases it.
/// </summary>
MediaPlayer _videoPlayer;

public VideoPlayerRenderer(Context context) : base(context)
{
_context = context;
}


protected override void OnElementChanged(ElementChangedEventArgs<VideoPlayer> e)
{
base.OnElementChanged(e);

if (IsVideoView)
{
VideoViewInit(e);
}

else
TextureViewInit(e);
}

#region VideoView

void VideoViewInit(ElementChangedEventArgs<VideoPlayer> e)
{

// Control is null only on the first element change, so the native views are built once.
if (Control == null)
{
videoView = new VideoView(_context);
videoView.SetBackgroundColor(Element.BackgroundColor.ToAndroid());

relativeLayout = new FrameLayout(_context);
relativeLayout.AddView(videoView);
videoView.Prepared += OnVideoViewPrepared;

SetNativeControl(relativeLayout);

SetAreTransportControlsEnabled();
SetSource();
}

// Detaching the old element before attaching the new one keeps the renderer answering only the
// current element.
if (e.OldElement != null)
{
e.OldElement.UpdateStatus -= OnUpdateStatus;
e.OldElement.PlayRequested -= OnPlayRequested;
e.OldElement.PauseRequested -= OnPauseRequested;
e.OldElement.StopRequested -= OnStopRequested;
}
if (e.NewElement != null)
{
e.NewElement.UpdateStatus += OnUpdateStatus;
e.NewElement.PlayRequested += OnPlayRequested;
e.NewElement.PauseRequested += OnPauseRequested;
e.NewElement.StopRequested += OnStopRequested;
}
}

/// <summary>
/// Detaches the VideoView and element handlers so the element's events no longer reach this
/// renderer.
/// </summary>
protected override void Dispose(bool disposing)
{
if (Control != null && videoView != null)
{
videoView.Prepared -= OnVideoViewPrepared;
}

if (Element != null)
{
Element.UpdateStatus -= OnUpdateStatus;
Element.PlayRequested -= OnPlayRequested;
Element.PauseRequested -= OnPauseRequested;
Element.StopRequested -= OnStopRequested;
}

base.Dispose(disposing);
}

void OnVideoViewPrepared(object sender, EventArgs args)
{
// VideoView reports duration in milliseconds.
isPrepared = true;
((IVideoPlayerController)Element).Duration = TimeSpan.FromMilliseconds(videoView.Duration);
}

protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs args)
{
base.OnElementPropertyChanged(sender, args);

if (args.PropertyName == VideoPlayer.AreTransportControlsEnabledProperty.PropertyName)
{
System.Console.WriteLine("[PROPERTY CHANGED] AreTransportControlsEnabledProperty");
// The controller belongs to the VideoView; the TextureView path has none.
if (IsVideoView)
SetAreTransportControlsEnabled();
}
else if (args.PropertyName == VideoPlayer.SourceProperty.PropertyName)
{
System.Console.WriteLine("[PROPERTY CHANGED] SourceProperty");

if (IsVideoView)
{
SetSource();
}
else
{
// A new source marks the element not ready until the player's Prepared handler sets it again.
// It is prepared afresh, so a stop before it needs no second preparation.
Element.IsVideoReady = false;
isStop = false;
PlayVideo();
}
}
else if (args.PropertyName == VideoPlayer.PositionProperty.PropertyName)
{
System.Console.WriteLine("[PROPERTY CHANGED] PositionProperty");
if (IsVideoView)
{
// OnUpdateStatus writes the player position back into Position, which raises this change; the 1000
// ms threshold keeps those write-backs from seeking. Example: player at 5200 ms, Position 5800
// gives 600, no seek; Position 7000 gives 1800 and seeks to 7000.
if (Math.Abs(videoView.CurrentPosition - Element.Position.TotalMilliseconds) > 1000)
videoView.SeekTo((int)Element.Position.TotalMilliseconds);
}
else
{
// Reading TVVideoPlayer creates a new, unprepared player if the previous one was released.
if (Math.Abs(TVVideoPlayer.CurrentPosition - Element.Position.TotalMilliseconds) > 1000)
TVVideoPlayer.SeekTo((int)Element.Position.TotalMilliseconds);
}

}

}

private void SetAreTransportControlsEnabled()
{
// A new MediaController is made on each enable; disabling detaches it from both sides and drops
// it.
if (Element.AreTransportControlsEnabled)
{
mediaController = new MediaController(_context);
mediaController.SetMediaPlayer(videoView);
videoView.SetMediaController(mediaController);
}
else
{
videoView.SetMediaController(null);

if (mediaController != null)
{
mediaController.SetMediaPlayer(null);
mediaController = null;
}
}
}

void SetSource()
{
// Cleared so status reads NotReady until the VideoView prepares the new source.
isPrepared = false;
bool hasSetSource = false;

// Blank strings and unknown source types set nothing, so AutoPlay does not start.
if (Element.Source is UriVideoSource)
{
string uri = (Element.Source as UriVideoSource).Uri;

if (!string.IsNullOrWhiteSpace(uri))
{
videoView.SetVideoURI(Android.Net.Uri.Parse(uri));
hasSetSource = true;
}
}
else if (Element.Source is FileVideoSource)
{
string filename = (Element.Source as FileVideoSource).File;

if (!string.IsNullOrWhiteSpace(filename))
{
videoView.SetVideoPath(filename);
hasSetSource = true;

}
}
else if (Element.Source is ResourceVideoSource)
{
string package = _context.PackageName;
string path = (Element.Source as ResourceVideoSource).Path;

if (!string.IsNullOrWhiteSpace(path))
{
// Example: "Videos/Intro.MP4" becomes the raw resource "intro", named by lowercase file name
// without extension.
string filename = System.IO.Path.GetFileNameWithoutExtension(path).ToLowerInvariant();
string uri = "android.resource://" + package + "/raw/" + filename;

videoView.SetVideoURI(Android.Net.Uri.Parse(uri));

hasSetSource = true;
}
}

if (hasSetSource && Element.AutoPlay)
{
videoView.Start();
}

}

/// <summary>
/// Pulls status and position from the active player into the element; status stays NotReady until
/// prepared.
/// </summary>
void OnUpdateStatus(object sender, EventArgs args)
{

if (IsVideoView)
{
VideoStatus status = VideoStatus.NotReady;

if (isPrepared)
{
status = videoView.IsPlaying ? VideoStatus.Playing : VideoStatus.Paused;
}

((IVideoPlayerController)Element).Status = status;

TimeSpan position = TimeSpan.FromMilliseconds(videoView.CurrentPosition);
((IElementController)Element).SetValueFromRenderer(VideoPlayer.PositionProperty, position);
}
else
{
// TextureView mode also needs MainActivity.IsPlaying and a live surface; otherwise the element
// keeps its last status and position.
if (MainActivity.IsPlaying)
{
if (!isVideoDestroyed && TVVideoPlayer != null)
{
VideoStatus status = VideoStatus.NotReady;

if (isPrepared)
{
status = TVVideoPlayer.IsPlaying ? VideoStatus.Playing : VideoStatus.Paused;
}

((IVideoPlayerController)Element).Status = status;

TimeSpan position = TimeSpan.FromMilliseconds(TVVideoPlayer.CurrentPosition);
((IElementController)Element).SetValueFromRenderer(VideoPlayer.PositionProperty, position);
}
}
}


}

void OnPlayRequested(object sender, EventArgs args)
{
if (IsVideoView)
{
videoView.Start();
}
else
{


System.Console.WriteLine($"SeekTo: {Element.Source.GetType().ToString()} ");

System.Console.WriteLine($"SeekTo: {Element.Position.Milliseconds} {Element.Position.TotalMilliseconds} {Element.Position.Seconds} {Element.Position.TotalSeconds} ");

// A stopped player must be prepared again before it can start; the Prepared handler then starts it.
if (isStop)
{
isStop = false;
isPlayPending = true;
PlayVideo();
return;
}

// Resumes from the element's Position, which OnUpdateStatus keeps in step with the player.
TVVideoPlayer.Start();

TVVideoPlayer.SeekTo(((int)Element.Position.TotalMilliseconds));

}
}

void OnPauseRequested(object sender, EventArgs args)
{
if (IsVideoView)
{
videoView.Pause();
}
else
{
TVVideoPlayer.Pause();
}
}

void OnStopRequested(object sender, EventArgs args)
{
isStop = true;

if (IsVideoView)
{
videoView.StopPlayback();
}
else
{

if (MainActivity.IsPlaying)
{
// Position is reset to zero first; the checks avoid touching a released player or creating a new
// one through the getter.
if (_videoPlayer != null && Element != null && !isVideoDestroyed)
{
((IElementController)Element).SetValueFromRenderer(VideoPlayer.PositionProperty, new TimeSpan());

TVVideoPlayer.Stop();
}
}

}
}
#endregion


/// <summary>
/// Creates the MediaPlayer on first access, and again after RemoveVideo released it, and wires its
/// events only then. The flag keeps Completion from being added twice across element changes.
/// </summary>
internal MediaPlayer TVVideoPlayer
{
get {

if(_videoPlayer == null)
{
_videoPlayer = new MediaPlayer();

if (!_isCompletionSubscribed)
{
_isCompletionSubscribed = true;
_videoPlayer.Completion += Player_Completion;
}

// Refits the texture to every size the player reports.
_videoPlayer.VideoSizeChanged += (sender, args) =>
{
AdjustTextureViewAspect(args.Width, args.Height);
};

// Info events are only logged.
_videoPlayer.Info += (sender, args) =>
{
Console.WriteLine("onInfo what={0}, extra={1}", args.What, args.Extra);

switch (args.What)
{
case MediaInfo.VideoRenderingStart:
Console.WriteLine("[MEDIA_INFO_VIDEO_RENDERING_START] placeholder GONE");
break;
}
};

// Marks the element ready, shows the texture (it starts Gone), and sets Duration and Ready. It
// raises VideoReady before AutoPlay, or a play requested after a stop, starts playback.
_videoPlayer.Prepared += (sender, args) =>
{
Console.WriteLine($"ISPREPARED");

if (_mainVideoView != null && Element != null)
{
Element.IsVideoReady = true;
_mainVideoView.Visibility = ViewStates.Visible;

((IVideoPlayerController)Element).Duration = TimeSpan.FromMilliseconds(_videoPlayer.Duration);
((IVideoPlayerController)Element).Status = VideoStatus.Ready;

isPrepared = true;

Element.InvokeVideoReady();

// The pending flag is cleared so a later preparation, such as a new source, starts only under
// AutoPlay.
if (Element.AutoPlay || isPlayPending)
{
isPlayPending = false;
if(_videoPlayer != null)
_videoPlayer.Start();
}
}
};
}

return _videoPlayer;

}
}


#region TextureView

protected void TextureViewInit(ElementChangedEventArgs<VideoPlayer> e)
{
// Native views are built once, and the current source is prepared at once; the surface is attached
// when the texture becomes available.
if (Control == null)
{

_mainFrameLayout = new Android.Widget.FrameLayout(base.Context);
Console.WriteLine("Using TextureView");

// -1 is MatchParent for both sides; the view stays Gone until Prepared makes it visible.
_mainVideoView = (new TextureView(base.Context)
{
Visibility = ViewStates.Gone,
LayoutParameters = new ViewGroup.LayoutParams(-1, -1)
});

(_mainVideoView as TextureView).SurfaceTextureListener = this;

_mainFrameLayout.AddView(_mainVideoView);

SetNativeControl(_mainFrameLayout);

PlayVideo();
}


if (e.OldElement != null)
{
// Completion moves to the new element only if a player exists; otherwise the getter attaches it on
// creation.
if (_videoPlayer != null)
{
if (_isCompletionSubscribed)
{
_isCompletionSubscribed = false;
_videoPlayer.Completion -= Player_Completion;
}
}

e.OldElement.UpdateStatus -= OnUpdateStatus;
e.OldElement.PlayRequested -= OnPlayRequested;
e.OldElement.PauseRequested -= OnPauseRequested;
e.OldElement.StopRequested -= OnStopRequested;
}

if (e.NewElement != null)
{
if (_videoPlayer != null)
{
if (!_isCompletionSubscribed)
{
_isCompletionSubscribed = true;
_videoPlayer.Completion += Player_Completion;
}
}

e.NewElement.UpdateStatus += OnUpdateStatus;
e.NewElement.PlayRequested += OnPlayRequested;
e.NewElement.PauseRequested += OnPauseRequested;
e.NewElement.StopRequested += OnStopRequested;
}
}
protected void TextureView_OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
{
base.OnElementPropertyChanged(sender, e);

if (Element == null || Control == null)
return;

if (e.PropertyName == VideoPlayer.SourceProperty.PropertyName)
{
Console.WriteLine("Play video: " + Element.Source);
PlayVideo();
}
}

#region Events

void Player_Completion(object sender, EventArgs e)
{
}
#endregion

/// <summary>
/// A released player cannot be used again, so the field is cleared and the next access creates a
/// new one.
/// </summary>
void RemoveVideo()
{
TVVideoPlayer.Release();
_videoPlayer = null;
// Cleared so the next player created by the getter gets Completion attached again.
_isCompletionSubscribed = false;
}

/// <summary>
/// Reset returns the player to the idle state, where SetDataSource is accepted, whatever state it
/// was in; PrepareAsync then ends in the Prepared handler. Blank or unknown sources only log.
/// </summary>
void PlayVideo()
{
if (Element.Source is UriVideoSource)
{
string uri = (Element.Source as UriVideoSource).Uri;

if (!string.IsNullOrWhiteSpace(uri))
{
TVVideoPlayer.Reset();
TVVideoPlayer.SetDataSource(_context, Android.Net.Uri.Parse(uri));
TVVideoPlayer.PrepareAsync();
}
}
else if (Element.Source is FileVideoSource)
{
string filename = (Element.Source as FileVideoSource).File;

if (!string.IsNullOrWhiteSpace(filename))
{
TVVideoPlayer.Reset();
TVVideoPlayer.SetDataSource(filename);
TVVideoPlayer.PrepareAsync();
}
}
else if (Element.Source is ResourceVideoSource)
{
string package = _context.PackageName;
string path = (Element.Source as ResourceVideoSource).Path;

if (!string.IsNullOrWhiteSpace(path))
{
// Same resource naming as SetSource: lowercase file name, no extension.
string filename = System.IO.Path.GetFileNameWithoutExtension(path).ToLowerInvariant();
string uri = "android.resource://" + package + "/raw/" + filename;

TVVideoPlayer.Reset();
TVVideoPlayer.SetDataSource(_context, Android.Net.Uri.Parse(uri));
TVVideoPlayer.PrepareAsync();
}
}

Console.WriteLine("SOURCE SET");



}

/// <summary>
/// TextureView stretches the video to fill the view, so the matrix shrinks it to the fitted size
/// and centres it. Example: view 1080x1920, video 1920x1080 gives factor 0.5625, size 1080x607,
/// offset 0,656 and scale 1 by about 0.316.
/// </summary>
private void AdjustTextureViewAspect(int videoWidth, int videoHeight)
{
if (!(_mainVideoView is TextureView))
return;


// Without a native control there is no view size to fit against.
if (Control == null)
return;

var controlView = Control;

var textureView = (_mainVideoView as TextureView);

int viewWidth = controlView.Width;
int viewHeight = controlView.Height;

// Takes the smaller of the width and height factors, so the whole video fits the view. The one
// factor is used for both axes.
float scaleX = Math.Min((float)viewWidth / (float)videoWidth, (float)viewHeight / (float)videoHeight);

int newVideoWidth = (int)(videoWidth * scaleX);
int newVideoHeight = (int)(videoHeight * scaleX);

int xoff = (viewWidth - newVideoWidth) / 2;
int yoff = (viewHeight - newVideoHeight) / 2;

Console.WriteLine("video=" + videoWidth + "x" + videoHeight + " view=" + viewWidth + "x" + viewHeight + " newView=" + newVideoWidth + "x" + newVideoHeight + " off=" + xoff + "," + yoff + $"scale(x,y){ (float)newVideoWidth/ viewWidth} , {(float)newVideoHeight/ viewHeight}" );


Matrix matrix = new Matrix();
textureView.GetTransform(matrix);
matrix.SetScale((float)newVideoWidth / viewWidth, (float)newVideoHeight / viewHeight);
matrix.PostTranslate(xoff, yoff);
textureView.SetTransform(matrix);
}

/// <summary>
/// A new Surface wraps each texture, and the destroyed flag is cleared because the player, possibly
/// a fresh one, can draw again.
/// </summary>
public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
{
Console.WriteLine("Surface.TextureAvailable");
isVideoDestroyed = false;
TVVideoPlayer.SetSurface(new Surface(surface));
}

/// <summary>
/// Returning true lets TextureView release the SurfaceTexture, which nothing here keeps.
/// </summary>
public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
{
// The flag is set before the release so status updates and stop skip the released player.
isVideoDestroyed = true;

Console.WriteLine("Surface.TextureDestroyed");
RemoveVideo();
return true;
}

public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
{
Console.WriteLine("Surface.TextureSizeChanged");
}

/// <summary>
/// Called for each new frame, so status and position reach the element once per frame.
/// </summary>
public void OnSurfaceTextureUpdated(SurfaceTexture surface)
{
Console.WriteLine("Surface.TextureUpdated");
VideoStatus status = VideoStatus.NotReady;

if (isPrepared)
{
status = TVVideoPlayer.IsPlaying ? VideoStatus.Playing : VideoStatus.Paused;
}

((IVideoPlayerController)Element).Status = status;
TimeSpan position = TimeSpan.FromMilliseconds(TVVideoPlayer.CurrentPosition);
((IElementController)Element).SetValueFromRenderer(VideoPlayer.PositionProperty, position);

}

public void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Format format, int width, int height)
{
Console.WriteLine("Surface.Changed");
}

/// <summary>
/// The holder callbacks mirror the texture ones: creation attaches the player's display and reports
/// its Duration.
/// </summary>
public void SurfaceCreated(ISurfaceHolder holder)
{
Console.WriteLine("Surface.Created");

TVVideoPlayer.SetDisplay(holder);
((IVideoPlayerController)Element).Duration = TimeSpan.FromMilliseconds(TVVideoPlayer.Duration);
}

/// <summary>
/// Holder destruction releases the player just as texture destruction does.
/// </summary>
public void SurfaceDestroyed(ISurfaceHolder holder)
{
isVideoDestroyed = true;
Console.WriteLine("Surface.Destroyed");
RemoveVideo();
}

}
#endregion
}
