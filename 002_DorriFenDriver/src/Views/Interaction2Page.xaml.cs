/*
 * Plays a video ad with a progress bar (adTimer) that follows the remaining play time, and pauses
 * it to show swipe or tap interaction views. Playback starts in OnAd_VideoReady or the first
 * VideoPlayer_OnPlay, which read the ad duration and call RunTimer. Timer ticks and adTimer
 * endings go to AdTimer_OnEnded, which either shows an interaction or, once adFinished is set,
 * navigates back with the result. Pausing saves progress and remaining time in fields that
 * RunTimer reuses on resume. Static fields are shared by every instance of the page, so the
 * constructor resets them.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using DorriFen.Driver.ViewModels;

namespace DorriFen.Driver.Views
{
    public partial class Interaction2Page : ContentPage
    {
        /// <summary>
        /// The interaction view currently shown at index 0 of mainGrid; it is replaced on each
        /// AddInteractionView2 call.
        /// </summary>
        BaseInteractionView2 interactionView;

		private double initialWidth;

		private bool isPaused;
		private bool isFinished;
		private bool firstOnEnded = false;
		private bool adFinished = false;
        private bool isLoading = false;
        private bool isReady = true;
        
        /// <summary>
        /// Ad length and time still to play, both in milliseconds, set from the video duration and
        /// recomputed on each pause.
        /// </summary>
        uint totalDuration = 0;
        uint totalRemainingDuration = 0;

        //ms
        private const uint baseTime = 10000;

        static bool isFirstRun = false;
        static bool afterFirstRun = false;

        //Fields for the timer if it's paused in between.
        static double currentProgress = 0;
        static uint currentTimeRemaining = baseTime;

        /// <summary>
        /// Drives the periodic calls to AdTimer_OnEnded through Timer_Elapsed.
        /// </summary>
        private Timer timer = new Timer(10);
        private System.Timers.Timer stimer = new System.Timers.Timer(10);
        private AnimationStatus currentAnimationStatus = AnimationStatus.Stopped;

        Interaction2PageViewModel viewModel;

        public Interaction2Page()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);

            // Null-conditional because the player is used here before any other setup.
            videoPlayer?.StartRunning(true);

            isFirstRun = true;
            afterFirstRun = isLoading = false;

            // Kept as the starting width of the ad stack.
            initialWidth = assessmentStack.WidthRequest;

            adTimer.OnEnded += AdTimer_OnEnded;
            timer.Elapsed += Timer_Elapsed;
            //Make sure these are default values since it's static.
            currentProgress = 0;
            currentTimeRemaining = baseTime;
		}


        /// <summary>
        /// Clearing BindingContext in OnDisappearing also runs this, and the as-cast then gives
        /// null, so AdTimer_OnEnded no longer navigates.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            Console.WriteLine("BindingContextChanged!!");

            viewModel = this.BindingContext as Interaction2PageViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            videoPlayer.Position = TimeSpan.FromMilliseconds(0);
        }

        /// <summary>
        /// Stops the timer and removes event handlers so a hidden page no longer reacts to ticks or
        /// playback events.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            timer.Stop();

            //nullify the binding to allow GC Cleanup
            BindingContext = null;

            adTimer.OnEnded -= AdTimer_OnEnded;
			timer.Elapsed -= Timer_Elapsed;

            videoPlayer.OnPlay -= VideoPlayer_OnPlay;
			videoPlayer.OnPause -= VideoPlayer_OnPause;
            currentTimeRemaining = 0;
            totalRemainingDuration = 0;
        }

        /// <summary>
        /// Sets isLoading while the player reports NotReady and clears it once playback starts.
        /// </summary>
        void OnUpdate_Status(object sender, EventArgs e)
        {
            switch (videoPlayer.Status)
            {
                case VideoStatus.Playing:
                    {
                        if (isLoading)
                        {
                            isLoading = false;
                        }
                        break;
                    }
                case VideoStatus.NotReady:
                    {
                        if (!isLoading)
                        {
                            isLoading = true;
                        }
                        break;
                    }
            }
        }


        /// <summary>
        /// Only the first ready event starts playback; isFirstRun is cleared here, so the same
        /// setup in VideoPlayer_OnPlay does not run again.
        /// </summary>
        void OnAd_VideoReady(object sender, EventArgs e)
        {
            if (isFirstRun)
            {
                videoPlayer.Play();
                //Start the timer initially and run it for the first time.
                Console.WriteLine("FIRST RUN!");
                //This is the total duration and remaining duration for the ad
				totalDuration = totalRemainingDuration = checked((uint)videoPlayer.Duration.TotalMilliseconds);
                isFirstRun = false;
                RunTimer(0.0, totalDuration, AnimationStatus.Stopped);
            }
        }

        void Timer_Elapsed(object sender, EventArgs e)
        {
            AdTimer_OnEnded(AnimationStatus.Paused);
        }

        void Stimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            AdTimer_OnEnded(AnimationStatus.Paused);
        }

        /// <summary>
        /// Common handler for timer ticks and adTimer endings: it starts an interaction while the
        /// ad is still running, or returns to the previous page once adFinished is set.
        /// </summary>
        async void AdTimer_OnEnded(AnimationStatus animationStatus)
        {
            // Offsets the ad stack moves by: index 0 moves it right, index 1 moves it left;
            // Random.Next(0, 2) picks 0 or 1.
            double[] posX = {
                ScaleCS.ScaleWidth(100),
                -ScaleCS.ScaleWidth(100)
            };

            var randomInt = new Random();

            // The null check adds the pause handler only when none is attached, so repeated calls
            // do not stack it.
            if (videoPlayer.OnPause == null)
                videoPlayer.OnPause += VideoPlayer_OnPause;

            playButton.IsVisible = true;
            if (!adFinished)
            {
                int position;
                switch (animationStatus)
                {
                    case AnimationStatus.Stopped:
                        // A full-width stack means no interaction is showing; shrinking it by
                        // ScaleWidth(96) makes this check false until ContinueViewing restores the
                        // width, so repeated calls cannot add a second interaction.
                        if (assessmentStack.WidthRequest == App.ScreenHeight)
                        {
                            videoPlayer.Pause();
                            isFinished = true;
                            //Forbid pause to it doesn't call the OnEnded method.
                            isReady = false;
                            assessmentStack.WidthRequest -= ScaleCS.ScaleWidth(96);
                            position = randomInt.Next(0, 2);
                            await assessmentStack.TranslateTo(posX[position], 0, 250);
                            AddInteractionView2(position);
                        }
                        break;
                    case AnimationStatus.Paused:
                        playButton.IsVisible = true;
                        // After a pause, the first call only re-arms the play handler and clears
                        // the flag instead of starting an interaction.
                        if (firstOnEnded)
                        {
                            videoPlayer.OnPlay += VideoPlayer_OnPlay;
                            firstOnEnded = false;
                        }
                        else
						{
							if (assessmentStack.WidthRequest == App.ScreenHeight)
							{
                                videoPlayer.Pause();
                                isFinished = true;
                                //Forbid pause to it doesn't call the OnEnded method.
                                isReady = false;
                                assessmentStack.WidthRequest -= ScaleCS.ScaleWidth(96);
                                position = randomInt.Next(0, 2);
                                await assessmentStack.TranslateTo(posX[position], 0, 250);
                                AddInteractionView2(position);
							}
						}
                        break;
                }
            }
            else if(viewModel != null)
            {
                // Sends finished_viewing and the ad back through Prism navigation after resetting
                // orientation.
                timer.Stop();
                var navParams = new Prism.Navigation.NavigationParameters();
                navParams.Add("finished_viewing", true);
                navParams.Add("advertisement", viewModel.advertisement);
                
                viewModel.SetOrientation();

                await viewModel._navigationService.GoBackAsync(navParams);
            }
        }

        /// <summary>
        /// Builds an interaction view on the side given by position with a random up or down
        /// direction, and inserts it first in mainGrid.
        /// </summary>
        void AddInteractionView2(int position)
        {
            var randomInt = new Random();
            var randomInt2 = randomInt.Next(0, 2);

			var directions = new InteractionDirection[]{
                                    InteractionDirection.GoingDown,
                                    InteractionDirection.GoingUp
            };

            interactionView = InteractionView2Factory.Get(1, position, directions[randomInt2], 1);
            interactionView.CompleteInteraction += ContinueViewing;


            mainGrid.Children.Insert(0, interactionView);
        }

        /// <summary>
        /// Expects the interaction view to still be at index 0; inserting another child at the
        /// front first would remove the wrong one.
        /// </summary>
        void RemoveTapSwipe()
        {
            interactionView.CompleteInteraction -= ContinueViewing;
            mainGrid.Children.RemoveAt(0);
        }

        /// <summary>
        /// Undoes AddInteractionView2: clears the block on the animation, restores full width,
        /// slides the stack back, resumes playback and removes the interaction view.
        /// </summary>
        async void ContinueViewing()
        {
            isReady = true;
            isFinished = false;
            assessmentStack.WidthRequest = App.ScreenHeight;
            await assessmentStack.TranslateTo(0, 0, 250);
            if (videoPlayer.OnPlay == null)
                videoPlayer.OnPlay += VideoPlayer_OnPlay;
            videoPlayer.Play();
            RemoveTapSwipe();
        }

        /// <summary>
        /// Stores the state in the static fields, then starts the tick timer and, if allowed,
        /// animates adTimer from the saved progress to 1 over the saved time.
        /// </summary>
        void RunTimer(double progress, uint timeRemaining, AnimationStatus animationStatus)
        {
            //Save the fields globally
            currentProgress = progress;
            currentTimeRemaining = timeRemaining;
            currentAnimationStatus = animationStatus;

            // With less than baseTime left, the ad counts as finished, and the next
            // AdTimer_OnEnded navigates back; for example 8000 ms left sets adFinished.
            if (totalRemainingDuration < baseTime)
                adFinished = true;
                
            if (!timer.IsRunning)
            {
                timer.Start(0);
            }
            // isReady is false while an interaction is shown, which keeps the bar from restarting
            // behind it.
            if (!adTimer.IsAnimating && isReady)
            {
                isPaused = false;
                adTimer.Progress = currentProgress;
                adTimer.ProgressTo(1, currentTimeRemaining, Easing.Linear, currentAnimationStatus);
            }
        }

		void PauseTimer()
		{
			Console.WriteLine("\n");
			// Skipped while an interaction is showing (isFinished) or when already paused, so the
			// remaining time is computed once per pause.
			if (!isFinished && !isPaused) {
				System.Console.WriteLine("Player is Paused!");
                firstOnEnded = true;
                currentProgress = adTimer.Progress;
                currentAnimationStatus = AnimationStatus.Paused;

                //when we pause; get the total duration - totalRemainingDuration = (totalDuration - video.Position). This will be assigned to the totalRemainingDuration.
                totalRemainingDuration = checked(totalDuration - (uint)videoPlayer.Position.TotalMilliseconds);
                currentTimeRemaining = totalRemainingDuration;
                Console.WriteLine("Current Time Remaining: {0}", totalRemainingDuration);

				// The animation is cancelled at progress 0, then the saved progress is restored so
				// the bar keeps its place.
				adTimer.Progress = 0;
				adTimer.CancelAnimation(currentAnimationStatus);
				adTimer.Progress = currentProgress;
				Console.WriteLine("Progress Timer Animation Cancelled");
                isPaused = isReady = true;
			}
		}

		/// <summary>
		/// Detaches itself, so it runs once per play; AdTimer_OnEnded and ContinueViewing attach it
		/// again.
		/// </summary>
		void VideoPlayer_OnPlay()
		{
            System.Console.WriteLine("\n");
			System.Console.WriteLine("VIDEO PLAYER PLAYED");
			playButton.IsVisible = false;
            videoPlayer.OnPlay -= VideoPlayer_OnPlay;
			if (videoPlayer.OnPause == null)
				videoPlayer.OnPause += VideoPlayer_OnPause;
                
            // On the very first play this sets up the duration and timer itself if OnAd_VideoReady
            // has not done so yet.
            if (!isFirstRun)
            {
                //If we are still on the first iteration for it to play, do not call RunTimer, cause when OnEnded will reset it to zero, and trigger the first RunTimer call on OnEnded.
                if (!afterFirstRun)
                {
                    afterFirstRun = true;
                    if (isPaused)
                    {
                        RunTimer(currentProgress, currentTimeRemaining, currentAnimationStatus);
                    }
                }
                else
                {
                    RunTimer(currentProgress, currentTimeRemaining, currentAnimationStatus);
                }
            }
            else
            {

            totalDuration = totalRemainingDuration = checked((uint)videoPlayer.Duration.TotalMilliseconds);
				isFirstRun = false;
                RunTimer(0, totalDuration, AnimationStatus.Stopped);
            }
		}

        /// <summary>
        /// Detaches itself like VideoPlayer_OnPlay, stops the ticks and saves the progress state.
        /// </summary>
        void VideoPlayer_OnPause()
        {
            //Fixes weird bug when watching 2 ad movies after each other - sometimes it starts at 1% sometimes 0.0%
            if (totalRemainingDuration < 15000)
                adFinished = false;

            videoPlayer.OnPause -= VideoPlayer_OnPause;
            timer.Stop();                
		    PauseTimer();
        }
    }
}
