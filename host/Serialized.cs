// Start program: Unity's serialized-field filling. Every serialized field of a UnityEngine.Object type that the
// scene leaves null gets a blank object of that type; null strings, arrays, lists and serializable classes get
// empty values, as Unity's serializer gives them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Serialized
    {
        private const int MaxDepth = 4;

        /// <summary>Art sets (sprite arrays) that the code indexes by kind get this many blank sprites.</summary>
        private const int ArtSetSize = 10;
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Assets that every reference of their type points at (the game state, the input reader, ...).</summary>
        public static readonly List<Object> Shared = new();

        /// <summary>The sizes of the arrays and lists that the code indexes, by "Type.field".</summary>
        public static readonly Dictionary<string, int> Sizes = new();

        /// <summary>
        /// What a prefab holds beside a script (by the script's type name) or in a field's object (by "Type.field"):
        /// the components and children that the code takes from it.
        /// </summary>
        public static readonly Dictionary<string, Action<GameObject>> Shapes = new();

        public static void Fill(object target, int depth = 0)
        {
            for (var type = target.GetType(); type != null && type.Assembly != typeof(Object).Assembly && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(Fields))
                {
                    if (!IsSerialized(field) || field.GetValue(target) != null) continue;
                    var value = Blank(field, target, type.Name + "." + Name(field), depth);
                    if (value != null) field.SetValue(target, value);
                }
            }
        }

        private static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);

        private static string Name(FieldInfo field) => field.Name.Trim('<', '_').Split('>')[0];

        private static object Blank(FieldInfo field, object owner, string key, int depth)
        {
            var type = field.FieldType;
            if (type == typeof(string)) return "";
            Sizes.TryGetValue(key, out var size);
            if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var element = type.IsArray ? type.GetElementType()! : type.GetGenericArguments()[0];
                if (element == typeof(Sprite) && !Sizes.ContainsKey(key)) size = ArtSetSize;
                var items = Array.CreateInstance(element, size);
                for (var i = 0; i < size; i++) items.SetValue(BlankObject(element, Name(field) + i, owner, depth, key), i);
                return type.IsArray ? items : Activator.CreateInstance(type, items);
            }
            if (type.IsAbstract || type.IsInterface || type.IsGenericType || typeof(Delegate).IsAssignableFrom(type)) return null;
            if (typeof(Object).IsAssignableFrom(type)) return depth >= MaxDepth ? null : BlankObject(type, Name(field), owner, depth, key);
            if (type.GetCustomAttribute<SerializableAttribute>() == null || type.GetConstructor(Type.EmptyTypes) == null || typeof(IEnumerable).IsAssignableFrom(type)) return null;
            if (depth >= MaxDepth) return null;
            var value = Activator.CreateInstance(type);
            Fill(value, depth + 1);
            return value;
        }

        private static object BlankObject(Type type, string name, object owner, int depth, string key)
        {
            if (type.IsAbstract || type.IsInterface) return null;
            if (!typeof(Object).IsAssignableFrom(type))
            {
                if (type.IsValueType) return Activator.CreateInstance(type);
                if (type.GetConstructor(Type.EmptyTypes) == null) return null;
                var value = Activator.CreateInstance(type);
                Fill(value, depth + 1);
                return value;
            }
            foreach (var shared in Shared)
                if (type.IsInstanceOfType(shared)) return shared;
            var creating = Engine.CreatingAssets;
            Engine.CreatingAssets = true;
            try
            {
                if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                {
                    var go = new GameObject(name);
                    var isPrefab = name.Contains("prefab", StringComparison.OrdinalIgnoreCase);
                    if (!isPrefab && owner is Component c) go.transform.SetParent(c.transform, false);
                    if (Shapes.TryGetValue(key, out var shape)) shape(go);
                    if (type == typeof(GameObject)) return go;
                    var component = type == typeof(Transform) || type == typeof(RectTransform) ? go.transform : Add(go, type);
                    Fill(component, depth + 1);
                    return component;
                }
                var constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
                if (constructor == null) return null;
                var asset = (Object)constructor.Invoke(null);
                asset.name = name;
                if (asset is ScriptableObject) Fill(asset, depth + 1);
                return asset;
            }
            finally
            {
                Engine.CreatingAssets = creating;
            }
        }

        /// <summary>Adds a script with what its prefab holds beside it (see Shapes).</summary>
        public static Component Add(GameObject go, Type type)
        {
            var component = go.AddComponent(type);
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                if (Shapes.TryGetValue(t.Name, out var shape)) shape(go);
            return component;
        }

        /// <summary>Sets a serialized field or a [field: SerializeField] property's backing field by name.</summary>
        public static void Set(object target, string name, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, Fields) ?? type.GetField($"<{name}>k__BackingField", Fields);
                if (field == null) continue;
                field.SetValue(target, value);
                return;
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        public static T Get<T>(object target, string name)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, Fields) ?? type.GetField($"<{name}>k__BackingField", Fields);
                if (field != null) return (T)field.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }
    }
}
