// Stand-in for Unity.Collections: NativeArray over a managed array, NativeMultiHashMap, the job-safety attributes.
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp,
        TempJob,
        Persistent
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory,
        ClearMemory
    }

    public struct NativeArray<T> : IDisposable
    {
        private T[] _items;

        /// <summary>
        /// Allocator and options are ignored: memory is always cleared, even for
        /// UninitializedMemory.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory) =>
            _items = new T[length];

        public int Length => _items?.Length ?? 0;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public void Dispose() => _items = null;
    }

    public struct NativeMultiHashMap<TKey, TValue>
    {
        private Dictionary<TKey, List<TValue>> _map;

        public NativeMultiHashMap(int capacity, Allocator allocator) => _map = new Dictionary<TKey, List<TValue>>(capacity);

        public ParallelWriter AsParallelWriter() => new(_map);

        public struct ParallelWriter
        {
            private readonly Dictionary<TKey, List<TValue>> _map;

            internal ParallelWriter(Dictionary<TKey, List<TValue>> map) => _map = map;

            public void Add(TKey key, TValue item)
            {
                if (!_map.TryGetValue(key, out var list)) _map[key] = list = new List<TValue>();
                list.Add(item);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class WriteOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableParallelForRestrictionAttribute : Attribute
    {
    }
}
