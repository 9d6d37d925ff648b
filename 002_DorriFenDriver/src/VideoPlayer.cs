/*
 * Gives a cross-platform video view whose playback is carried out by a platform renderer. The
 * shared side only raises request events and holds bindable state, while the renderer writes the
 * read-only Status and Duration through the IVideoPlayerController setters, which alone hold the
 * property keys. Each Status change reaches OnStatusChanged, which runs the OnPlay or OnPause
 * callback. StartRunning drives a timer whose ticks ask the renderer to refresh.
 */
using System;
using Xamarin.Forms;

namespace DorriFen.Driver
{
    /// <summary>
    /// Plays Source through the platform renderer. Play/Pause/Stop raise requests the renderer
    /// carries out; the renderer reports Status, Duration and Position back. While StartRunning(true)
    /// is on, UpdateStatus is raised every 100 ms so the renderer refreshes Status and Position.
    /// OnPlay runs when the status becomes Playing, OnPause when it goes from Playing to Paused.
    /// </summary>
    public class VideoPlayer : View, IVideoPlayerController
    {
        public static readonly BindableProperty AreTransportControlsEnabledProperty =
            BindableProperty.Create(nameof(AreTransportControlsEnabled), typeof(bool), typeof(VideoPlayer), true);
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(VideoPlayer), null);
        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(VideoPlayer), true);
        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(TimeSpan), typeof(VideoPlayer), TimeSpan.Zero);

        /// <summary>
        /// Read-only to bindings and page code. Only the explicit IVideoPlayerController setter can
        /// write it, because only that setter uses the key.
        /// </summary>
        static readonly BindablePropertyKey StatusPropertyKey = BindableProperty.CreateReadOnly(nameof(Status), typeof(VideoStatus),
            typeof(VideoPlayer), VideoStatus.NotReady, propertyChanged: OnStatusChanged);
        public static readonly BindableProperty StatusProperty = StatusPropertyKey.BindableProperty;

        static readonly BindablePropertyKey DurationPropertyKey = BindableProperty.CreateReadOnly(nameof(Duration), typeof(TimeSpan),
            typeof(VideoPlayer), TimeSpan.Zero);
        public static readonly BindableProperty DurationProperty = DurationPropertyKey.BindableProperty;

        public event EventHandler UpdateStatus;
        public event EventHandler VideoReady;
        public event EventHandler PlayRequested;
        public event EventHandler PauseRequested;
        public event EventHandler StopRequested;

        /// <summary>
        /// Plain delegates, not events, so assigning a callback replaces any earlier one.
        /// </summary>
        public Action OnPlay;
        public Action OnPause;

        /// <summary>
        /// Shared with the timer callback. The timer keeps running while this is true and stops on
        /// its first tick after it turns false.
        /// </summary>
        bool _isRunning;

        public bool AreTransportControlsEnabled
        {
            get { return (bool)GetValue(AreTransportControlsEnabledProperty); }
            set { SetValue(AreTransportControlsEnabledProperty, value); }
        }

        public VideoSource Source
        {
            get { return (VideoSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public bool AutoPlay
        {
            get { return (bool)GetValue(AutoPlayProperty); }
            set { SetValue(AutoPlayProperty, value); }
        }

        public TimeSpan Position
        {
            get { return (TimeSpan)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public VideoStatus Status => (VideoStatus)GetValue(StatusProperty);

        VideoStatus IVideoPlayerController.Status
        {
            get { return Status; }
            // Setting the same status again raises no change, so OnPlay does not run again.
            set { SetValue(StatusPropertyKey, value); }
        }

        public TimeSpan Duration => (TimeSpan)GetValue(DurationProperty);

        TimeSpan IVideoPlayerController.Duration
        {
            get { return Duration; }
            set { SetValue(DurationPropertyKey, value); }
        }

        /// <summary>Set by the renderer once the source is prepared, cleared when the source changes.</summary>
        public bool IsVideoReady { get; set; }

        /// <summary>
        /// Only raises the request; Status changes later, when the renderer reports it.
        /// </summary>
        public void Play() => PlayRequested?.Invoke(this, EventArgs.Empty);

        public void Pause() => PauseRequested?.Invoke(this, EventArgs.Empty);

        public void Stop() => StopRequested?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Lets the renderer raise VideoReady, since an event can only be invoked from inside its
        /// own class.
        /// </summary>
        public void InvokeVideoReady() => VideoReady?.Invoke(this, EventArgs.Empty);

        /// <summary>Starts (true) or stops (false) the 100 ms UpdateStatus ticks.</summary>
        public void StartRunning(bool run)
        {
            // Starts a timer only when one is not already running, so repeated StartRunning(true)
            // calls do not stack timers.
            if (run && !_isRunning)
            {
                Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                {
                    UpdateStatus?.Invoke(this, EventArgs.Empty);
                    // After StartRunning(false), one more tick still raises UpdateStatus before
                    // returning false ends the timer.
                    return _isRunning;
                });
            }
            _isRunning = run;
        }

        static void OnStatusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var player = (VideoPlayer)bindable;
            if ((VideoStatus)newValue == VideoStatus.Playing)
            {
                // Runs on every change into Playing, whatever the previous state, including
                // NotReady to Playing.
                player.OnPlay?.Invoke();
            }
            else if ((VideoStatus)newValue == VideoStatus.Paused && (VideoStatus)oldValue == VideoStatus.Playing)
            {
                // Reaching Paused from NotReady or Ready does not count as a pause.
                player.OnPause?.Invoke();
            }
        }
    }
}
