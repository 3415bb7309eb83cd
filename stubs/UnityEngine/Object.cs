// Stand-in for UnityEngine.Object: names, Unity's null after Destroy, Destroy and Instantiate (cloning a prefab hierarchy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name;

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        internal bool destroyed;

        public static bool operator ==(Object x, Object y)
        {
            var xNull = x is null || x.destroyed;
            var yNull = y is null || y.destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => exists != null;

        public override bool Equals(object obj) => obj is Object o ? this == o : obj is null && destroyed;

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// This gives only the name, while Unity's Object.ToString adds the type in parentheses
        /// after it.
        /// </summary>
        public override string ToString() => name;

        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            Engine.QueueDestroy(obj);
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false, default, default);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            Instantiate(original, parent, false, default, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Instantiate(original, parent, true, position, rotation);

        private static T Instantiate<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
            where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original is GameObject g ? g : (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var copy = (T)Cloner.NewLike(original);
                Cloner.CopyFields(original, copy, new Dictionary<object, object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>();
            var clone = Cloner.CloneHierarchy(sourceGo, map);
            clone.name = sourceGo.name + "(Clone)";
            if (parent != null) clone.transform.SetParent(parent, false);
            if (placed)
            {
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            }
            Engine.Awaken(clone);
            return (T)map[original];
        }
    }

    internal static class Cloner
    {
        public static object NewLike(object source)
        {
            var type = source.GetType();
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        public static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var pairs = new List<(Component, Component)>();
            var root = CloneObjects(source, null, map, pairs);
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            return root;
        }

        private static GameObject CloneObjects(GameObject source, Transform parent, Dictionary<object, object> map,
            List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name, false);
            go.activeSelfValue = source.activeSelfValue;
            go.layer = source.layer;
            go.tag = source.tag;
            map[source] = go;
            var st = source.transform;
            var t = go.transform;
            map[st] = t;
            t.localPositionValue = st.localPositionValue;
            t.localRotationValue = st.localRotationValue;
            t.localScale = st.localScale;
            ((RectTransform)t).CopyRect((RectTransform)st);
            if (parent != null) t.SetParent(parent, false);
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                var copy = (Component)NewLike(c);
                copy.gameObjectValue = go;
                go.components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in st.children.ToArray()) CloneObjects(child.gameObject, t, map, pairs);
            return go;
        }

        public static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var type = from.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f)) f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
                }
            }
        }

        public static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return IsSerializable(f.FieldType);
        }

        private static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            if (type.IsArray) return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(type.GetGenericArguments()[0]);
            if (type.IsInterface || type.IsAbstract || typeof(Delegate).IsAssignableFrom(type) || type.IsGenericType) return false;
            return type.GetCustomAttribute<SerializableAttribute>() != null || type.IsValueType && type.Namespace == "UnityEngine";
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string:
                    return value;
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType()!, array.Length);
                    for (var i = 0; i < array.Length; i++) arrayCopy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
                    return arrayCopy;
                case IList list:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) listCopy.Add(CopyValue(item, map, depth));
                    return listCopy;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || depth > 10) return value;
            var copy = type.IsValueType ? value : NewLike(value);
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (IsSerialized(f)) f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
            return copy;
        }
    }
}
