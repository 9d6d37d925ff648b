/*
 * Raises Elapsed on a repeating schedule by looping over 100 ms delays and firing when the tick
 * count reaches a multiple of the interval. Start reads the interval as seconds and StartMilli as
 * milliseconds, and a run number shared by both lets each new start retire the older loop.
 */
using System;
using System.Threading.Tasks;

namespace DorriFen.Driver
{
    /// <summary>
    /// Repeating timer that counts 100 ms ticks and raises Elapsed each time the tick count reaches
    /// a multiple of the interval. Each start ends the loop of the one before.
    /// </summary>
    public class Timer
    {
        private int _waitTime;

        private int seconds;

        private bool _isRunning;

        /// <summary>
        /// A loop continues only while its captured number still matches, so Stop followed by a
        /// quick Start still ends the old loop.
        /// </summary>
        private int _run;

        public int WaitTime
        {
            get => _waitTime;
            set => _waitTime = value;
        }

        public bool IsRunning
        {
            get => _isRunning;
            set => _isRunning = value;
        }

        public event EventHandler Elapsed;

        protected virtual void OnTimerElapsed()
        {
            Elapsed?.Invoke(this, new EventArgs());
        }

        public Timer(int waitTime)
        {
            WaitTime = waitTime;
        }

        public async void Start(int time = 0)
        {
            var run = ++_run;
            seconds = 0;
            IsRunning = true;

            var waitTime = time == 0 ? WaitTime : time;
            // An interval of 3 becomes 30 ticks, so Elapsed fires about every 3 s.
            waitTime = checked(waitTime * 10);
            while (IsRunning && run == _run)
            {
                if (seconds != 0 && seconds % waitTime == 0)
                {
                    OnTimerElapsed();
                }

                await Task.Delay(100);
                seconds = checked(seconds + 1);
            }
        }

        public async void StartMilli(int timeMilli)
        {
            var run = ++_run;
            seconds = 0;
            IsRunning = true;

            // The remainder is dropped, so 250 ms gives 2 ticks and fires every 200 ms.
            var waitTime = timeMilli / 100;
            while (IsRunning && run == _run)
            {
                if (seconds != 0 && seconds % waitTime == 0)
                {
                    OnTimerElapsed();
                }

                await Task.Delay(100);
                seconds = checked(seconds + 1);
            }
        }

        /// <summary>
        /// Loops exit only after their current delay ends.
        /// </summary>
        public void Stop()
        {
            IsRunning = false;
        }
    }
}
