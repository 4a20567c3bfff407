/*
 * Wraps an IEnumerator so it can run as a Unity coroutine without a MonoBehaviour of its own. Each
 * instance creates a GameObject carrying a CoroutineExecutor that steps the enumerator. Start runs
 * it, and when it finishes, Stop destroys the executor and the optional callback receives true. A
 * static counter gives each instance a numeric id for its object name. ProceedWithDelay uses this
 * to call back after a wait.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;

namespace Torlara.Utils
{
    internal class CoRoutine
    {
        private static int coRoutineCount;
        private CoroutineExecutor executor;
        private bool running;
        private string executorName;
        private int id;

        /// <summary>
        /// Creates no executor, so Start does nothing until LazyCreate is called.
        /// </summary>
        public CoRoutine()
        {
            coRoutineCount++;
        }

        public CoRoutine(IEnumerator method, bool autoExecute = true)
        {
            Create(method, "", autoExecute);
        }

        public CoRoutine(IEnumerator method, string executorObjectName, bool autoExecute = true)
        {
            Create(method, executorObjectName, autoExecute);
        }

        public void LazyCreate(IEnumerator method, string executorName, bool autoExecute = true)
        {
            Create(method, executorName, autoExecute);
        }

        public static void ProceedWithDelay(float delayDuration, Action<bool> onDone)
        {
            CoRoutine cr = new CoRoutine(DelayMethod(delayDuration), false);
            // Auto-execution is off so that Start can be given the completion callback.
            cr.Start((delayDone) => { onDone(true); });
        }

        private void Create(IEnumerator method, string executorName = "", bool autoExecute = true)
        {
            coRoutineCount++;

            // Example: the third counted instance gets id 3 and the object name "CoroutineExec:
            // name (3)". The parameterless constructor also bumps the counter, so ids can skip
            // numbers.
            id = coRoutineCount;
            this.executorName = "CoroutineExec: " + executorName + " (" + id + ")";
            executor = new GameObject(this.executorName).AddComponent<CoroutineExecutor>();
            executor.SetCoroutineMethod(method);

            if (autoExecute) Start();
        }

        private static IEnumerator DelayMethod(float delayDuration = 0f)
        {
            yield return new WaitForSeconds(delayDuration);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("CoRoutine ID : ").Append(id).Append("Executor Object name : ")
                .Append(executorName).Append("Running : ").Append(running);

            return sb.ToString();

        }

        public void Start(Action<bool> completed = null)
        {
            // After completion or Stop the executor is null, so each instance runs at most once.
            if (executor == null) return;

            running = true;
            executor.Execute((onDone) =>
            {
                // The executor's Terminate has already cleared its running flag, so the Terminate
                // inside Stop returns early and only the reference is dropped.
                Stop();
                if (completed != null) completed(true);
            });
        }

        /// <summary>
        /// A manual Stop also fires the Start callback with true, because the executor's Terminate
        /// calls back into this class.
        /// </summary>
        public void Stop()
        {
            running = false;
            if (executor != null)
            {
                executor.Terminate();
                executor = null;
            }
        }

        public bool Running
        {
            get { return this.running; }
        }

    }
}
