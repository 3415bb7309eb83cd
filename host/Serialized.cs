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
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Assets that every reference of their type points at (the game state, the input reader, ...).</summary>
        public static readonly List<Object> Shared = new();

        public static void Fill(object target, int depth = 0)
        {
            for (var type = target.GetType(); type != null && type.Assembly != typeof(Object).Assembly && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(Fields))
                {
                    if (!IsSerialized(field) || field.GetValue(target) != null) continue;
                    var value = Blank(field, target, depth);
                    if (value != null) field.SetValue(target, value);
                }
            }
        }

        private static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);

        private static object Blank(FieldInfo field, object owner, int depth)
        {
            var type = field.FieldType;
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType()!, 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type.IsAbstract || type.IsInterface || type.IsGenericType || typeof(Delegate).IsAssignableFrom(type)) return null;
            if (typeof(Object).IsAssignableFrom(type)) return depth >= MaxDepth ? null : BlankObject(type, field.Name, owner, depth);
            if (type.GetCustomAttribute<SerializableAttribute>() == null || type.GetConstructor(Type.EmptyTypes) == null || typeof(IEnumerable).IsAssignableFrom(type)) return null;
            if (depth >= MaxDepth) return null;
            var value = Activator.CreateInstance(type);
            Fill(value, depth + 1);
            return value;
        }

        private static Object BlankObject(Type type, string fieldName, object owner, int depth)
        {
            foreach (var shared in Shared)
                if (type.IsInstanceOfType(shared)) return shared;
            var creating = Engine.CreatingAssets;
            Engine.CreatingAssets = true;
            try
            {
                var name = fieldName.Trim('<', '_').Split('>')[0];
                if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                {
                    var go = new GameObject(name);
                    var isPrefab = name.Contains("prefab", StringComparison.OrdinalIgnoreCase);
                    if (!isPrefab && owner is Component c) go.transform.SetParent(c.transform, false);
                    if (type == typeof(GameObject)) return go;
                    var component = type == typeof(Transform) || type == typeof(RectTransform) ? go.transform : go.AddComponent(type);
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
