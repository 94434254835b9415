using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PlayerIOClient.Internal
{
    /// <summary>
    /// Runs the library's coroutines on a hidden engine object. Enqueue may be called from any
    /// thread; the jobs start on the main thread in the order they came.
    /// </summary>
    class BackgroundJob : MonoBehaviour
    {
        private static readonly Queue<IEnumerator> queue = new Queue<IEnumerator>();
        private static BackgroundJob instance;

        public static void Enqueue(IEnumerator job)
        {
            lock (queue)
            {
                queue.Enqueue(job);
                if (instance == null)
                    instance = new GameObject("__PlayerIO_BackgroundJob").AddComponent<BackgroundJob>();
            }
        }

        void Update()
        {
            while (true)
            {
                IEnumerator job;
                lock (queue)
                {
                    if (queue.Count == 0) return;
                    job = queue.Dequeue();
                }
                StartCoroutine(job);
            }
        }
    }

    /// <summary>
    /// Hands results to their callbacks on the main thread, in the order they were queued.
    /// </summary>
    static class CallbackExecuter
    {
        public class CallbackItem<T>
        {
            public Callback<T> Callback;
            public T Value;
        }

        public static void Enqueue<T>(CallbackItem<T> item, bool onMainThread)
        {
            if (onMainThread)
                BackgroundJob.Enqueue(run(item));
            else
                item.Callback(item.Value);
        }

        private static IEnumerator run<T>(CallbackItem<T> item)
        {
            item.Callback(item.Value);
            yield break;
        }
    }
}
