using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Threading;
using PeldeLix.Module.Invoke;
using UnityEngine;

namespace PeldeLix.Tools.Unity
{
    /// <summary>
    /// Runs work on the main thread from anywhere. The executor lives on its own DontDestroyOnLoad
    /// object, made on first use (and made again if it was destroyed); the thread its Update runs on
    /// is the main thread.
    /// </summary>
    public class MainThreadExecutor : MonoBehaviour
    {
        static readonly ConcurrentQueue<Action> actions = new ConcurrentQueue<Action>();
        static readonly object gate = new object();
        static MainThreadExecutor instance;
        static Thread mainThread;

        static MainThreadExecutor Instance
        {
            get
            {
                lock (gate)
                {
                    if (instance == null)
                    {
                        GameObject go = new GameObject("MainThreadExecutor");
                        DontDestroyOnLoad(go);
                        instance = go.AddComponent<MainThreadExecutor>();
                        mainThread = Thread.CurrentThread;
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Makes the executor on the calling thread, the main thread. The SDK calls it when it starts
        /// work whose answer comes on another thread, so that thread finds the executor and only queues.
        /// </summary>
        public static void Prepare()
        {
            _ = Instance;
        }

        /// <summary>
        /// Starts at once on the main thread; from another thread it starts in the next Update.
        /// </summary>
        public static void executeCoroutine(IEnumerator coroutine)
        {
            if (OnMainThread)
                Instance.StartCoroutine(coroutine);
            else
                executeInUpdate(() => Instance.StartCoroutine(coroutine));
        }

        /// <summary>
        /// Thread-safe: the action runs in the executor's next Update.
        /// </summary>
        public static void executeInUpdate(Action action)
        {
            actions.Enqueue(action);
            // Once the executor exists, another thread only queues.
            if (OnMainThread)
                _ = Instance;
        }

        static bool OnMainThread => instance == null || Thread.CurrentThread == mainThread;

        public static void StartSequence(Sequence seq, int numberOfRepeat, float initialDelay, float repeateRate)
        {
            seq.RunOn(Instance, initialDelay, repeateRate, numberOfRepeat);
        }

        void Update()
        {
            mainThread = Thread.CurrentThread;
            // Only what was queued before this Update runs now; actions queued meanwhile wait for
            // the next one.
            for (int count = actions.Count; count > 0 && actions.TryDequeue(out Action action); count--)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
