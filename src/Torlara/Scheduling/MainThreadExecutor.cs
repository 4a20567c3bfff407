using System;
using System.Collections.Generic;
using UnityEngine;

namespace Torlara.Scheduling
{
    internal class MainThreadExecutor : MonoBehaviour
    {
        private static object QUEUE_LOCK = new object();
        private static List<Action> queue = new List<Action>();
        private static MainThreadExecutor instance;

        internal static void Init()
        {
            if (instance != null) return;

            GameObject executorObject = new GameObject("TORLARA_MAIN_THREAD_EXECUTOR");
            DontDestroyOnLoad(executorObject);
            instance = executorObject.AddComponent<MainThreadExecutor>();
        }

        // May be called from any thread: the action runs on the main thread.
        internal static void Queue(Action action)
        {
            lock (QUEUE_LOCK)
            {
                queue.Add(action);
            }
        }

        private void Update()
        {
            Action[] actions;
            lock (QUEUE_LOCK)
            {
                actions = queue.ToArray();
                queue.Clear();
            }

            foreach (Action action in actions) action();
        }
    }
}
