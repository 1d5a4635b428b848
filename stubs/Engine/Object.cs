// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public string name
        {
            get => this is Component c ? c.gameObject.objectName : objectName;
            set { if (this is Component c) c.gameObject.objectName = value; else objectName = value; }
        }

        public override string ToString() => name + " (" + GetType().Name + ")";

        // A destroyed object compares equal to null, as in Unity.
        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object u ? this == u : o is null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Clone(original, parent, position, rotation);

        static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            Loop.BeginDefer();
            GameObject clone;
            Dictionary<object, object> map;
            try
            {
                (clone, map) = ObjectCopier.CopyHierarchy(source);
                clone.name = source.name + "(Clone)";
                if (parent != null) clone.transform.SetParent(parent, false);
                if (position.HasValue) clone.transform.position = position.Value;
                if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            }
            finally { Loop.EndDefer(); }
            return original is GameObject ? (T)(Object)clone : (T)map[original];
        }

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) Loop.QueueDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (IsNull(go)) return;
            Transform root = go.transform;
            while (root.parent != null) root = root.parent;
            root.gameObject.sceneHandle = SceneManagement.SceneManager.DontDestroyHandle;
        }

        // Components (and GameObjects) of active objects, in creation order.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in Loop.objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (Component c in go.components) if (c is T t && !c.destroyed) found.Add(t);
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal int sceneHandle;
        internal bool isAsset;   // made by Host.Prefab: a template outside every scene, never woken
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneHandle = SceneManagement.SceneManager.CreationHandle;
            isAsset = Loop.buildingAsset;
            if (!isAsset) Loop.objects.Add(this);
            bool rect = Array.Exists(components, t => t == typeof(RectTransform));
            this.components.Add(rect ? new RectTransform() : new Transform());
            this.components[0].go = this;
            foreach (Type t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == activeSelfFlag) return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            bool now = activeInHierarchy;
            if (was != now) Loop.HierarchyActiveChanged(this, now);
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag) =>
            Loop.objects.FirstOrDefault(g => !g.destroyed && g.tag == tag && g.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) transform.ReplaceWith(new RectTransform());
                return transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            Loop.Added(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }


        // Calls the named method (public or not, with the value or no argument) on every enabled
        // MonoBehaviour of this object, if the object is active.
        public void SendMessage(string methodName, object value = null)
        {
            // This stub skips disabled MonoBehaviours, while Unity's SendMessage also calls the
            // method on disabled scripts of an active object.
            if (destroyed || !activeInHierarchy) return;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && mb.enabled && !mb.destroyed) Loop.Call(mb, methodName, value);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (value == enabledFlag) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb) Loop.EnabledChanged(mb);
            }
        }

        public bool isActiveAndEnabled => enabledFlag && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnabled, started, deferred;

        public Coroutine StartCoroutine(IEnumerator routine) => Loop.StartCoroutine(this, routine);
        public void Invoke(string methodName, float time) => Loop.AddInvoke(this, methodName, time, -1);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Loop.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Loop.StopAll(this, coroutines: false, invokes: true);
        public void CancelInvoke(string methodName) => Loop.CancelInvoke(this, methodName);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            return so;
        }
    }

    // Copies objects for Instantiate: the GameObject tree with its components; fields that point into
    // the copied tree (also inside arrays, lists and serializable plain objects) point into the copy.
    static class ObjectCopier
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static (GameObject, Dictionary<object, object>) CopyHierarchy(GameObject source)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CopyTree(source, null, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c && !(c is Transform))
                    foreach (FieldInfo f in Fields(c.GetType()))
                        f.SetValue(pair.Value, Remap(f.GetValue(c), map, 0));
            return (clone, map);
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            clone.tag = source.tag;
            clone.activeSelfFlag = source.activeSelfFlag;
            map[source] = clone;
            Transform st = source.transform, ct = clone.transform;
            map[st] = ct;
            ct.CopyLocal(st);
            if (parent != null) ct.Attach(parent);
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = clone;
                clone.components.Add(copy);
                map[c] = copy;
            }
            // Added after all components exist, so none is woken before its fields are copied.
            foreach (Component c in clone.components) if (!(c is Transform)) Loop.Added(c);
            for (int i = 0; i < st.childCount; i++) CopyTree(st.GetChild(i).gameObject, ct, map);
            return clone;
        }

        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (t != typeof(Component) && t != typeof(MonoBehaviour) && Serialized(f)) list.Add(f);
            return fieldCache[type] = list.ToArray();
        }

        // The project's fields are copied as Unity serializes them (public or [SerializeField]);
        // the engine stand-ins' own fields all stand for serialized engine state.
        static bool Serialized(FieldInfo f) =>
            f.DeclaringType.Assembly == typeof(Object).Assembly ||
            !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)));

        static object Remap(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object u) return map.TryGetValue(u, out var m) ? m : u;
            Type t = value.GetType();
            // A handler on an object of the copied tree is bound to its copy, as Unity's persistent listeners are.
            if (value is Delegate d)
                return d.Target is Object target && map.TryGetValue(target, out var to) && d.GetInvocationList().Length == 1
                    ? Delegate.CreateDelegate(t, to, d.Method) : d;
            if (t.IsValueType || value is string || depth > 8) return value;
            if (value is Array a)
            {
                var copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) list.Add(Remap(item, map, depth + 1));
                return list;
            }
            // The project's serializable plain objects are copied field by field, as Unity's serializer does.
            if (t.IsSerializable && t.Assembly != typeof(object).Assembly && t.GetConstructor(Type.EmptyTypes) != null)
            {
                object copy = Activator.CreateInstance(t);
                foreach (FieldInfo f in Fields(t)) f.SetValue(copy, Remap(f.GetValue(value), map, depth + 1));
                return copy;
            }
            // Any other reference, such as a Dictionary or HashSet, is shared between original and
            // copy here; Unity does not serialize such fields, so its copy keeps whatever its own
            // field initializer or constructor gave.
            return value;
        }
    }
}
