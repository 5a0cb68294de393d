// Stand-in for the Unity engine (UnityEngine): Object (null after Destroy, Destroy, Instantiate, Find*).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string m_name = "";

        public virtual string name { get { return m_name; } set { m_name = value; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && IsNull(this); }
        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// Unity prints the namespace-qualified type name, as in "Cube (UnityEngine.GameObject)",
        /// while this stub prints only the short type name.
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        /// <summary>Deferred to the end of the frame.</summary>
        public static void Destroy(Object obj) { if (!IsNull(obj)) Engine.pendingDestroy.Add(obj); }
        /// <summary>Deferred t seconds, then to the end of that frame.</summary>
        public static void Destroy(Object obj, float t) { if (!IsNull(obj)) Engine.timedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj is Component ? ((Component)obj).gameObject : null);
            if (go != null) go.transform.root.gameObject.keep = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>Components (or GameObjects) of the type on active objects.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var res = new List<Object>();
            foreach (GameObject go in Engine.objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) res.Add(go);
                foreach (Component c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) res.Add(c);
            }
            return res.ToArray();
        }

        /// <summary>Deep-clones the GameObject hierarchy of original; returns the clone of original.</summary>
        public static Object Instantiate(Object original)
        {
            GameObject src = original as GameObject;
            if (src == null && original is Component) src = ((Component)original).gameObject;
            if (src == null) throw new ArgumentException("Instantiate: not a GameObject or Component");
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(src, map);
            root.name = src.name + "(Clone)";
            root.transform.localPosition = src.transform.position;
            root.transform.localRotation = src.transform.rotation;
            if (src.isPrefab) root.activeSelf = true;
            foreach (var pair in map)
                if (pair.Key is Component && !(pair.Key is Transform))
                    CopyFields(pair.Key, pair.Value, map);
            if (root.activeInHierarchy) Engine.Activated(root);
            return map[original];
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            go.tag = src.tag;
            go.layer = src.layer;
            go.activeSelf = src.activeSelf;
            Transform t = go.transform, st = src.transform;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            map[src] = go;
            map[st] = t;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component nc = go.Attach(c.GetType());
                map[c] = nc;
            }
            foreach (Transform child in st.children)
                if (!child.destroyed) CloneTree(child.gameObject, map).transform.SetParentLocal(t);
            return go;
        }

        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        static List<FieldInfo> Fields(Type type)
        {
            List<FieldInfo> res;
            if (fieldCache.TryGetValue(type, out res)) return res;
            res = new List<FieldInfo>();
            for (Type t = type; t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Copied(f)) res.Add(f);
            fieldCache[type] = res;
            return res;
        }

        /// <summary>As Unity: values, strings, Object references, arrays and lists are copied; other
        /// objects (dictionaries, delegates, plain classes) keep the clone's own initial value.</summary>
        static bool Copied(FieldInfo f)
        {
            Type t = f.FieldType;
            // Unlike Unity, which copies only public or [SerializeField] fields, skips every
            // [NonSerialized] field and deep-copies [Serializable] plain classes, this copies
            // private fields too, honours NonSerialized only on fields declared in this assembly,
            // shares interface- and object-typed fields by reference and leaves plain-class fields
            // at the clone's initial value.
            if (f.IsNotSerialized && f.DeclaringType.Assembly == typeof(Object).Assembly) return false;
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsArray || t.IsInterface
                || t == typeof(object) || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
        }

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
                f.SetValue(to, Remap(f.GetValue(from), map));
        }

        /// <summary>A reference into the cloned hierarchy becomes the clone's; arrays and lists are copied.</summary>
        static object Remap(object v, Dictionary<Object, Object> map)
        {
            Array arr = v as Array;
            if (arr != null)
            {
                Array copy = (Array)arr.Clone();
                if (arr.Rank == 1 && !arr.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(MapObject(copy.GetValue(i), map), i);
                return copy;
            }
            if (v != null && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in (IList)v) list.Add(MapObject(e, map));
                return list;
            }
            return MapObject(v, map);
        }

        static object MapObject(object v, Dictionary<Object, Object> map)
        {
            Object o = v as Object, mapped;
            return !ReferenceEquals(o, null) && map.TryGetValue(o, out mapped) ? mapped : v;
        }
    }
}
