// Stand-in for Unity's job system (UnityEngine.Jobs, Unity.Jobs, Unity.Burst): jobs run synchronously when scheduled.
using System;
using System.Collections.Generic;

namespace Unity.Jobs
{
    public struct JobHandle
    {
        public void Complete()
        {
        }
    }

    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default)
            where T : struct, IJobParallelFor
        {
            // innerloopBatchCount and dependsOn are ignored, and indices run in order, where Unity
            // may run them in any order.
            for (var i = 0; i < arrayLength; i++) jobData.Execute(i);
            return default;
        }
    }
}

namespace UnityEngine.Jobs
{
    public struct TransformAccess
    {
        private readonly Transform _transform;

        internal TransformAccess(Transform transform) => _transform = transform;

        public Vector3 position
        {
            get => _transform.position;
            set => _transform.position = value;
        }
    }

    public struct TransformAccessArray
    {
        internal List<Transform> transforms;

        public TransformAccessArray(int capacity, int desiredJobCount = -1) => transforms = new List<Transform>(capacity);

        public void Add(Transform transform) => transforms.Add(transform);

        public int length => transforms.Count;

        public void Dispose() => transforms.Clear();
    }

    public interface IJobParallelForTransform
    {
        void Execute(int index, TransformAccess transform);
    }

    public static class IJobParallelForTransformExtensions
    {
        public static Unity.Jobs.JobHandle Schedule<T>(this T jobData, TransformAccessArray transforms, Unity.Jobs.JobHandle dependsOn = default)
            where T : struct, IJobParallelForTransform
        {
            for (var i = 0; i < transforms.transforms.Count; i++) jobData.Execute(i, new TransformAccess(transforms.transforms[i]));
            return default;
        }
    }
}

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Method)]
    public class BurstCompileAttribute : Attribute
    {
    }
}
