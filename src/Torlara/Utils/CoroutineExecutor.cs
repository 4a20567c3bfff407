/*
 * MonoBehaviour that steps a wrapped enumerator one item per yield and passes each yielded value
 * on to Unity, so waits such as WaitForSeconds still take effect. It survives scene loads.
 * Terminate ends the run, calls the completion callback and destroys its own object.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Torlara.Utils
{
    internal class CoroutineExecutor : MonoBehaviour
    {
        IEnumerator wrappedCoroutineMethod;

        private bool running;

        private Action<bool> onDone;

        private void Awake()
        {
            DontDestroyOnLoad(this.gameObject);
        }

        void OnDestroy()
        {
            // Reports completion if the object is destroyed while still running. Terminate clears
            // running first, so it never triggers this a second time.
            if (running) onDone(true);
        }

        public void SetCoroutineMethod(IEnumerator coroutineMethod)
        {
            this.wrappedCoroutineMethod = coroutineMethod;
        }

        public void Execute(Action<bool> onDone)
        {
            this.onDone = onDone;

            running = true;
            StartCoroutine(ExecutorMethod());
        }

        private IEnumerator ExecutorMethod()
        {
            // Waits one frame before the first step of the wrapped method.
            yield return null;

            while (true)
            {
                if (!running) yield break;

                if (wrappedCoroutineMethod != null && wrappedCoroutineMethod.MoveNext())
                {
                    if (running) yield return wrappedCoroutineMethod.Current;
                }
                else
                {
                    // After Terminate, the next loop pass sees running false and exits.
                    Terminate();
                }
            }
        }

        public void Terminate()
        {
            if (!running) return;

            running = false;

            StopCoroutine(ExecutorMethod());

            wrappedCoroutineMethod = null;
            // running is already false here, so a Terminate call coming back through the callback
            // returns early.
            onDone(true);
            Destroy(this.gameObject);
        }
    }
}
