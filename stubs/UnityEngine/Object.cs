// Stands in for the Unity engine: UnityEngine.Object (names, fake null, Destroy, Instantiate with field copy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Object
    {
        static int lastId;
        readonly int id = ++lastId;
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }
        public int GetInstanceID() => id;
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        // Destroy happens at the end of the frame, or at the end of the frame t seconds of game time later.
        public static void Destroy(Object obj, float t = 0f) => EngineLoop.ScheduleDestroy(obj, t);
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroy = true;
        }

        /// <summary>
        /// A null original throws NullReferenceException here from Clone, where Unity throws
        /// ArgumentException.
        /// </summary>
        public static Object Instantiate(Object original) => Clone(original, null, null);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Clone(original, position, rotation);

        // Copies the GameObject hierarchy of the original with its components; references into the copied
        // hierarchy are remapped onto the copy. Fields are copied as Unity serializes them (see CopyFields).
        static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, typeof(Object), map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var root = CloneTree(src, map);
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, typeof(Component), map);
            root.name = src.name + "(Clone)";
            root.transform.position = position ?? src.transform.position;
            root.transform.rotation = rotation ?? src.transform.rotation;
            if (EngineLoop.inFrame) EngineLoop.AwakeTree(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform);
            map[src] = go;
            map[src.transform] = go.transform;
            go.tag = src.tag;
            go.activeSelfValue = src.activeSelf;
            go.transform.CopyLocal(src.transform);
            foreach (var c in src.components)
                if (!(c is Transform)) map[c] = go.Attach(c.GetType());
            foreach (var child in src.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static readonly Assembly Engine = typeof(Object).Assembly;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Engine types copy all their fields (Unity copies its own components whole); script types copy what
        // Unity serializes: public or [SerializeField], not readonly/[NonSerialized], of a serializable type.
        static void CopyFields(object src, object dst, Type stop, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != stop && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                    if (t.Assembly == Engine || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly
                        && !f.IsDefined(typeof(NonSerializedAttribute), false) && Serializable(f.FieldType))
                        f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        static bool Serializable(Type t)
        {
            // Nested arrays and lists, and multidimensional arrays, count as serializable here
            // when their elements do, although Unity serializes none of them.
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == Engine
                   || t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            // A null reference to a [Serializable] class stays null in the copy, whereas Unity's
            // serializer gives such a field a new default instance.
            if (v == null || v is string || v is Delegate || v.GetType().IsValueType) return v;
            // Through the map, two fields that share one plain [Serializable] object share one
            // copy, and cycles end; Unity's default serialization copies each such field
            // separately, so the shared reference splits.
            if (map.TryGetValue(v, out var mapped)) return mapped;
            if (v is Object) return v;
            var t = v.GetType();
            if (v is Array a)
            {
                var na = (Array)a.Clone();
                map[v] = na;
                for (var i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (var e in list) nl.Add(CopyValue(e, map));
                return nl;
            }
            if (t.Assembly != Engine && !t.IsDefined(typeof(SerializableAttribute), false)) return v;
            var copy = t.Assembly != Engine && t.GetConstructor(Fields & ~BindingFlags.DeclaredOnly, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
            map[v] = copy;
            CopyFields(v, copy, typeof(object), map);
            return copy;
        }
    }
}
