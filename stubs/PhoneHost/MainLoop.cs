/*
 * Phone stand-in (a device stand-in): the phone's main thread. One thread runs a queue of work with its own
 * SynchronizationContext, so awaits, BeginInvokeOnMainThread and timers all come back to it. It also tells
 * when the app is idle: nothing queued, no async-void handler running, a short quiet period, nothing busy elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace PhoneHost
{
    public class MainLoop : SynchronizationContext, IDisposable
    {
        readonly object gate = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<(long Due, TimeSpan Interval, Func<bool> Callback)> timers = new List<(long, TimeSpan, Func<bool>)>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly Thread thread;
        int operations;
        long lastActivity;
        bool stopped;

        public MainLoop()
        {
            thread = new Thread(Run) { Name = "phone main thread", IsBackground = true };
            thread.Start();
        }

        // Called with every exception that app code throws on the main thread.
        public Action<Exception> Error { get; set; } = e => Console.WriteLine("! error: " + e);

        // Called after every piece of work and timer tick, e.g. to follow which pages are shown.
        public Action AfterWork { get; set; }

        public TimeSpan QuietPeriod { get; set; } = TimeSpan.FromMilliseconds(250);

        public Func<bool> IsBusyElsewhere { get; set; }

        // True while the app waits for the user (an open dialog): async handlers waiting on it do not count as busy.
        public Func<bool> IsWaitingForUser { get; set; }

        public bool IsMainThread => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref operations);
            Touch();
        }

        public void Enqueue(Action action)
        {
            lock (gate)
            {
                queue.Enqueue(action);
                lastActivity = clock.ElapsedMilliseconds;
                Monitor.PulseAll(gate);
            }
        }

        // Runs the callback on the main thread after each interval for as long as it returns true.
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
            {
                timers.Add((clock.ElapsedMilliseconds + (long)interval.TotalMilliseconds, interval, callback));
                Monitor.PulseAll(gate);
            }
        }

        // Runs the function on the main thread and waits for it (a minute at most); exceptions come back to the caller.
        public T Invoke<T>(Func<T> func)
        {
            if (IsMainThread)
                return func();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                if (!done.Wait(TimeSpan.FromSeconds(60)))
                    throw new TimeoutException("the phone's main thread is blocked (the app hangs)");
            }
            if (error != null)
                throw new AggregateException(error);
            return result;
        }

        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        public bool IsIdle
        {
            get
            {
                lock (gate)
                {
                    if (queue.Count > 0 || clock.ElapsedMilliseconds - lastActivity < QuietPeriod.TotalMilliseconds)
                        return false;
                }
                if (Volatile.Read(ref operations) > 0 && IsWaitingForUser?.Invoke() != true)
                    return false;
                return IsBusyElsewhere == null || !Invoke(IsBusyElsewhere);
            }
        }

        // Waits until the app is idle or the maximum wait has passed; returns whether it became idle.
        public bool WaitIdle(TimeSpan max)
        {
            var end = clock.ElapsedMilliseconds + (long)max.TotalMilliseconds;
            while (clock.ElapsedMilliseconds < end)
            {
                if (IsIdle)
                    return true;
                Thread.Sleep(20);
            }
            return false;
        }

        void Touch()
        {
            lock (gate)
                lastActivity = clock.ElapsedMilliseconds;
        }

        void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action work = null;
                Func<bool> tick = null;
                lock (gate)
                {
                    while (!stopped && work == null && tick == null)
                    {
                        long now = clock.ElapsedMilliseconds, next = long.MaxValue;
                        for (int i = 0; i < timers.Count && tick == null; i++)
                        {
                            if (timers[i].Due <= now)
                            {
                                var t = timers[i];
                                timers.RemoveAt(i);
                                tick = () =>
                                {
                                    if (t.Callback())
                                        StartTimer(t.Interval, t.Callback);
                                    return true;
                                };
                            }
                            else
                                next = Math.Min(next, timers[i].Due);
                        }
                        if (tick == null && queue.Count > 0)
                            work = queue.Dequeue();
                        else if (tick == null)
                            Monitor.Wait(gate, next == long.MaxValue ? 1000 : (int)Math.Max(1, next - now));
                    }
                    if (stopped)
                        return;
                }
                try
                {
                    if (work != null)
                        work();
                    else
                        tick();
                    AfterWork?.Invoke();
                }
                catch (Exception e)
                {
                    Error?.Invoke(e);
                }
                if (work != null)
                    Touch();
            }
        }

        public void Dispose()
        {
            lock (gate)
            {
                stopped = true;
                Monitor.PulseAll(gate);
            }
            if (!IsMainThread)
                thread.Join(2000);
        }
    }
}
