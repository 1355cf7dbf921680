// Stand-in of the Unity engine (not the engine itself): the fixed step loop, time, invokes and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float time => (float)Host.ScaledTime;
        /// <summary>
        /// Always equals fixedDeltaTime, whatever timeScale is, unlike Unity, where deltaTime
        /// outside FixedUpdate is the scaled frame time and is 0 while timeScale is 0.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
    }

    public class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        internal bool Stopped;
        // Resumes once the step counter passes LastStep and scaled time reaches WaitUntil.
        internal long LastStep;
        internal double WaitUntil;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
        }
    }

    // (host) The engine's part: runs the fixed steps; Reset gives tests a fresh engine.
    public static class Host
    {
        // A pending Invoke (RepeatRate < 0) or InvokeRepeating, due at scaled time Due.
        internal sealed class InvokeCall
        {
            internal MonoBehaviour Owner;
            internal string Method;
            internal float RepeatRate;
            internal double Due;
            internal bool Cancelled;
        }

        private static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static long _step;

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Component> Components = new List<Component>();
        internal static readonly List<Object> PendingDestroys = new List<Object>();
        internal static readonly List<InvokeCall> Invokes = new List<InvokeCall>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static long NextOrder;
        internal static double ScaledTime;
        internal static double UnscaledTime;

        // (host)
        public static void Step(int steps = 1)
        {
            for (int i = 0; i < steps; i++)
            {
                _step++;
                ScaledTime += (double)Time.fixedDeltaTime * Time.timeScale;
                UnscaledTime += Time.fixedDeltaTime;

                foreach (Component component in Components.ToArray())
                {
                    if (!component.Started && component.Awoken && IsRunnable(component))
                    {
                        component.Started = true;
                        Call(component, "Start", false, null);
                    }
                }

                if (Time.timeScale > 0f)
                {
                    foreach (Component component in Components.ToArray())
                    {
                        if (component.Started && component is Behaviour && IsRunnable(component))
                        {
                            Call(component, "FixedUpdate", false, null);
                        }
                    }

                    Physics2D.Simulate(Time.fixedDeltaTime);
                }

                RunInvokes();
                RunCoroutines();
                FinalizeDestroys();
            }
        }

        // (host)
        public static void Reset()
        {
            foreach (GameObject go in Objects.ToArray())
            {
                MarkTree(go, false);
                PendingDestroys.Add(go);
            }

            FinalizeDestroys();
            Invokes.Clear();
            Coroutines.Clear();
            Physics2D.Contacts.Clear();
            ScaledTime = 0;
            UnscaledTime = 0;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            Input.Clear();
            PlayerPrefs.Clear();
            AudioListener.pause = false;
            AudioListener.volume = 1f;
            Application.ReachabilityOverride = null;
            Screen.width = 1920;
            Screen.height = 1080;
            SceneManagement.SceneManager.ActiveScene = new SceneManagement.Scene("");
        }

        internal static bool IsRunnable(Component component) => !component.Destroying
            && component.gameObject.activeInHierarchy && (!(component is Behaviour behaviour) || behaviour.enabled);

        // Awake on every component of the tree that is now active and has not woken yet, in the
        // order they were added.
        internal static void AwakeTree(GameObject root)
        {
            List<Component> waiting = new List<Component>();
            Walk(root, g => waiting.AddRange(g.Components.FindAll(c => !c.Awoken)));
            waiting.Sort((a, b) => a.Order.CompareTo(b.Order));
            foreach (Component component in waiting)
            {
                if (!component.Awoken && component.gameObject.activeInHierarchy)
                {
                    Awake(component);
                }
            }
        }

        internal static void Awake(Component component)
        {
            if (!component.Destroying)
            {
                component.Awoken = true;
                Call(component, "Awake", false, null);
            }
        }

        // A message to every component (enabled or not) of the object that has the method.
        internal static void Send(GameObject target, string methodName, bool hasArg, object arg, bool activeOnly)
        {
            if (target.Destroying || (activeOnly && !target.activeInHierarchy))
            {
                return;
            }

            foreach (Component component in target.Components.ToArray())
            {
                if (!component.Destroying)
                {
                    Call(component, methodName, hasArg, arg);
                }
            }
        }

        // Calls the method by name (private and inherited ones too); an exception is printed.
        internal static void Call(object target, string methodName, bool hasArg, object arg)
        {
            MethodInfo method = FindMethod(target.GetType(), methodName, hasArg ? 1 : 0);
            if (method == null && hasArg)
            {
                method = FindMethod(target.GetType(), methodName, 0);
            }

            try
            {
                method?.Invoke(target, method.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
            }
        }

        // Runs the coroutine to its next yield; false when it has ended or failed.
        internal static bool Resume(Coroutine coroutine)
        {
            coroutine.LastStep = _step;
            coroutine.WaitUntil = 0;
            try
            {
                if (!coroutine.Routine.MoveNext())
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }

            if (coroutine.Routine.Current is WaitForSeconds wait)
            {
                coroutine.WaitUntil = ScaledTime + wait.Seconds;
            }

            return true;
        }

        internal static void StopInactiveCoroutines() => Coroutines.RemoveAll(c => !c.Owner.gameObject.activeInHierarchy);

        private static void RunInvokes()
        {
            List<InvokeCall> due = Invokes.FindAll(c => ScaledTime >= c.Due - 1e-5);
            due.Sort((a, b) => a.Due.CompareTo(b.Due));
            foreach (InvokeCall call in due)
            {
                if (call.Cancelled)
                {
                    continue;
                }

                if (call.Owner.Destroying || call.RepeatRate < 0f)
                {
                    Invokes.Remove(call);
                }
                else
                {
                    call.Due += call.RepeatRate;
                }

                if (!call.Owner.Destroying)
                {
                    Call(call.Owner, call.Method, false, null);
                }
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine coroutine in Coroutines.ToArray())
            {
                if (coroutine.Stopped || coroutine.LastStep >= _step || ScaledTime < coroutine.WaitUntil - 1e-5)
                {
                    continue;
                }

                if (coroutine.Owner.Destroying || !Resume(coroutine))
                {
                    coroutine.Stopped = true;
                    Coroutines.Remove(coroutine);
                }
            }
        }

        internal static void FinalizeDestroys()
        {
            if (PendingDestroys.Count == 0)
            {
                return;
            }

            foreach (Object obj in PendingDestroys.ToArray())
            {
                if (obj is GameObject go)
                {
                    go.transform.parent?.Children.Remove(go.transform);
                    MarkTree(go, true);
                }
                else if (obj is Component component)
                {
                    component.gameObject.Components.Remove(component);
                    component.Destroyed = true;
                }
            }

            PendingDestroys.Clear();
            Objects.RemoveAll(o => o.Destroyed);
            Components.RemoveAll(c => c.Destroyed);
            Invokes.RemoveAll(c => c.Owner.Destroyed);
            Coroutines.RemoveAll(c => c.Owner.Destroyed);
        }

        // Marks the object, its children and all their components as being destroyed, or as destroyed.
        internal static void MarkTree(GameObject go, bool finalized)
        {
            Walk(go, g =>
            {
                foreach (Object obj in g.Components.Prepend<Object>(g))
                {
                    obj.Destroying = true;
                    obj.Destroyed |= finalized;
                }
            });
        }

        private static void Walk(GameObject go, Action<GameObject> action)
        {
            action(go);
            foreach (Transform child in go.transform.Children)
            {
                Walk(child.gameObject, action);
            }
        }

        private static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            if (_methods.TryGetValue((type, name, parameters), out MethodInfo found))
            {
                return found;
            }

            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = Array.Find(t.GetMethods(flags), m => m.Name == name && m.GetParameters().Length == parameters);
            }

            _methods[(type, name, parameters)] = found;
            return found;
        }
    }
}
