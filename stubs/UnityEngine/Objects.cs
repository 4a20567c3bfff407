// Stand-in for the Unity engine's object model (Object, GameObject, Component, MonoBehaviour): not Unity itself.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        public static void Destroy(Object obj)
        {
            // Only a GameObject is destroyed here; any other object passed, a component included,
            // is ignored, whereas Unity destroys it.
            GameObject gameObject = obj as GameObject;
            if (gameObject != null) Engine.Destroy(gameObject);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            Component component = target as Component;
            GameObject gameObject = component != null ? component.gameObject : target as GameObject;
            gameObject.keptOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            // Searches only the MonoBehaviours known to the engine, unlike Unity, which finds any
            // loaded object of type T.
            foreach (MonoBehaviour behaviour in Engine.Behaviours())
                if (behaviour is T && Engine.IsLive(behaviour)) return (T)(Object)behaviour;
            return null;
        }

        // As in Unity, a destroyed object equals null.
        public static bool operator ==(Object a, Object b)
        {
            bool aIsNull = ReferenceEquals(a, null) || a.destroyed;
            bool bIsNull = ReferenceEquals(b, null) || b.destroyed;
            return aIsNull || bIsNull ? aIsNull && bIsNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other) { return base.Equals(other); }

        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;

        public bool activeSelf { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            Engine.Register(this);
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            lock (components) components.Add(component);
            if (activeSelf) Engine.Awaken(component as MonoBehaviour);
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            lock (components)
                foreach (Component component in components)
                    if (component is T) return component as T;
            return null;
        }

        public void SetActive(bool value)
        {
            if (value == activeSelf) return;
            activeSelf = value;
            foreach (MonoBehaviour behaviour in Engine.BehavioursOf(this))
            {
                if (value) Engine.Awaken(behaviour);
                else if (behaviour.awoken) Engine.Send(behaviour, "OnDisable");
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.AddInvoke(new Engine.Invocation { owner = this, method = methodName, next = Time.time + time, rate = repeatRate });
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            coroutine.Step();
            if (!coroutine.done) Engine.AddCoroutine(coroutine);
            return coroutine;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine coroutine in Engine.CoroutinesOf(this))
                if (coroutine.root == routine) coroutine.done = true;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal bool done;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private float resumeAt;
        private WWW awaitedDownload;

        internal Coroutine(MonoBehaviour owner, IEnumerator root)
        {
            this.owner = owner;
            this.root = root;
            stack.Push(root);
        }

        // Runs the routine up to its next yield, once what it waits for is over.
        internal void Step()
        {
            if (Time.time < resumeAt || (awaitedDownload != null && !awaitedDownload.isDone)) return;
            while (!done && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    done = true;
                    return;
                }
                if (!moved) { stack.Pop(); continue; }
                object yielded = top.Current;
                if (yielded is IEnumerator) { stack.Push((IEnumerator)yielded); continue; }
                WaitForSeconds wait = yielded as WaitForSeconds;
                // A yielded Coroutine is not waited for here: like any value other than
                // WaitForSeconds or WWW, it resumes on the next step, whereas Unity waits for that
                // coroutine to finish.
                resumeAt = wait != null ? Time.time + wait.seconds : 0;
                awaitedDownload = yielded as WWW;
                return;
            }
            done = true;
        }
    }
}
