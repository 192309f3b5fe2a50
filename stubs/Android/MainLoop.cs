// Stand-in of Android's main (UI) thread: a SynchronizationContext pumping a queue on the thread
// that attached it. async void handlers, await continuations, Device.BeginInvokeOnMainThread,
// activity starts and permission results all come back to it.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace StandIn
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int _asyncVoid;

        /// <summary>The loop of the main thread (set by Attach).</summary>
        public static MainLoop Instance { get; private set; }

        public Thread Thread { get; private set; }

        /// <summary>async void methods started on the loop and not finished yet.</summary>
        public int PendingAsyncVoid => Volatile.Read(ref _asyncVoid);

        public int Queued => _queue.Count;

        /// <summary>Makes the calling thread the main thread.</summary>
        public void Attach()
        {
            Thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            Instance = this;
        }

        public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref _asyncVoid);

        public override void OperationCompleted() => Interlocked.Decrement(ref _asyncVoid);

        /// <summary>Runs one queued callback, waiting up to timeoutMs for one. An exception that
        /// escapes it is printed; the loop goes on.</summary>
        public bool RunOne(int timeoutMs)
        {
            if (!_queue.TryTake(out var item, timeoutMs))
                return false;
            try
            {
                item.Callback(item.State);
            }
            catch (Exception ex)
            {
                Phone.Print($"unhandled exception on the main thread: {ex.GetType().Name}: {ex.Message}");
            }
            return true;
        }
    }
}
