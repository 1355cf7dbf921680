// Stand-in of the Unity engine (not the engine itself): objects, components and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private string _name = "";

        internal readonly int Id = ++_nextId;
        // Marked by Destroy: no more messages, invokes or coroutines.
        internal bool Destroying;
        // Finalized: compares equal to null from then on.
        internal bool Destroyed;

        public virtual string name { get => _name; set => _name = value; }

        public static void Destroy(Object obj)
        {
            if (!obj || obj.Destroying)
            {
                return;
            }

            if (obj is GameObject go)
            {
                Host.MarkTree(go, false);
            }

            obj.Destroying = true;

            Host.PendingDestroys.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // This walks up and keeps the root of a child object, unlike Unity, which honours
            // DontDestroyOnLoad only on root objects and warns for others.
            Transform root = go.transform;
            while (root.parent != null)
            {
                root = root.parent;
            }

            root.gameObject.Kept = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Component component in Host.Components)
            {
                if (component is T found && !component.Destroying && component.gameObject.activeInHierarchy)
                {
                    return found;
                }
            }

            return null;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.Destroyed;
            bool bNull = (object)b == null || b.Destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }

            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object obj) => (object)obj != null && !obj.Destroyed;

        public override bool Equals(object other) => other == null ? this == null : other is Object o && this == o;

        public override int GetHashCode() => Id;
    }

    public sealed class GameObject : Object
    {
        private bool _activeSelf = true;

        internal readonly List<Component> Components = new List<Component>();
        // Set by DontDestroyOnLoad on a root: kept across SceneManager.LoadScene.
        internal bool Kept;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Host.Objects.Add(this);
        }

        public string tag { get; set; } = "Untagged";

        public Transform transform { get; }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }

            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            // Only Awake runs on activation and nothing runs on deactivation; OnEnable and
            // OnDisable, which Unity sends at these points, are never called.
            if (!wasActive && activeInHierarchy)
            {
                Host.AwakeTree(this);
            }
            else if (wasActive && !activeInHierarchy)
            {
                Host.StopInactiveCoroutines();
            }
        }

        // (host) The first live object with that name that is active in the hierarchy, else null.
        public static GameObject Find(string name)
        {
            return Host.Objects.Find(o => o.name == name && !o.Destroying && o.activeInHierarchy);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // The first component assignable to T.
        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// The message reaches inactive objects and nothing is reported when no component has the
        /// method, unlike Unity, which sends no messages to inactive objects and by default logs an
        /// error when nothing receives one.
        /// </summary>
        public void SendMessage(string methodName) => Host.Send(this, methodName, false, null, false);

        public void SendMessage(string methodName, object value) => Host.Send(this, methodName, true, value, false);

        private Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!Components.Exists(require.Required.IsInstanceOfType))
                {
                    AddComponent(require.Required);
                }
            }

            Component component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (activeInHierarchy)
            {
                Host.Awake(component);
            }

            return component;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            component.Order = Host.NextOrder++;
            Components.Add(component);
            Host.Components.Add(component);
        }
    }

    public class Component : Object
    {
        internal long Order;
        internal bool Awoken;
        internal bool Started;

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain property, so changing it calls neither OnEnable nor OnDisable, as Unity
        /// does.
        /// </summary>
        public bool enabled { get; set; } = true;

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Console.WriteLine(message);

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Host.Invokes.Add(new Host.InvokeCall { Owner = this, Method = methodName, Due = Host.ScaledTime + time, RepeatRate = repeatRate });
        }

        public void CancelInvoke(string methodName)
        {
            foreach (Host.InvokeCall call in Host.Invokes)
            {
                call.Cancelled |= call.Owner == this && call.Method == methodName;
            }

            Host.Invokes.RemoveAll(c => c.Cancelled);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            if (Host.Resume(coroutine))
            {
                Host.Coroutines.Add(coroutine);
            }

            return coroutine;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine coroutine in Host.Coroutines)
            {
                coroutine.Stopped |= coroutine.Owner == this && coroutine.Routine == routine;
            }

            Host.Coroutines.RemoveAll(c => c.Stopped);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        internal readonly Type Required;

        public RequireComponent(Type requiredComponent)
        {
            Required = requiredComponent;
        }
    }
}
