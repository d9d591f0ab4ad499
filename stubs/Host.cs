// Stand-in for the phone the app runs on: its main thread (a queue the stand-in device pumps),
// a clock for timers that moves only when the device waits, its display, its data folder, the
// activities it runs and a log of what the stand-ins did (sounds, ads, opened addresses, uploads).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;

namespace StandIn
{
    public static class Host
    {
        static readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
        static readonly AutoResetEvent _posted = new AutoResetEvent(false);
        static readonly List<(TimeSpan Due, TimeSpan Interval, Func<bool> Callback)> _timers = new List<(TimeSpan, TimeSpan, Func<bool>)>();
        static readonly List<string> _log = new List<string>();
        static readonly List<Activity> _activities = new List<Activity>();
        static int _mainThread;
        static int _pendingOperations;

        public static string DataDir { get; private set; }
        public static int WidthPixels { get; set; } = 1920;
        public static int HeightPixels { get; set; } = 1080;
        public static float Density { get; set; } = 2f;
        public static TimeSpan Clock { get; private set; }
        public static List<Exception> Crashes { get; } = new List<Exception>();
        public static bool InBackground { get; private set; }

        /// <summary>The activity in front, or null when none runs.</summary>
        public static Activity CurrentActivity => _activities.LastOrDefault();

        /// <summary>A new process: the calling thread becomes the main thread, nothing is queued
        /// and the data folder is the given one.</summary>
        public static void StartProcess(string dataDir)
        {
            DataDir = dataDir;
            Directory.CreateDirectory(dataDir);
            _mainThread = Environment.CurrentManagedThreadId;
            while (_queue.TryDequeue(out _)) { }
            lock (_timers) { _timers.Clear(); }
            lock (_log) { _log.Clear(); }
            _activities.Clear();
            Crashes.Clear();
            _pendingOperations = 0;
            InBackground = false;
            Clock = TimeSpan.Zero;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
        }

        public static bool IsMainThread => Environment.CurrentManagedThreadId == _mainThread;

        public static void Post(Action action)
        {
            _queue.Enqueue(action);
            _posted.Set();
        }

        public static void Print(string line)
        {
            lock (_log) { _log.Add(line); }
        }

        public static List<string> TakeLog()
        {
            lock (_log)
            {
                var lines = _log.ToList();
                _log.Clear();
                return lines;
            }
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (_timers) { _timers.Add((Clock + interval, interval, callback)); }
        }

        /// <summary>Runs the main thread until nothing is queued, no background work waits to
        /// start and nothing more arrives: a while longer when a handler is still running, which
        /// may wait for the user.</summary>
        public static void Pump(int maxMilliseconds = 15000)
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < maxMilliseconds)
            {
                if (_queue.TryDequeue(out Action action))
                {
                    Run(action);
                    continue;
                }
                bool busy = Volatile.Read(ref _pendingOperations) > 0;
                if (!_posted.WaitOne(busy ? 300 : 50) && _queue.IsEmpty && ThreadPool.PendingWorkItemCount == 0)
                {
                    return;
                }
            }
        }

        /// <summary>Moves the clock on, firing each timer that falls due on the way.</summary>
        public static void Advance(TimeSpan span)
        {
            TimeSpan end = Clock + span;
            Pump();
            while (true)
            {
                while (_queue.TryDequeue(out Action action))
                {
                    Run(action);
                }
                (TimeSpan Due, TimeSpan Interval, Func<bool> Callback) next;
                lock (_timers)
                {
                    var due = _timers.Where(t => t.Due <= end).OrderBy(t => t.Due).ToList();
                    if (due.Count == 0)
                    {
                        break;
                    }
                    next = due[0];
                    _timers.Remove(next);
                }
                Clock = next.Due;
                bool again = false;
                Run(() => again = next.Callback());
                if (again)
                {
                    StartTimer(next.Interval, next.Callback);
                }
            }
            Clock = end;
            Pump();
        }

        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Crashes.Add(ex);
                Print($"E/AndroidRuntime: FATAL EXCEPTION in main: {ex.GetType().Name}: {ex.Message}");
            }
        }

        // --- activities, as Android's activity manager runs them ---

        public static void StartActivity(Type activityType)
        {
            Post(() =>
            {
                Activity previous = CurrentActivity;
                var activity = (Activity)Activator.CreateInstance(activityType);
                _activities.Add(activity);
                previous?.PerformPause();
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
                if (previous != null)
                {
                    previous.PerformStop();
                    if (previous.NoHistory)
                    {
                        _activities.Remove(previous);
                    }
                }
            });
        }

        /// <summary>The home button: the activity in front goes to the background.</summary>
        public static void Sleep()
        {
            if (InBackground || CurrentActivity == null)
            {
                return;
            }
            InBackground = true;
            CurrentActivity.PerformPause();
            CurrentActivity.PerformStop();
        }

        public static void Resume()
        {
            if (!InBackground || CurrentActivity == null)
            {
                return;
            }
            InBackground = false;
            CurrentActivity.PerformRestart();
            CurrentActivity.PerformStart();
            CurrentActivity.PerformResume();
        }

        public static void Back()
        {
            CurrentActivity?.OnBackPressed();
        }

        /// <summary>Called by an activity that leaves the screen but keeps running, as a root
        /// activity does on back.</summary>
        internal static void MoveTaskToBack()
        {
            Sleep();
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));

            public override void OperationStarted() => Interlocked.Increment(ref _pendingOperations);

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref _pendingOperations);
                _posted.Set();
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
