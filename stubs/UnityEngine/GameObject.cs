// Stand-in for UnityEngine.GameObject, Component, Behaviour and MonoBehaviour (Unity's engine API): plain C#
// that runs the game scripts here, with Unity's lifecycle order (Awake, OnEnable, Start, OnDisable, OnDestroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        internal bool keepOnLoad;
        readonly Transform m_Transform;
        bool m_Active = true;

        internal event Action Destroyed;

        public GameObject() : this("New Game Object", false)
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        // asset: a prefab object loaded by Resources (no scene, no lifecycle).
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            // This stub gives every object a RectTransform, while Unity gives a plain Transform to
            // objects that are not UI.
            m_Transform = new RectTransform();
            Attach(m_Transform);
            if (!asset)
            {
                PlayerLoop.objects.Add(this);
            }
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_Active;

        public bool activeInHierarchy
        {
            get
            {
                if (isAsset || destroyed || !m_Active)
                {
                    return false;
                }
                Transform parent = m_Transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (value == m_Active || destroyed)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_Active = value;
            bool now = activeInHierarchy;
            if (now && !was)
            {
                Lifecycle.Activate(this);
            }
            else if (was && !now)
            {
                Lifecycle.Deactivate(this);
            }
        }

        internal void SetActiveSilently(bool value) => m_Active = value;

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return m_Transform;
            }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (r.m_Type0 != null && GetComponent(r.m_Type0) == null)
                {
                    AddComponent(r.m_Type0);
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is Behaviour && activeInHierarchy && !PlayerLoop.building)
            {
                Lifecycle.Wake((Behaviour)c);
            }
            return c;
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            components.Add(c);
        }

        internal void RaiseDestroyed()
        {
            Action handler = Destroyed;
            Destroyed = null;
            if (handler != null)
            {
                Lifecycle.Call(handler);
            }
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject == null ? null : m_GameObject.transform;
        internal override string GetName() => m_GameObject == null ? base.GetName() : m_GameObject.name;

        internal override void SetName(string value)
        {
            if (m_GameObject == null)
            {
                base.SetName(value);
            }
            else
            {
                m_GameObject.name = value;
            }
        }

        public T GetComponent<T>() => m_GameObject == null ? default(T) : m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject == null ? null : m_GameObject.GetComponent(type);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        internal bool awakened;
        internal bool live;     // OnEnable ran and OnDisable has not
        internal bool started;

        public bool enabled
        {
            get { return enabledFlag; }
            set { Lifecycle.SetEnabled(this, value); }
        }

        public bool isActiveAndEnabled => live;
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour()
        {
        }

        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(routine, gameObject, this);

        public void StopCoroutine(Coroutine routine) => PlayerLoop.StopCoroutine(routine);

        public void StopAllCoroutines() => PlayerLoop.StopCoroutines(null, this);
    }

    // The lifecycle messages, found by reflection on any access level and called with exceptions logged.
    internal static class Lifecycle
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            MethodInfo found;
            if (messages.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public
                    | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
            }
            messages[key] = found;
            return found;
        }

        internal static void Send(Behaviour b, string name, params object[] args)
        {
            MethodInfo m = Find(b.GetType(), name, args.Length);
            if (m == null)
            {
                return;
            }
            try
            {
                m.Invoke(b, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal static void Call(Action action)
        {
            foreach (Action a in action.GetInvocationList())
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // Awake once, then OnEnable when enabled and still active.
        internal static void Wake(Behaviour b)
        {
            GameObject go = b.gameObject;
            if (b.destroyed || go == null || !go.activeInHierarchy)
            {
                return;
            }
            if (!b.awakened)
            {
                b.awakened = true;
                Send(b, "Awake");
            }
            if (b.enabledFlag && !b.live && !b.destroyed && go.activeInHierarchy)
            {
                b.live = true;
                Send(b, "OnEnable");
            }
        }

        // The object has just become active in the hierarchy: wake it and its active children.
        internal static void Activate(GameObject go)
        {
            if (go.isAsset || PlayerLoop.building)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    return;
                }
                if (c is Behaviour)
                {
                    Wake((Behaviour)c);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (go.activeInHierarchy && child.gameObject.activeSelf)
                {
                    Activate(child.gameObject);
                }
            }
        }

        // The object has just left the active hierarchy: OnDisable for live behaviours, coroutines stop.
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Disable(c as Behaviour);
            }
            PlayerLoop.StopCoroutines(go, null);
            foreach (Transform child in go.transform.children.ToArray())
            {
                Deactivate(child.gameObject);
            }
        }

        static void Disable(Behaviour b)
        {
            if (b != null && b.live)
            {
                b.live = false;
                Send(b, "OnDisable");
            }
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.enabledFlag == value)
            {
                return;
            }
            b.enabledFlag = value;
            if (b.destroyed || b.gameObject == null)
            {
                return;
            }
            if (!value)
            {
                Disable(b);
            }
            else if (b.awakened && !PlayerLoop.building)
            {
                Wake(b);
            }
        }

        // Real destruction: OnDisable, then OnDestroy, through the whole hierarchy.
        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject)
            {
                var go = (GameObject)obj;
                Deactivate(go);
                Transform parent = go.transform.parent;
                if (parent != null)
                {
                    parent.children.Remove(go.transform);
                }
                DestroyHierarchy(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
            }
            else if (obj is Component)
            {
                var c = (Component)obj;
                var b = c as Behaviour;
                Disable(b);
                if (b != null && b.awakened)
                {
                    Send(b, "OnDestroy");
                }
                c.destroyed = true;
                if (c.gameObject != null)
                {
                    c.gameObject.components.Remove(c);
                }
                PlayerLoop.StopCoroutines(null, b);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void DestroyHierarchy(GameObject go)
        {
            if (go.destroyed)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                var b = c as Behaviour;
                if (b != null && b.awakened)
                {
                    Send(b, "OnDestroy");
                }
            }
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                c.destroyed = true;
            }
            PlayerLoop.objects.Remove(go);
            PlayerLoop.StopCoroutines(go, null);
            foreach (Transform child in go.transform.children.ToArray())
            {
                DestroyHierarchy(child.gameObject);
            }
            go.RaiseDestroyed();
        }
    }
}
