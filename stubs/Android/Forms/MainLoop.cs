// Stand-in for Android's main Looper (the UI thread): one thread runs the posted work in order. Installed as that
// thread's SynchronizationContext, so code after an await in a handler comes back to it, as on the phone.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly HashSet<Timer> timers = new HashSet<Timer>();

        /// <summary>Managed id of the thread that pumps the loop (the UI thread).</summary>
        public int ThreadId { get; private set; }

        /// <summary>Exceptions thrown by posted work (an async void handler's failure arrives here).</summary>
        public List<Exception> Errors { get; } = new List<Exception>();

        public bool IsMainThread => Environment.CurrentManagedThreadId == ThreadId;

        /// <summary>Makes the calling thread the UI thread.</summary>
        public void Attach()
        {
            ThreadId = Environment.CurrentManagedThreadId;
            SetSynchronizationContext(this);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue)
            {
                queue.Enqueue((d, state));
                Monitor.PulseAll(queue);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            Post(_ => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
            done.Wait();
            if (error != null)
                throw error;
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs a callback on the loop after a delay; it repeats while it returns true (Device.StartTimer).</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(__ =>
            {
                bool again = false;
                try
                {
                    again = callback();
                }
                finally
                {
                    lock (timers)
                    {
                        if (again && timers.Contains(timer))
                            timer.Change(interval, Timeout.InfiniteTimeSpan);
                        else if (timers.Remove(timer))
                            timer.Dispose();
                    }
                }
            }, null));
            lock (timers)
                timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Runs one queued item, waiting up to timeoutMs for one. False when none came.</summary>
        public bool RunOne(int timeoutMs)
        {
            (SendOrPostCallback d, object state) item;
            lock (queue)
            {
                if (queue.Count == 0 && (timeoutMs <= 0 || !Monitor.Wait(queue, timeoutMs)))
                    return false;
                if (queue.Count == 0)
                    return false;
                item = queue.Dequeue();
            }
            try
            {
                item.d(item.state);
            }
            catch (Exception e)
            {
                Errors.Add(e);
                Console.Error.WriteLine("[MainLoop] " + e);
            }
            return true;
        }

        /// <summary>Runs queued work until none arrives for idleMs (at most maxMs).</summary>
        public void Pump(int idleMs = 100, int maxMs = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < maxMs && RunOne(idleMs))
            {
            }
        }

        /// <summary>Pumps until the condition holds; false after timeoutMs.</summary>
        public bool RunUntil(Func<bool> condition, int timeoutMs = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    return false;
                RunOne(20);
            }
            return true;
        }

        /// <summary>Pumps while the task runs (a blocking wait on the UI thread would deadlock).</summary>
        public void Wait(Task task, int timeoutMs = 30000)
        {
            if (!RunUntil(() => task.IsCompleted, timeoutMs))
                throw new TimeoutException("task did not finish within " + timeoutMs + " ms");
            task.GetAwaiter().GetResult();
        }

        public T Wait<T>(Task<T> task, int timeoutMs = 30000)
        {
            Wait((Task)task, timeoutMs);
            return task.Result;
        }

        /// <summary>Runs an action on the UI thread (the caller's, which must be it), then the work it started.</summary>
        public void Do(Action action, int idleMs = 100)
        {
            action();
            Pump(idleMs);
        }

        /// <summary>Drops queued work and stops the timers (between two runs of the app in one process).</summary>
        public void Clear()
        {
            lock (timers)
            {
                foreach (var t in timers)
                    t.Dispose();
                timers.Clear();
            }
            lock (queue)
                queue.Clear();
            Errors.Clear();
        }
    }
}
