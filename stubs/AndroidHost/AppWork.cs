// Counts the threads other than the main one that are running the app's work at this moment:
// the main thread's execution context carries a mark, which flows into every task, timer,
// thread and await the app starts from it (services included, as they start on the main loop).
using System.Threading;

namespace AndroidHost
{
    static class AppWork
    {
        static readonly object Mark = new object();
        static Thread _main;
        static int _running;

        static readonly AsyncLocal<object> Marked = new AsyncLocal<object>(change =>
        {
            if (!change.ThreadContextChanged || Thread.CurrentThread == _main)
                return;
            if (change.PreviousValue == null && change.CurrentValue != null)
                Interlocked.Increment(ref _running);
            else if (change.PreviousValue != null && change.CurrentValue == null)
                Interlocked.Decrement(ref _running);
        });

        public static int Running => Volatile.Read(ref _running);

        /// <summary>Called on the main thread: what it starts from now on is the app's work.</summary>
        public static void MarkMainThread()
        {
            _main = Thread.CurrentThread;
            Marked.Value = Mark;
        }
    }
}
