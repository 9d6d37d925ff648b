/*
 * Runs a one-shot countdown on the Xamarin.Forms animation system. Start or StartMilli launches an
 * animation named "TimerV2_Start" that lasts for the wait. When it ends while IsRunning is still
 * true, Elapsed is raised and the flag is cleared. Stop aborts that animation.
 */
using System;
using Xamarin.Forms;

namespace DorriFen.Driver
{
    public class TimerV2 : IAnimatable
    {
        /// <summary>
        /// Milliseconds between animation frames.
        /// </summary>
        uint rate = 16;
        Easing easing = Easing.CubicInOut;
        private Action<double> callback;

        int _waitTime;
        int seconds;
        bool _isRunning;

        public event EventHandler Elapsed;

        protected virtual void OnTimerElapsed()
            => Elapsed?.Invoke(this, new EventArgs());

        public int WaitTime { get => _waitTime; set => _waitTime = value; }

        public bool IsRunning
        {
            get => _isRunning;
            set
            {
                // The flag is cleared before the abort, so the end callback already sees false and
                // raises nothing.
                _isRunning = value;
                if (!value && this.AnimationIsRunning("TimerV2_Start"))
                    this.AbortAnimation("TimerV2_Start");
            }
        }


        //Constructor takes WaitTime as Input
        public TimerV2(int waitTime)
        {
            WaitTime = waitTime;

            // Stores the eased animation value, which climbs from 0 to the duration in
            // milliseconds, for example 0 to 5000 for Start(5).
            callback = input => seconds = (int)input;
        }

        public void Start(int timeSec = 0)
        {
            // A run still going ends without raising Elapsed, before this run sets the flag.
            Stop();
            seconds = 0;
            IsRunning = true;

            // Zero means use WaitTime, so Start() with WaitTime 3 runs for 3000 ms.
            var _timeSec = timeSec == 0 ? WaitTime : timeSec;

            App.Log($"TIMER START: {(_timeSec * 1000)}");
            if (this.AnimationIsRunning("TimerV2_Start"))
                this.AbortAnimation("TimerV2_Start");
            this.Animate("TimerV2_Start", callback, 0, _timeSec * 1000, rate, (uint)_timeSec * 1000, easing, (arg1, arg2) => AnimationEndAction(arg1, arg2));
        }

        private void AnimationEndAction(double arg1, bool arg2)
        {
            // The end callback also fires after an abort, so this guard restricts Elapsed to runs
            // that were not stopped.
            if (this.IsRunning)
            {
                App.Log($"TIMER ENDS: {seconds}"); 
                OnTimerElapsed();
                IsRunning = false;
            }
        }
        public void StartMilli(int timeMilli)
        {
            // Here zero falls back to WaitTime converted to milliseconds.
            var _timeSec = timeMilli == 0 ? WaitTime * 1000 : timeMilli;

            App.Log($"TIMER STARTMILLI: {_timeSec}");

            Stop();
            seconds = 0;
            IsRunning = true;

            if (this.AnimationIsRunning("TimerV2_Start"))
                this.AbortAnimation("TimerV2_Start");
            this.Animate("TimerV2_Start", callback, 0, _timeSec, rate, (uint)_timeSec, easing, (arg1, arg2) => AnimationEndAction(arg1, arg2));
        }


        public void Stop()
        {
            IsRunning = false;
        }

        /// <summary>
        /// These empty bodies satisfy IAnimatable, and no batching is done.
        /// </summary>
        public void BatchBegin()
        {
        }

        public void BatchCommit()
        {
        }
    }
}
