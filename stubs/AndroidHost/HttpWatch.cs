// Counts the HTTP requests in flight (from the HTTP handler's diagnostic events), so the phone
// knows the app is still waiting for an answer.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace AndroidHost
{
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int _inFlight;
        static int _installed;

        public static int InFlight => Volatile.Read(ref _inFlight);

        public static void Install()
        {
            if (Interlocked.Exchange(ref _installed, 1) == 0)
                DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            // Each Start adds one and each Stop removes one. A Start whose Stop never arrives
            // keeps the phone busy until its idle timeout.
            if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                Interlocked.Increment(ref _inFlight);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                Interlocked.Decrement(ref _inFlight);
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
