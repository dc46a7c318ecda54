// Stand-in for the Unity engine: scene objects, components and the player loop, written from what
// the scripts call. Not Unity's code; the host makes the objects and calls PlayerLoop.Frame once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        /// <summary>
        /// Marks the object at once, so it tests false right after the call; Unity defers
        /// destruction to the end of the frame and sends OnDestroy, which this stub never calls.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
                obj.MarkDestroyed();
        }

        internal virtual void MarkDestroyed() => destroyed = true;

        /// <summary>
        /// False for null and for a destroyed object, so `!obj` tells that it is gone.
        /// </summary>
        public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public string name;
        public int layer;
        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            transform = new Transform(this);
            all.Add(this);
        }

        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Activating an object wakes the components that were added while it was inactive.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            // Only Awake is sent; Unity also sends OnEnable on activation and OnDisable on
            // deactivation, which this stub never calls.
            foreach (Component component in GetComponentsInChildren<Component>(false))
                component.Wake();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            component.Wake();
            return component;
        }

        /// <summary>
        /// The Transform is kept outside components, so GetComponent&lt;Transform&gt;() gives null
        /// here, whereas Unity returns the object's transform.
        /// </summary>
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                found.AddRange(components.OfType<T>());
                foreach (Transform child in transform.children)
                    found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            }
            return found.ToArray();
        }

        /// <summary>
        /// Finds an active object by its name or by a "Parent/Child" path.
        /// </summary>
        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            return all.FirstOrDefault(obj => obj.activeInHierarchy && obj.EndsWith(path, path.Length - 1));
        }

        bool EndsWith(string[] path, int last)
        {
            if (name != path[last])
                return false;
            if (last == 0)
                return true;
            return transform.parent != null && transform.parent.gameObject.EndsWith(path, last - 1);
        }

        internal override void MarkDestroyed()
        {
            base.MarkDestroyed();
            all.Remove(this);
            foreach (Component component in components)
                component.MarkDestroyed();
            foreach (Transform child in transform.children)
                child.gameObject.MarkDestroyed();
        }
    }

    public class Component : Object
    {
        internal bool awoken;
        internal bool started;

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal void Wake()
        {
            if (!awoken && gameObject.activeInHierarchy)
            {
                awoken = true;
                SendMessage("Awake");
            }
        }

        /// <summary>
        /// Calls the component's own method of that name, private ones too; an exception is logged,
        /// as Unity logs it, and the loop goes on.
        /// </summary>
        internal void SendMessage(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                if (method != null)
                    method.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        internal Transform(GameObject owner)
        {
            gameObject = owner;
        }

        public void SetParent(Transform newParent)
        {
            if (parent != null)
                parent.children.Remove(this);
            parent = newParent;
            if (parent != null)
                parent.children.Add(this);
        }

        /// <summary>
        /// Finds a descendant, active or not, by a path relative to this transform.
        /// </summary>
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string name in path.Split('/'))
            {
                found = found.children.FirstOrDefault(child => child.gameObject.name == name);
                if (found == null)
                    return null;
            }
            return found;
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Starts the routine even on an inactive object and returns nothing; Unity returns a
        /// Coroutine and refuses to start one on an inactive object.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => PlayerLoop.Run(new PlayerLoop.Coroutine { owner = this, steps = routine });
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    /// <summary>
    /// The host calls Frame once a frame, with the seconds that passed since the last one.
    /// </summary>
    public static class PlayerLoop
    {
        internal class Coroutine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public int frame;
        }

        static readonly List<Coroutine> waiting = new List<Coroutine>();
        static int frameCount;

        internal static void Run(Coroutine routine)
        {
            waiting.Remove(routine);
            try
            {
                if (!routine.owner || !routine.steps.MoveNext())
                    return;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return;
            }
            routine.frame = frameCount;
            waiting.Add(routine);
        }

        static bool IsReady(Coroutine routine)
        {
            object wait = routine.steps.Current;
            if (wait is WWW)
                return ((WWW)wait).isDone;
            if (wait is AsyncOperation)
                return ((AsyncOperation)wait).isDone;
            // Any other yielded value, WaitForSeconds or a nested IEnumerator among them, waits
            // exactly one frame here, where Unity waits the given time or runs the nested routine
            // to its end.
            return frameCount > routine.frame;
        }

        public static void Frame(float seconds)
        {
            frameCount++;
            Time.unscaledDeltaTime = seconds;
            Time.unscaledTime += seconds;
            foreach (GameObject obj in GameObject.all.ToArray())
            {
                foreach (Component component in obj.components.ToArray())
                {
                    if (!(component is MonoBehaviour) || !component || !component.awoken || !obj.activeInHierarchy)
                        continue;
                    if (!component.started)
                    {
                        component.started = true;
                        component.SendMessage("Start");
                    }
                    component.SendMessage("Update");
                }
            }
            // Run drops a routine whose object is destroyed.
            foreach (Coroutine routine in waiting.ToArray())
            {
                if (!routine.owner || IsReady(routine))
                    Run(routine);
            }
        }
    }
}
