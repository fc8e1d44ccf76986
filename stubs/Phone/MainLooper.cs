// The phone's main (UI) thread: one thread running posted work and timers in order, with its
// SynchronizationContext, so awaits in the app come back to it as on Android.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Phone
{
    internal class MainLooper : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly List<(DateTime Due, TimeSpan Interval, Func<bool> Callback)> _timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        private Thread _thread;
        private int _pending;

        internal Exception Crash { get; private set; }

        internal Action AfterEachItem { get; set; }

        internal bool IsMainThread
        {
            get { return Thread.CurrentThread == _thread; }
        }

        internal bool IsIdle
        {
            get
            {
                lock (_timers)
                {
                    return _pending == 0 && _timers.Count == 0;
                }
            }
        }

        internal void Start()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        /// <summary>
        /// Unlike the base SynchronizationContext, which runs posted work on the thread pool, this
        /// one queues the work for the single main thread, in order.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref _pending);
            _queue.Add(() => d(state));
        }

        /// <summary>
        /// From another thread the work runs on the main thread while the caller waits, where the
        /// base class runs it at once on the caller's own thread.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
            }
            else
            {
                Run(() => d(state));
            }
        }

        /// <summary>
        /// Runs the action on the main thread and waits for it.
        /// </summary>
        internal void Run(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try
                    {
                        action();
                    }
                    catch (PhoneException e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                }, null);
                while (!done.Wait(50) && Crash == null)
                {
                }
            }
            if (error != null)
            {
                throw error;
            }
        }

        internal void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (_timers)
            {
                _timers.Add((DateTime.UtcNow + interval, interval, callback));
            }
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            while (Crash == null)
            {
                if (_queue.TryTake(out var item, 20))
                {
                    Execute(item);
                    Interlocked.Decrement(ref _pending);
                }
                RunDueTimers();
            }
        }

        private void RunDueTimers()
        {
            List<(DateTime Due, TimeSpan Interval, Func<bool> Callback)> due;
            lock (_timers)
            {
                due = _timers.FindAll(t => t.Due <= DateTime.UtcNow);
            }
            foreach (var timer in due)
            {
                Execute(() =>
                {
                    var again = timer.Callback();
                    lock (_timers)
                    {
                        _timers.Remove(timer);
                        if (again)
                        {
                            _timers.Add((DateTime.UtcNow + timer.Interval, timer.Interval, timer.Callback));
                        }
                    }
                });
            }
        }

        private void Execute(Action item)
        {
            try
            {
                item();
                AfterEachItem?.Invoke();
            }
            catch (Exception e)
            {
                Crash = e;
            }
        }
    }
}
