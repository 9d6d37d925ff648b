/*
 * Renders a VideoPreview element as a black, center-cropped ImageView showing a frame from the
 * element's video. When the element is attached, and again whenever VideoSource changes to a
 * non-empty value, a load reads the video's duration and a frame. It then writes the duration, a
 * PNG Thumbnail source and the frame size back onto the element. Loads can overlap, so each one
 * checks that the element still points at its URL before writing.
 */
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Views;
using Android.Widget;
using DorriFen.Driver;
using DorriFen.Driver.Droid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(VideoPreview), typeof(VideoPreviewRenderer))]
namespace DorriFen.Driver.Droid
{
	public class VideoPreviewRenderer : ViewRenderer<VideoPreview, Android.Widget.ImageView>, IDisposable
	{
		private Android.Widget.ImageView _imageView;
		private VideoPreview _element;

		public VideoPreviewRenderer(Android.Content.Context context)
			: base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<VideoPreview> e)
		{
			base.OnElementChanged(e);
			// The native view is built once, and later element changes reuse it.
			if (this.Control == null)
			{
				this._imageView = new Android.Widget.ImageView(this.Context);
				// -1 by -1 is match-parent in both directions.
				this._imageView.LayoutParameters = new ViewGroup.LayoutParams(-1, -1);
				this._imageView.SetBackgroundColor(Android.Graphics.Color.Black);
				this._imageView.SetScaleType(Android.Widget.ImageView.ScaleType.CenterCrop);
				this._imageView.SetAdjustViewBounds(true);
				this._imageView.SetMinimumWidth(100);
				this._imageView.SetMinimumHeight(100);
				this.SetNativeControl(this._imageView);
			}
			VideoPreview oldElement = e.OldElement;
			VideoPreview newElement = e.NewElement;
			if (newElement != null)
			{
				this._element = newElement;
				if (!string.IsNullOrEmpty(this._element.VideoSource))
				{
					this.RetrieveVideoThumbnail(this._element.VideoSource);
				}
			}
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == "VideoSource" && !string.IsNullOrEmpty(this._element.VideoSource))
			{
				this.RetrieveVideoThumbnail(this._element.VideoSource);
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			this._imageView.Dispose();
			this._imageView = (Android.Widget.ImageView)null;
		}

		/// <summary>
		/// Async void, so callers do not wait for it. Any failure is caught below and only logged,
		/// which leaves the element's earlier values in place.
		/// </summary>
		protected async void RetrieveVideoThumbnail(string url)
		{
			MediaMetadataRetriever mediaMetadataRetriever = null;
			try
			{
				mediaMetadataRetriever = new MediaMetadataRetriever();
				await mediaMetadataRetriever.SetDataSourceAsync(url, new Dictionary<string, string>());
				// A newer source has started its own load, and its values win.
				if (url != this._element.VideoSource)
					return;
				string duration = mediaMetadataRetriever.ExtractMetadata(MetadataKey.Duration);
				this._element.Duration = this.GetDuration(duration);
				// The time is in microseconds, so this asks for the sync frame nearest 0.1 ms into
				// the video.
				Bitmap bitmap = mediaMetadataRetriever.GetFrameAtTime(100L, Option.ClosestSync);
				MemoryStream mem = new MemoryStream();
				// PNG is lossless, so the quality value 80 has no effect.
				await bitmap.CompressAsync(Bitmap.CompressFormat.Png, 80, (Stream)mem);
				if (url != this._element.VideoSource)
				{
					bitmap.Dispose();
					return;
				}
				mem.Seek(0L, SeekOrigin.Begin);
				// Each load gets its own stream over the PNG bytes, since a loader reads and closes
				// the stream it is given.
				byte[] png = mem.ToArray();
				this._element.Thumbnail = ImageSource.FromStream((Func<Stream>)(() => (Stream)new MemoryStream(png)));
				this._imageView.SetImageBitmap(bitmap);
				// The element is sized to the frame's pixel dimensions.
				this._element.WidthRequest = (double)bitmap.Width;
				this._element.HeightRequest = (double)bitmap.Height;
				this._element.ThumbnailWidth = (double)bitmap.Width;
				this._element.ThumbnailHeight = (double)bitmap.Height;
				bitmap.Dispose();
			}
			catch (Exception ex)
			{
				App.Log(ex.Message, "RetrieveVideoThumbnail");
			}
			finally
			{
				// Runs on every path, including the early returns, so the retriever is released
				// each time.
				mediaMetadataRetriever?.Release();
			}
		}

		/// <summary>
		/// Turns a millisecond count into m:ss, or into h:mm:ss from one hour up. For example,
		/// 3725000 gives 3725 s, which is 1 h, 2 min and 5 s, so 1:02:05, and 65000 gives 1:05. A
		/// null or non-numeric value throws, and the caller's catch logs it.
		/// </summary>
		private string GetDuration(string duration)
		{
			int totalSeconds = int.Parse(duration) / 1000;
			int hours = totalSeconds / 3600;
			int minutes = (totalSeconds - hours * 3600) / 60;
			int seconds = totalSeconds - (hours * 3600 + minutes * 60);
			if (hours > 0)
				return string.Format("{0}:{1:00}:{2:00}", (object)hours, (object)minutes, (object)seconds);
			return string.Format("{0}:{1:00}", (object)minutes, (object)seconds);
		}
	}
}
