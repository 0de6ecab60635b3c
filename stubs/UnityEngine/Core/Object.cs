// Stand-in for Unity's Object (UnityEngine): identity, destroyed-as-null, Instantiate (deep copy), Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal int id = ++nextId;
        internal bool destroyed;
        string objName = "";

        public virtual string name
        {
            get { return objName; }
            set { objName = value; }
        }

        public int GetInstanceID()
        {
            return id;
        }

        public override string ToString()
        {
            // Unity's ToString adds the type in parentheses after the name, as "Cube
            // (UnityEngine.GameObject)"; this stub gives the bare name.
            return name;
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return id;
        }

        static bool Alive(Object o)
        {
            return (object)o != null && !o.destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool a = Alive(x), b = Alive(y);
            return a && b ? ReferenceEquals(x, y) : a == b;
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return Alive(exists);
        }

        public static Object Instantiate(Object original)
        {
            GameObject go = original as GameObject ?? (original as Component)?.gameObject;
            // A null original throws NullReferenceException here, from MemberwiseClone below;
            // Unity throws ArgumentException for a null original.
            if (go == null)
            {
                Object copy = (Object)original.MemberwiseClone();
                copy.id = ++nextId;
                copy.destroyed = false;
                copy.objName = original.name + "(Clone)";
                CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                return copy;
            }
            return CloneTree(go, original, go.transform.position, go.transform.rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject go = original as GameObject ?? (original as Component)?.gameObject;
            return go == null ? Instantiate(original) : CloneTree(go, original, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        static Object CloneTree(GameObject original, Object wanted, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<Component>();
            GameObject root;
            Host.deferring++;
            try
            {
                root = CloneObject(original, null, map, pairs);
                root.name = original.name + "(Clone)";
                root.transform.localPosition = position;
                root.transform.localRotation = rotation;
                foreach (Component src in pairs)
                {
                    CopyFields(src, map[src], map);
                }
            }
            finally
            {
                Host.deferring--;
            }
            Host.Sync(root);
            return (Object)map[wanted];
        }

        static GameObject CloneObject(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> pairs)
        {
            var go = new GameObject(src.name);
            go.activeSelfValue = src.activeSelfValue;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            map[src.transform] = go.transform;
            Transform t = go.transform, st = src.transform;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            if (parent != null)
            {
                t.parentValue = parent;
                parent.children.Add(t);
            }
            foreach (Component c in src.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                var copy = (Component)c.MemberwiseClone();
                copy.id = ++nextId;
                copy.destroyed = false;
                copy.gameObject = go;
                if (copy is MonoBehaviour mb)
                {
                    mb.awoken = mb.enableCalled = mb.started = false;
                    Host.behaviours.Add(mb);
                }
                go.components.Add(copy);
                map[c] = copy;
                pairs.Add(c);
            }
            foreach (Transform child in st.children)
            {
                CloneObject(child.gameObject, t, map, pairs);
            }
            return go;
        }

        static bool IsCore(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(object);
        }

        /// <summary>
        /// Unity's Instantiate copies only serialized fields and leaves the rest as a newly
        /// constructed object has them; here MemberwiseClone has already copied every instance
        /// field, private and non-serialized ones included, with no constructor run, and this pass
        /// only remaps references into the cloned tree and deep-copies arrays, Lists and
        /// serializable classes.
        /// </summary>
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); !IsCore(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(src);
                    object m = MapValue(v, map);
                    if (!ReferenceEquals(v, m))
                    {
                        f.SetValue(dst, m);
                    }
                }
            }
        }

        static MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static object MapValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is Object || v is string || v is Delegate || v.GetType().IsValueType)
            {
                return v != null && map.TryGetValue(v, out object mapped) ? mapped : v;
            }
            if (map.TryGetValue(v, out object done))
            {
                return done;
            }
            Type t = v.GetType();
            if (v is Array a)
            {
                var copy = (Array)a.Clone();
                map[v] = copy;
                if (!t.GetElementType().IsValueType)
                {
                    for (int i = 0; i < a.Length; i++)
                    {
                        copy.SetValue(MapValue(a.GetValue(i), map), i);
                    }
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                map[v] = list;
                foreach (object e in (IList)v)
                {
                    list.Add(MapValue(e, map));
                }
                return list;
            }
            string asm = t.Assembly.GetName().Name;
            if (t.IsSerializable && asm != "System.Private.CoreLib" && !asm.StartsWith("System"))
            {
                object copy = memberwiseClone.Invoke(v, null);
                map[v] = copy;
                CopyFields(v, copy, map);
                return copy;
            }
            return v;
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (obj)
            {
                Host.pendingDestroys.Add(Tuple.Create(obj, Time.time + t));
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            Host.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.keepOnLoad = true;
            }
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in Host.objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (Component c in go.components)
                {
                    if (type.IsInstanceOfType(c) && !c.destroyed)
                    {
                        found.Add(c);
                    }
                }
            }
            return found.ToArray();
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }
    }
}
