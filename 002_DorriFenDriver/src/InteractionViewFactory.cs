/*
 * Shows one shared video interaction view inside a parent layout at random intervals.
 * CreateWithTimer stores the parent, delays and callbacks in static fields and starts the show
 * timer. When that timer elapses, ShowInteraction adds the view, reports its gesture type and
 * starts the hide timer. Completing the interaction cancels the hide and schedules the next show,
 * while the hide timer elapsing tears everything down through StopWithTimer. Create and Stop use
 * the same view without timers, and Get builds gesture views by numeric id.
 */
using DorriFen.Driver.Controls;

using System;

using Xamarin.Forms;

namespace DorriFen.Driver
{
    public static class InteractionViewFactory
    {
        /// <summary>
        /// Ids other than 1 and 2 fall back to a plain BaseInteractionView, so an unknown id raises
        /// no error.
        /// </summary>
        public static BaseInteractionView Get(int id, InteractionDirection direction)
        {
            switch (id)
            {
                case 1: //TapSwipe
                    return new TapSwipe(direction);
                case 2: //TapPan
                    return new TapPan(direction);
                default:
                    return new BaseInteractionView();
            }
        }

        /// <summary>
        /// All state is static, so only one timed interaction exists at a time, and each
        /// CreateWithTimer call replaces the parent, delays and callbacks of the previous one.
        /// </summary>
        static VideoInteractionView videoInteraction = null;
        static Timer toShowInteractionTimer = null;
        static Timer toHideInteractionTimer = null;
        static int _secTimerToShow;
        static int _secTimerToDestroy;
        /// <summary>
        /// Lower bound of the random show delay. Random.Next excludes its upper bound, so a
        /// secTimerToShow of 10 gives a delay from 5 to 9, and a value below 5 makes Next throw.
        /// </summary>
        static int _secTimerToShow_Min = 5;
        static Random randomGen = new Random();

        private static Layout<View> _parent;

        private static Action<string> _InteractionShowed;
        private static Action _InteractionDesctroy;
        private static EventHandler _interactionCompletedHandler;


        public static string CreateWithTimer(Layout<View> parent, EventHandler interactionCompletedHandler, int secTimerToShow,int secTimerToDestroy, Action<string> InteractionShowed, Action InteractionDesctroy)
        {
            App.Log("PLAY :CreateWithTimer", "CreateWithTimer");

            _parent = parent;
            _interactionCompletedHandler= interactionCompletedHandler;
            _secTimerToShow= secTimerToShow;
            _secTimerToDestroy= secTimerToDestroy;
            _InteractionShowed= InteractionShowed; 
            _InteractionDesctroy= InteractionDesctroy;

            App.Log("PLAY :VIDEO INIT", "CreateWithTimer");
            if (videoInteraction == null)
            {
                videoInteraction = new VideoInteractionView();
            }
            else
            {
                videoInteraction.Set();
            }

            // The timers are built only once and kept across calls. Each later start passes the
            // show and hide delays again.
            if (toShowInteractionTimer == null)
            {
                toShowInteractionTimer = new Timer(randomGen.Next(_secTimerToShow_Min, secTimerToShow));
            }

            if (toHideInteractionTimer == null)
            {
                toHideInteractionTimer = new Timer(secTimerToDestroy);
            }

            App.Log("PLAY :TIMER INITS", "CreateWithTimer");
            StartTimerToShowInteraction();
            // StopWithTimer removes these handlers, so every start must add them again. The hide
            // handler is removed first, since the hide handler itself may have added it back.
            toHideInteractionTimer.Elapsed -= ToHideInteractionTimer_Elapsed;
            toHideInteractionTimer.Elapsed += ToHideInteractionTimer_Elapsed;

            // The view is not added to the parent here; that waits for the show timer, in
            // ShowInteraction.
            if (_interactionCompletedHandler != null)
            {
                videoInteraction.InteractionCompleted += _interactionCompletedHandler;
            }

            videoInteraction.InteractionCompleted += VideoInteraction_InteractionCompleted;
            return videoInteraction.GestureType;

        }

        /// <summary>
        /// Stops the view and both timers and unhooks the handlers this class added, so the next
        /// CreateWithTimer starts without stale subscriptions.
        /// </summary>
        public static void StopWithTimer()
        {
            App.Log("PLAY :StopWithTimer", "StopWithTimer");
            if (videoInteraction != null)
                videoInteraction.StopInteraction();

            if (toShowInteractionTimer != null)
                toShowInteractionTimer.Stop();

            if (toHideInteractionTimer != null)
                toHideInteractionTimer.Stop();

            // Before the first CreateWithTimer there are no timers, and so no handlers to remove.
            if (toShowInteractionTimer == null)
                return;

            App.Log("PLAY :DELEGATES REMOVED", "StopWithTimer");
            toShowInteractionTimer.Elapsed -= ToShowInteractionTimer_Elapsed;
            toHideInteractionTimer.Elapsed -= ToHideInteractionTimer_Elapsed;
            videoInteraction.InteractionCompleted -= VideoInteraction_InteractionCompleted;
            if (_interactionCompletedHandler != null)
            {
                videoInteraction.InteractionCompleted -= _interactionCompletedHandler;
            }
        }

        /// <summary>
        /// Shows the view immediately without timers. On Android a new view is built on each call;
        /// elsewhere the shared view is reset with Set. The caller's handler is not removed by
        /// Stop.
        /// </summary>
        public static string Create(Layout<View> parent, EventHandler eventHandler)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                videoInteraction = new VideoInteractionView();
            }
            else
            {
                if (videoInteraction == null)
                {
                    videoInteraction = new VideoInteractionView();
                }
                else
                {
                    videoInteraction.Set();
                }
            }

            videoInteraction.InteractionCompleted += eventHandler;

            parent.Children.Add(videoInteraction);
            return videoInteraction.GestureType;
        }

        /// <summary>
        /// Stops only the view's interaction; the timers and handlers set by CreateWithTimer stay
        /// as they are.
        /// </summary>
        public static void Stop()
        {
            if (videoInteraction != null)
                videoInteraction.StopInteraction();
        }

        private static void ToShowInteractionTimer_Elapsed(object sender, EventArgs e)
        {
            App.Log("PLAY :ToShowInteractionTimer_Elapsed", "ToShowInteractionTimer_Elapsed");
            ShowInteraction();
            // Removing the handler makes each start fire the show step only once;
            // StartTimerToShowInteraction adds it back for the next run.
            toShowInteractionTimer.Elapsed -= ToShowInteractionTimer_Elapsed;
        }

        /// <summary>
        /// Set resets the shared view before it is added to the parent again. Set also clears the
        /// completion handlers, so they are added again here.
        /// </summary>
        static void ShowInteraction()
        {
            App.Log("PLAY :INTERACTION SHOWED", "ShowInteraction");
            videoInteraction.Set();
            // Adding a null handler to an event has no effect, so no null check is needed here.
            videoInteraction.InteractionCompleted += _interactionCompletedHandler;
            videoInteraction.InteractionCompleted += VideoInteraction_InteractionCompleted;
            _parent.Children.Add(videoInteraction);

            // The callback is invoked without a null check, so CreateWithTimer must be given a
            // non-null one.
            _InteractionShowed.Invoke(videoInteraction.GestureType);

            // A hide countdown left over from an earlier show is stopped before the new one
            // starts.
            if (toHideInteractionTimer.IsRunning)
            {
                toHideInteractionTimer.Stop();
            }

            toHideInteractionTimer.Start(_secTimerToDestroy);
        }

        private static void ToHideInteractionTimer_Elapsed(object sender, EventArgs e)
        {
            App.Log($"PLAY :ToHideInteractionTimer_Elapsed", "ToHideInteractionTimer_Elapsed");

            // StopWithTimer removes this very handler, so it is added back just after. The show
            // timer stays stopped until CreateWithTimer runs again.
            StopWithTimer();

            toHideInteractionTimer.Elapsed += ToHideInteractionTimer_Elapsed;
            _InteractionDesctroy.Invoke();
        }

        static void StartTimerToShowInteraction()
        {
            App.Log( "PLAY :TOSHOW INTERACTION TIMER STARTED", "StartTimerToShowInteraction");
            if (toShowInteractionTimer.IsRunning)
            {
                toShowInteractionTimer.Stop();
            }

            // A stopped run keeps its handler, so it is removed before adding one for this run.
            toShowInteractionTimer.Elapsed -= ToShowInteractionTimer_Elapsed;
            toShowInteractionTimer.Elapsed += ToShowInteractionTimer_Elapsed;
            toShowInteractionTimer.Start(randomGen.Next(_secTimerToShow_Min, _secTimerToShow));
        }

        /// <summary>
        /// Completion cancels the pending hide and schedules the next show after a new random
        /// delay. The cycle repeats until the hide timer elapses or StopWithTimer is called.
        /// </summary>
        private static void VideoInteraction_InteractionCompleted(object sender, EventArgs e)
        {
			App.Log( "PLAY :INTERACTION INTERACTED", "VideoInteraction_InteractionCompleted");
            if (toHideInteractionTimer.IsRunning)
            {
                toHideInteractionTimer.Stop();
            }                

            StartTimerToShowInteraction();
        }
    }
}
