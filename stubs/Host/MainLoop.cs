// Part of stubs/Host, the phone: the app's main (UI) thread. One loop runs everything posted to it, and async
// continuations of the app resume on it, as on a phone's UI thread.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace MineTra.Host
{
    public class MainLoop : SynchronizationContext
    {
        private readonly BlockingCollection<Action> m_Queue = new BlockingCollection<Action>();
        private int m_Busy;

        public MainLoop()
        {
            Thread = new Thread(Run) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public Thread Thread { get; }

        // The last failure of a posted action; the loop goes on, as a crash report would.
        public Action<Exception> Failed = e => Console.Error.WriteLine(e);

        public bool IsIdle => m_Queue.Count == 0 && m_Busy == 0;

        public override void Post(SendOrPostCallback callback, object state)
        {
            Post(() => callback(state));
        }

        public override void Send(SendOrPostCallback callback, object state)
        {
            Invoke(() => callback(state));
        }

        public void Post(Action action)
        {
            m_Queue.Add(action);
        }

        // Runs function on the main thread and gives its result.
        public T Invoke<T>(Func<T> function)
        {
            if (Thread.CurrentThread == Thread)
                return function();
            T result = default(T);
            Exception failure = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = function(); }
                    catch (Exception e) { failure = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (failure != null)
                throw failure;
            return result;
        }

        public void Invoke(Action action)
        {
            Invoke<object>(() => { action(); return null; });
        }

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in m_Queue.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref m_Busy, 1);
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Failed(e);
                }
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }
    }
}
