// Stand-in for the UnityThreading helper: actions dispatched to the player's thread and background
// threads, for a plain player running the launcher's scripts under Mono; not the asset's code.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace UnityThreading
{
    public static class UnityThreadHelper
    {
        private static GameObject helper;

        public static Dispatcher Dispatcher { get; } = new Dispatcher();

        // Makes, once, the helper object whose Update runs what was dispatched.
        public static void EnsureHelper()
        {
            lock (Dispatcher)
            {
                if (helper == null)
                {
                    helper = new GameObject("[UnityThreadHelper]");
                    UnityEngine.Object.DontDestroyOnLoad(helper);
                    helper.AddComponent<DispatcherRunner>();
                }
            }
        }

        public static ActionThread CreateThread(Action<ActionThread> action, bool autoStartThread) => new ActionThread(action, autoStartThread);

        public static ActionThread CreateThread(Action action) => new ActionThread(thread => action(), true);
    }

    internal sealed class DispatcherRunner : MonoBehaviour
    {
        private void Update()
        {
            UnityThreadHelper.Dispatcher.ProcessQueue();
        }
    }

    public sealed class Dispatcher
    {
        private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

        // From any thread; it runs in a later Update, on the player's thread.
        public void Dispatch(Action action)
        {
            queue.Enqueue(action);
        }

        // What was queued before this call; one that throws is logged.
        internal void ProcessQueue()
        {
            Action action;
            for (int count = queue.Count; count > 0 && queue.TryDequeue(out action); count--)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError(e);
                }
            }
        }
    }

    // A background thread running one action; an exception in it is logged.
    public sealed class ActionThread : IDisposable
    {
        private readonly Thread thread;

        public ActionThread(Action<ActionThread> action, bool autoStartThread)
        {
            thread = new Thread(() =>
            {
                try
                {
                    action(this);
                }
                catch (ThreadAbortException)
                {
                    UnityEngine.Debug.Log("Thread " + Thread.CurrentThread.ManagedThreadId + " aborted.");
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError(e);
                }
            });
            thread.IsBackground = true;
            if (autoStartThread)
            {
                Start();
            }
        }

        public ThreadPriority Priority
        {
            get { return thread.Priority; }
            set { thread.Priority = value; }
        }

        public void Start()
        {
            if ((thread.ThreadState & ThreadState.Unstarted) != 0)
            {
                thread.Start();
            }
        }

        public void Abort()
        {
            if (thread.IsAlive)
            {
                thread.Abort();
            }
        }

        // Waits up to that long for the thread to end, then aborts it.
        public void AbortWaitForSeconds(float seconds)
        {
            if (thread.IsAlive && !thread.Join(TimeSpan.FromSeconds(seconds)))
            {
                thread.Abort();
            }
        }

        public void Dispose() => Abort();
    }
}
