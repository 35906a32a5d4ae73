// Stand-in for UnityEngine.Object (Unity's engine API): plain C# that runs the game scripts here.
// Instance ids, names, Unity's "destroyed equals null", Instantiate (deep clone), Destroy, DontDestroyOnLoad.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int lastInstanceId;

        int instanceId = ++lastInstanceId;
        string objectName = "";
        internal bool destroyed;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value;
        public int GetInstanceID() => instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null);
            bool bNull = ReferenceEquals(b, null);
            if (aNull && bNull)
            {
                return true;
            }
            if (bNull)
            {
                return a.destroyed;
            }
            if (aNull)
            {
                return b.destroyed;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        // Non-GameObject assets (sprites, text assets) are cloned shallowly under a new id.
        internal virtual Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = ++lastInstanceId;
            copy.destroyed = false;
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, position);
        }

        public static Object Instantiate(Object original) => Clone(original, null, null);
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (obj == null)
            {
                return;
            }
            PlayerLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyObject(Object obj) => Destroy(obj, 0f);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component)
            {
                go = ((Component)target).gameObject;
            }
            if (go == null)
            {
                return;
            }
            Transform root = go.transform;
            while (root.parent != null)
            {
                root = root.parent;
            }
            root.gameObject.keepOnLoad = true;
        }

        static Object Clone(Object original, Transform parent, Vector3? position)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if (source == null && original is Component)
            {
                source = ((Component)original).gameObject;
            }
            if (source == null)
            {
                Object copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            GameObject root = CopyHierarchy(source, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields((Component)pair.Key, (Component)pair.Value, map);
                }
            }
            root.name = source.name + "(Clone)";
            if (parent != null)
            {
                root.transform.SetParent(parent, false);
            }
            if (position.HasValue)
            {
                root.transform.position = position.Value;
            }
            if (root.activeInHierarchy)
            {
                Lifecycle.Activate(root);
            }
            return map[original];
        }

        // Creates the clone objects and components (no lifecycle yet) and maps each source to its clone.
        static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, false);
            go.SetActiveSilently(source.activeSelf);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            go.transform.CopyFrom(source.transform);
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                if (c is Behaviour)
                {
                    ((Behaviour)copy).enabledFlag = ((Behaviour)c).enabledFlag;
                }
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                CopyHierarchy(child.gameObject, go.transform, map);
            }
            return go;
        }

        static readonly object Keep = new object();

        // Copies the instance fields declared below the engine base classes. Object references inside
        // the source hierarchy are remapped; arrays and lists are copied; serializable game classes are
        // shared; other references (events, disposables, runtime state) keep the clone's own value.
        static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                && t != typeof(Component) && t != typeof(Object) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public
                    | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = CopyValue(f.GetValue(source), map);
                    if (value != Keep)
                    {
                        f.SetValue(target, value);
                    }
                }
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            if (value is Object)
            {
                Object mapped;
                return map.TryGetValue((Object)value, out mapped) ? mapped : value;
            }
            Type type = value.GetType();
            if (value is Array)
            {
                var array = (Array)value;
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item = CopyValue(array.GetValue(i), map);
                    copy.SetValue(item == Keep ? null : item, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object v = CopyValue(item, map);
                    copy.Add(v == Keep ? null : v);
                }
                return copy;
            }
            bool gameData = type.IsDefined(typeof(SerializableAttribute), false)
                && type.Assembly != typeof(object).Assembly && type.Assembly != typeof(Object).Assembly
                && !(value is Delegate);
            return gameData ? value : Keep;
        }
    }
}
