// Stand-in for Android's activity and main thread (Android.App, Android.OS), headless: the activity's
// create lifecycle, and the main looper that runs posted and delayed work, the app's timers and its
// async continuations (a SynchronizationContext on the main thread) until it is told to quit. An
// exception on the main thread goes out of Loop, as it ends an Android app.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity
    {
        /// <summary>The system's part: runs the activity's create lifecycle.</summary>
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            Console.WriteLine("Activity: " + GetType().GetCustomAttribute<ActivityAttribute>()?.Label);
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public sealed class Looper
    {
        readonly List<(DateTime Due, long Order, Action Work)> queue = new List<(DateTime, long, Action)>();
        readonly Thread thread = Thread.CurrentThread;
        long posted;
        bool quitting;

        public static Looper MainLooper { get; private set; }

        /// <summary>Makes the calling thread the main thread, with a new, empty queue.</summary>
        public static void PrepareMainLooper()
        {
            MainLooper = new Looper();
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
        }

        public static Looper MyLooper() => MainLooper?.thread == Thread.CurrentThread ? MainLooper : null;

        /// <summary>Runs the main thread's queue until Quit.</summary>
        public static void Loop()
        {
            var looper = MyLooper();
            looper.quitting = false;
            while (true)
            {
                Action work;
                lock (looper.queue)
                {
                    if (looper.quitting)
                        return;
                    int next = -1;
                    for (int i = 0; i < looper.queue.Count; i++)
                        if (next < 0 || (looper.queue[i].Due, looper.queue[i].Order).CompareTo((looper.queue[next].Due, looper.queue[next].Order)) < 0)
                            next = i;
                    var wait = next < 0 ? Timeout.InfiniteTimeSpan : looper.queue[next].Due - DateTime.UtcNow;
                    if (next < 0 || wait > TimeSpan.Zero)
                    {
                        Monitor.Wait(looper.queue, wait);
                        continue;
                    }
                    work = looper.queue[next].Work;
                    looper.queue.RemoveAt(next);
                }
                work();
            }
        }

        public void Quit()
        {
            lock (queue)
            {
                quitting = true;
                Monitor.PulseAll(queue);
            }
        }

        internal void Enqueue(Action work, long delayMillis)
        {
            lock (queue)
            {
                queue.Add((DateTime.UtcNow.AddMilliseconds(delayMillis), posted++, work));
                Monitor.PulseAll(queue);
            }
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            readonly Looper looper = MainLooper;

            public override void Post(SendOrPostCallback d, object state) => looper.Enqueue(() => d(state), 0);

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler
    {
        readonly Looper looper;

        public Handler(Looper looper) => this.looper = looper;

        public bool Post(Action action) => PostDelayed(action, 0);

        public bool PostDelayed(Action action, long delayMillis)
        {
            looper.Enqueue(action, delayMillis);
            return true;
        }
    }
}
