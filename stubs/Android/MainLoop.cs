// Stand-in for Android's main looper: one queue of actions and timers, run on the thread that calls Run*.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.App
{
    public static class MainLoop
    {
        sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                MainLoop.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    MainLoop.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    // Blocks until the main thread runs the loop, so if no thread calls
                    // RunPending, RunFor or RunUntil, the wait never ends.
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        sealed class Timer
        {
            public DateTime Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
        }

        static readonly object _lock = new object();
        static readonly Queue<Action> _queue = new Queue<Action>();
        static readonly List<Timer> _timers = new List<Timer>();
        static readonly LoopContext _context = new LoopContext();

        public static Thread MainThread { get; private set; }

        public static bool IsMainThread => Thread.CurrentThread == MainThread;

        // Exceptions thrown by queued actions (the app would have crashed); also written to stderr.
        public static List<Exception> Errors { get; } = new List<Exception>();

        // Makes the calling thread the main thread, with a SynchronizationContext that posts to this loop.
        public static void Attach()
        {
            MainThread = Thread.CurrentThread;
            if (SynchronizationContext.Current != _context)
            {
                SynchronizationContext.SetSynchronizationContext(_context);
            }
        }

        /// <summary>
        /// Unlike Android's main looper, which drains its queue by itself, a posted action here
        /// runs only when some thread calls RunPending, RunFor or RunUntil.
        /// </summary>
        public static void Post(Action action)
        {
            lock (_lock)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_lock);
            }
        }

        // Calls callback on the main thread every interval for as long as it returns true.
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (_lock)
            {
                _timers.Add(new Timer { Due = DateTime.UtcNow + interval, Interval = interval, Callback = callback });
                Monitor.PulseAll(_lock);
            }
        }

        // Runs what is queued now and the timers already due; returns how many ran.
        public static int RunPending()
        {
            Attach();
            var now = DateTime.UtcNow;
            int count = 0;
            while (true)
            {
                Action action = null;
                Timer timer = null;
                lock (_lock)
                {
                    if (_queue.Count > 0)
                    {
                        action = _queue.Dequeue();
                    }
                    else
                    {
                        timer = _timers.Find(t => t.Due <= now);
                        if (timer == null)
                        {
                            return count;
                        }
                        _timers.Remove(timer);
                    }
                }
                count++;
                if (action != null)
                {
                    Run(action);
                }
                else
                {
                    Run(() =>
                    {
                        if (timer.Callback())
                        {
                            lock (_lock)
                            {
                                timer.Due = DateTime.UtcNow + timer.Interval;
                                _timers.Add(timer);
                            }
                        }
                    });
                }
            }
        }

        public static void RunFor(TimeSpan duration)
        {
            RunUntil(() => false, duration);
        }

        // Runs the loop until condition holds (checked after each batch) or timeout passes; returns condition().
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            while (true)
            {
                RunPending();
                if (condition())
                {
                    return true;
                }
                lock (_lock)
                {
                    var now = DateTime.UtcNow;
                    if (now >= deadline)
                    {
                        return false;
                    }
                    if (_queue.Count > 0)
                    {
                        continue;
                    }
                    var wake = deadline;
                    foreach (var t in _timers)
                    {
                        if (t.Due < wake)
                        {
                            wake = t.Due;
                        }
                    }
                    if (wake > now)
                    {
                        Monitor.Wait(_lock, wake - now);
                    }
                }
            }
        }

        // Drops every queued action and timer (the process ends).
        public static void Clear()
        {
            lock (_lock)
            {
                _queue.Clear();
                _timers.Clear();
            }
        }

        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Errors.Add(e);
                Console.Error.WriteLine("Unhandled exception on the main thread: " + e);
            }
        }
    }
}
