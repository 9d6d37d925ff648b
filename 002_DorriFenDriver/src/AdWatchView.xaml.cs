/*
 * Plays a video advertisement inside a Grid, runs a progress animation over the video's length
 * and, while it plays, pops up gesture interactions the viewer must finish before a countdown runs
 * out. Changing IsPlaying is the main switch: OnPropertyChanged sends each change to
 * OnPlayCommand, which either starts the player, the progress animation and the interaction
 * schedule, or tears all of them down. The interaction schedule loops through VideoPlayer_OnPlay,
 * Timer_Elapsed, AddInteraction and the completion or timeout handlers. When the progress
 * animation ends with AdFinished still set, the view model is told the ad was watched; a missed
 * interaction clears AdFinished first. The Orientation property also switches the grid layout
 * between portrait and landscape.
 */
using DorriFen.Driver.Helpers;
using Xamarin.Forms;
using DorriFen.Driver.ViewModels;
using DorriFen.Driver.Models;
using System;
using Prism.Commands;
using System.Threading.Tasks;
using System.Threading;
using System.Runtime.CompilerServices;
using Plugin.DeviceOrientation.Abstractions;
using FFImageLoading.Forms;

namespace DorriFen.Driver
{
    public partial class AdWatchView : Grid
    {
        #region Fields

        /// <summary>
        /// Must be true when the progress animation ends for the view to be reported as complete;
        /// set when playback starts and cleared on stop or on an interaction timeout.
        /// </summary>
        bool AdFinished = false;

        uint totalDuration;

        /// <summary>
        /// Set to the video length in milliseconds at each start, so a value under baseTime means a
        /// clip shorter than 10 seconds.
        /// </summary>
        uint totalRemainingDuration;
        const uint baseTime = 10000;

        /// <summary>
        /// Static, so every instance shares one progress and remaining time; the constructor resets
        /// both for each new view.
        /// </summary>
        static double currentProgress = 0;
        static uint currentTimeRemaining = baseTime;

        AnimationStatus currentAnimationStatus = AnimationStatus.Stopped;
        /// <summary>
        /// Schedules when the next gesture interaction appears; VideoPlayer_OnPlay picks its
        /// interval from interactionTapCounter.
        /// </summary>
        TimerV2 timer = new TimerV2(5);

        Timer interactionTimer = new Timer(5);
        Random randomGenerator = new Random();

        /// <summary>
        /// Seconds allowed to finish one interaction; RunInteractionTimer turns it into a 5000 ms
        /// countdown animation.
        /// </summary>
        int interactionTimerMax = 5;
        int addInteractionTimerMax = 11;
        int addInteractionTimerMin = 5;
        /// <summary>
        /// How many interactions were finished during this playback; picks the case used for the
        /// next interval in VideoPlayer_OnPlay and is reset when playback starts.
        /// </summary>
        int interactionTapCounter = 0;
        /// <summary>
        /// Running total of the interval values handed to the interaction timer, used to place
        /// later interactions.
        /// </summary>
        int videoDuration = 0;

        /// <summary>
        /// Read by the countdown's end action to tell a finished interaction from a timeout.
        /// </summary>
        bool iteractionCompleted;


        #endregion


        public static readonly BindableProperty AdvertisementProperty =
                    BindableProperty.Create(nameof(Advertisement), typeof(AdsModel), typeof(AdWatchView), null, BindingMode.TwoWay);

        public static readonly BindableProperty SourceVideoProperty =
            BindableProperty.Create(nameof(SourceVideo), typeof(string), typeof(AdWatchView), null, BindingMode.TwoWay);

        public static readonly BindableProperty ViewModelProperty =
            BindableProperty.Create(nameof(ViewModel), typeof(GetRewardsPageViewModel), typeof(AdWatchView), null, BindingMode.TwoWay);

        /// <summary>
        /// One-way by default; every change is routed through OnPropertyChanged to OnPlayCommand.
        /// </summary>
        public static readonly BindableProperty IsPlayingProperty =
            BindableProperty.Create(nameof(IsPlaying), typeof(bool), typeof(AdWatchView), false, BindingMode.OneWay);

        public static readonly BindableProperty PlayCommandProperty =
            BindableProperty.Create(nameof(PlayCommand), typeof(Command), typeof(AdWatchView), null, BindingMode.TwoWay);

        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(DeviceOrientations), typeof(AdWatchView), DeviceOrientations.Portrait, BindingMode.TwoWay);

        public static readonly BindableProperty RowValueProperty =
            BindableProperty.Create(nameof(RowValue), typeof(int), typeof(AdWatchView), 1, BindingMode.TwoWay);

        public static readonly BindableProperty RowSpanValueProperty =
            BindableProperty.Create(nameof(RowSpanValue), typeof(int), typeof(AdWatchView), 1, BindingMode.TwoWay);

        /// <summary>
        /// The default value is a single AdvertisementTimer instance created once for the property.
        /// </summary>
        public static readonly BindableProperty adTimerProperty =
            BindableProperty.Create(nameof(adTimer), typeof(AdvertisementTimer), typeof(AdWatchView), new AdvertisementTimer(), BindingMode.TwoWay);


        public AdsModel Advertisement
        {
            get => (AdsModel)GetValue(AdvertisementProperty);
            set => SetValue(AdvertisementProperty, value);
        }

        public string SourceVideo
        {
            get => (string)GetValue(SourceVideoProperty);
            set => SetValue(SourceVideoProperty, value);
        }

        public GetRewardsPageViewModel ViewModel
        {
            get => (GetRewardsPageViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public bool IsPlaying
        {
            get => (bool)GetValue(IsPlayingProperty);
            set => SetValue(IsPlayingProperty, value);
        }

        public Command PlayCommand
        {
            get => (Command)GetValue(PlayCommandProperty);
            set => SetValue(PlayCommandProperty, value);
        }

        public DeviceOrientations Orientation
        {
            get => (DeviceOrientations)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public int RowValue
        {
            get => (int)GetValue(RowValueProperty);
            set => SetValue(RowValueProperty, value);
        }

        public int RowSpanValue
        {
            get => (int)GetValue(RowSpanValueProperty);
            set => SetValue(RowSpanValueProperty, value);
        }

        public AdvertisementTimer adTimer
        {
            get => (AdvertisementTimer)GetValue(adTimerProperty);
            set => SetValue(adTimerProperty, value);
        }

        #region View Life cycle

        /// <summary>
        /// Clears the shared static progress so a new view starts its animation from zero, and
        /// wires PlayCommand to the same start/stop method used by IsPlaying changes.
        /// </summary>
        public AdWatchView()
        {
            App.Log("start Constructing AdWatch");
            InitializeComponent();

            currentProgress = 0d;
            currentTimeRemaining = baseTime;

            videoPlayer?.StartRunning(true);

            PlayCommand = new Command(OnPlayCommand);
            App.Log("Finished Constructing AdWatch");
        }

        /// <summary>
        /// Dispatches on which bindable property changed; Orientation and adTimer are matched by
        /// nameof, which equals their PropertyName.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName.Equals(AdvertisementProperty.PropertyName))
            {
                if (Advertisement != null)
                {
                    App.Log("NEW ADS");
                    SourceVideo = SourceVideo;

                    // Loading a new source makes the player prepare the clip, which later raises
                    // OnAd_VideoReady.
                    videoPlayer.Source = VideoSource.FromUri(Advertisement.video);
                }
            }
            else if (propertyName.Equals(IsPlayingProperty.PropertyName))
            {
                // Passing IsPlaying only fills the unused parameter; OnPlayCommand reads the
                // property itself.
                OnPlayCommand(IsPlaying);
            }
            else if (propertyName.Equals(nameof(Orientation)))
            {
                // Portrait keeps the video in the middle row with rows 0 and 2 at a scaled height
                // of 32 and removes any spacing.
                if(Orientation == DeviceOrientations.Portrait)
                {
                    var rowDefinition = RowDefinitions[0];
                    RowDefinitions[2].Height = rowDefinition.Height = ScaleCS.ScaleHeight(32);
                    RowValue = 1;
                    RowSpanValue = 1;
                    this.BackgroundColor = Color.Transparent;
                    videoPlayer.Margin = new Thickness(0);
                    thumbNail.Margin = new Thickness(0);
                    this.Padding = new Thickness(ScaleCS.ScaleWidth(0), 0,
                        ScaleCS.ScaleWidth(0), ScaleCS.ScaleHeight(0));
                }
                else
                {
                    // Landscape makes all three rows star-sized and spans the video from row 0
                    // across all 3 rows on a dark background, with 50-unit scaled margins on the
                    // left, top and right.
                    var rowDefinition = RowDefinitions[0];
                    RowDefinitions[2].Height = rowDefinition.Height = GridLength.Star;
                    RowValue = 0;
                    RowSpanValue = 3;
                    this.BackgroundColor = Color.FromHex("#191919");
                    videoPlayer.Margin = new Thickness(ScaleCS.ScaleWidth(50), ScaleCS.ScaleHeight(50),
                        ScaleCS.ScaleWidth(50), 0);
                    thumbNail.Margin = new Thickness(ScaleCS.ScaleWidth(50), ScaleCS.ScaleHeight(50),
                        ScaleCS.ScaleWidth(50), 0);
                    // Extra side and bottom padding is applied only when App.IsAddNavHeight is
                    // true.
                    this.Padding = App.IsAddNavHeight == true ? new Thickness(
                        ScaleCS.ScaleWidth(26),
                        0,
                        ScaleCS.ScaleWidth(26),
                        ScaleCS.ScaleHeight(20)) : new Thickness(0);
                }

            }
            else if (propertyName.Equals(nameof(adTimer)))
            {
                // Hooks the end of the progress animation to this view; this happens only when
                // adTimer is assigned, and each assignment adds one handler.
                this.adTimer.OnEnded += AdTimer_OnEnded;
            }
        }


        /// <summary>
        /// Acts only when the clip is ready and not already playing.
        /// </summary>
        async void OnPlayVideo_Tapped(object sender, EventArgs e)
        {
            if (videoPlayer.IsVideoReady && !IsPlaying)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    App.Log("VIDEO PLAYING : TRUE");
                    ViewModel.IsVideoLoading = true;
                    // On Android the source is cleared and, after a 100 ms pause, set again, so
                    // the clip reloads and playback starts from OnAd_VideoReady instead of from
                    // here.
                    videoPlayer.Source = null;

                    await Task.Delay(100);
                    videoPlayer.Source = VideoSource.FromUri(Advertisement.video);
                }
                else
                {
                    // Since IsPlaying is false here, this sets it to true and starts playback
                    // through OnPropertyChanged.
                    IsPlaying = !IsPlaying;
                }

                
            }

        }


        /// <summary>
        /// The start branch runs when IsPlaying is true and the stop branch when it is false; the
        /// parameter is not read.
        /// </summary>
        void OnPlayCommand(object obj = null)
        {

            if (IsPlaying)
            {
                Console.WriteLine("FIRST RUN!");
                interactionTapCounter = 0;
                iteractionCompleted = false;

                AdFinished = true;
                playButton.IsVisible = false;
                videoPlayer.Play();

                // Duration is in milliseconds; a 30 s clip gives 30000 for both fields and a 30000
                // ms progress animation.
                totalDuration = totalRemainingDuration = (uint)videoPlayer.Duration.TotalMilliseconds;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    App.Log($"Duration of ad: {totalDuration}");
                    // On iOS the timer starts only when the player already reports a positive
                    // duration; other platforms start it unconditionally.
                    if (totalDuration > 0)
                    {
                        // runs the timer
                        RunTimer(0, totalDuration, AnimationStatus.Stopped);

                        Console.WriteLine($"FIRST RUN!: total Duration: {totalDuration} | Videos Total Duration: {(uint)videoPlayer.Duration.TotalMilliseconds}");


                    }
                }
                else
                {
                    RunTimer(0, totalDuration, AnimationStatus.Stopped);
                }
            }
            else
            {
                App.Log("VIDEO PLAYING : FALSE");
                // Clearing AdFinished before stopping keeps a cancelled animation from being
                // counted as a completed view.
                AdFinished = false;

                InteractionViewFactory.Stop();
                iteractionCompleted = false;
                StopInteractionTimer();
                playButton.IsVisible = true;
                videoPlayer.Stop();
                StopTimer();
                ViewModel.GestureText = "";
            }
        }

        /// <summary>
        /// Player-ready handler; it also starts playback when the view model says the video ad
        /// should be shown.
        /// </summary>
        void OnAd_VideoReady(object sender, EventArgs e)
        {
            ViewModel.IsVideoLoading = false;
            ViewModel.IsVideoReady = true;

            if (ViewModel.IsShowVideoAd)
            {
                ViewModel.IsPlaying = true;
            }
        }

        /// <summary>
        /// Counts the ad as watched only when the animation ended normally, playback was not
        /// cancelled and the player has a real duration.
        /// </summary>
        void AdTimer_OnEnded(AnimationStatus animationStatus)
        {
            App.Log($"DURATION : {videoPlayer.Duration.TotalMilliseconds}");
            if (animationStatus == AnimationStatus.Stopped && AdFinished)
            {
                if (videoPlayer.Duration.TotalMilliseconds > 0)
                {
                    double[] thing = new double[2]
                    {
                        ScaleCS.ScaleWidth(100),
                        -ScaleCS.ScaleWidth(100)
                    };

                    Random random = new Random();
                    // Setting IsPlaying to false runs the stop branch of OnPlayCommand, which
                    // stops the video, timers and interactions.
                    IsPlaying = false;
                    timer.Stop();
                    InteractionViewFactory.Stop();
                    ViewModel.GestureText = "";
                    // An ad with status "Unwatched" is reported through SuccessAdViewing; any
                    // other status goes to AlreadyWatchedAdSuccessViewing.
                    if (Advertisement.status == "Unwatched")
                    {
                        App.Log("UNWATCHED");
                        ViewModel.SuccessAdViewing(Advertisement);
                    }
                    else
                    {
                        ViewModel.AlreadyWatchedAdSuccessViewing();
                    }

                }


            }

        }

        /// <summary>
        /// Saves the starting point in the shared static fields, starts the interaction schedule
        /// and then animates adTimer from that progress up to 1.
        /// </summary>
        void RunTimer(double progress, uint timeRemaining, AnimationStatus animationStatus)
        {

            currentProgress = progress;

            currentTimeRemaining = timeRemaining;

            currentAnimationStatus = animationStatus;

            // For a clip under 10 seconds, e.g. 8000 ms, AdFinished is set here as well.
            if (totalRemainingDuration < baseTime)
            {
                AdFinished = true;
            }
            // A timer started with 0 here is stopped and restarted with a real interval right away
            // by VideoPlayer_OnPlay.
            if (timer.IsRunning == false)
            {
                timer.Start(0);
            }

            VideoPlayer_OnPlay();

                // No second animation starts while one is running or before the clip is ready.
                if (!this.adTimer.IsAnimating && videoPlayer.IsVideoReady)
                {
                    this.adTimer.Progress = currentProgress;
                    this.adTimer.ProgressTo(1, currentTimeRemaining, Easing.Linear, currentAnimationStatus);
                }   
        }

        /// <summary>
        /// Shows the text given by the interaction view.
        /// </summary>
        void InteractionShowed_Action(string obj)
        {
            ViewModel.GestureText = obj;
        }

        /// <summary>
        /// Restarts the interaction countdown.
        /// </summary>
        void InteractionDesctroy_Action()
        {
            RunInteractionTimer();
        }

        void InteractionCompleted_EventHandler(object sender, EventArgs e)
        {
            Console.WriteLine("Interaction Completed");
            ViewModel.GestureText = null;
        }

        /// <summary>
        /// Cancels the progress animation with the status it was started with and puts the bar back
        /// at zero.
        /// </summary>
        void StopTimer()
        {
            Console.WriteLine("Player is Stop!");

            adTimer.CancelAnimation(currentAnimationStatus);

            adTimer.Progress = 0;

            timer.Stop();
        }

        /// <summary>
        /// Schedules the next interaction; it runs at playback start and again after each completed
        /// interaction.
        /// </summary>
        void VideoPlayer_OnPlay()
        {
            Console.WriteLine("OnPlay");
            ViewModel.GestureText = null;
            if (timer.IsRunning)
            {
                timer.Stop();
            }
            // Removing before adding keeps exactly one Elapsed handler, since Timer_Elapsed
            // detaches itself after each firing.
            timer.Elapsed -= Timer_Elapsed;
            timer.Elapsed += Timer_Elapsed;
            // Case 0 picks a random first interval; case 1 adds 11 and picks a random interval to
            // a limit of 50; case 2 fills up to 70; later cases add 20 each.
            switch (interactionTapCounter)
            {
                case 0:
                    // Random.Next excludes its upper bound, so the first interval is 7 to 24.
                    videoDuration = randomGenerator.Next(7, 25);
                    App.Log($"INTERACTION DURATION : {videoDuration}");
                    timer.Start(videoDuration);
                    break;
                case 1:
                    // Example: a first interval of 10 becomes 21, the next interval is drawn from
                    // 11 to 28, say 15, and videoDuration becomes 36; Random.Next needs 50 -
                    // videoDuration to be at least 11, so videoDuration must be at most 39 after
                    // adding 11.
                    videoDuration = videoDuration + 11;
                    var interval = randomGenerator.Next(11, (50 - videoDuration));
                    videoDuration = videoDuration + interval;
                    App.Log($"INTERACTION DURATION : {videoDuration}");
                    timer.Start(interval);
                    break;
                case 2:
                    // Example: with videoDuration at 36 the timer gets 50 - 36 + 20 = 34, and
                    // videoDuration is then fixed at 70.
                    App.Log($"INTERACTION DURATION : {(50 - videoDuration) + 20}");
                    timer.Start((50 - videoDuration) + 20);
                    videoDuration = 70;
                    break;
                default:
                    videoDuration = videoDuration + 20;
                    App.Log($"INTERACTION DURATION : {videoDuration}");
                    timer.Start(20);
                    break;
            }

        }

        /// <summary>
        /// Timeout path: clears AdFinished so the ad is not counted, removes the interaction and
        /// stops playback through IsPlaying.
        /// </summary>
        void InteractionTimer_Elapsed(object sender, EventArgs e)
        {
            Console.WriteLine("Interaction TimeOut");
            AdFinished = false;
            ViewModel.GestureText = null;
            InteractionViewFactory.Stop();
            IsPlaying = false;
            StopInteractionTimer();
            ViewModel.GestureText = "";
        }

        /// <summary>
        /// The factory builds the interaction for this view and returns the text shown for it; the
        /// countdown is then restarted from zero.
        /// </summary>
        void AddInteraction()
        {
            Console.WriteLine("Interaction Added");
            ViewModel.GestureText = InteractionViewFactory.Create(this, InteractionView_InteractionCompleted);
            StopInteractionTimer();
            RunInteractionTimer();
        }

        /// <summary>
        /// Animates ViewModel.InteractionTimerWidth from 0 to a scaled 122 over the allowed time,
        /// updating every 16 ms.
        /// </summary>
        void RunInteractionTimer()
        {
            Action<double> callback = (input) =>
            {
                ViewModel.InteractionTimerWidth = input;
            };
            double start = 0;
            double end = ScaleCS.ScaleWidth(122);
            uint rate = 16;
            // 5 seconds becomes 5000 ms.
            uint length = (uint)interactionTimerMax * 1000;
            Easing easing = Easing.Linear;
            // Aborts any earlier countdown under the same "RunTimer" key so only one runs.
            StopInteractionTimer();
            this.Animate("RunTimer", callback, start, end, rate, length, easing, InteractionTimer_AnimeEndAction);
            interactionTimer.Start(interactionTimerMax);
        }

        /// <summary>
        /// Stops both the "RunTimer" countdown animation and the interaction timer, and clears the
        /// completion flag.
        /// </summary>
        void StopInteractionTimer()
        {
            if (this.AnimationIsRunning("RunTimer"))
            {
                this.AbortAnimation("RunTimer");
            }
            if (interactionTimer.IsRunning)
            {
                interactionTimer.Stop();
            }

            iteractionCompleted = false;
        }

        /// <summary>
        /// End action of the countdown animation; if the interaction was not finished it is treated
        /// as a timeout.
        /// </summary>
        void InteractionTimer_AnimeEndAction(double arg1, bool arg2)
        {
            App.Log($"TIME TIME: {arg1}");
            if (!iteractionCompleted)
            {
                iteractionCompleted = false;
                timer.Elapsed -= Timer_Elapsed;
                InteractionTimer_Elapsed(null, null);
            }
            else
            {
                // Adds whole seconds from arg1, e.g. 1500 adds 1.
                videoDuration = videoDuration + (int)(arg1 / 1000);
            }
        }

        /// <summary>
        /// Counts the interaction, moves on to the next schedule case and detaches from the sending
        /// view so it cannot be counted twice.
        /// </summary>
        void InteractionView_InteractionCompleted(object sender, EventArgs e)
        {
            interactionTapCounter++;
            // StopInteractionTimer below resets this flag to false, so it reads true only during
            // that call.
            iteractionCompleted = true;
            Console.WriteLine("Interaction Completed");
            ViewModel.GestureText = null;
            InteractionViewFactory.Stop();
            StopInteractionTimer();
            VideoPlayer_OnPlay();

            (sender as Controls.VideoInteractionView).InteractionCompleted -= InteractionView_InteractionCompleted;
        }

        /// <summary>
        /// Detaches itself first so each scheduled interval adds just one interaction.
        /// </summary>
        void Timer_Elapsed(object sender, EventArgs e)
        {
            timer.Elapsed -= Timer_Elapsed;
            AddInteraction();
        }

        void OnUpdate_Status(object sender, EventArgs e)
        {
        }
        #endregion
    }
}
