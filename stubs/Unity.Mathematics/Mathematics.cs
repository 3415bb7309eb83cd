// Stand-in for Unity.Mathematics: float3, int2 and the math functions that the jobs call.
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    public struct float3
    {
        public float x;
        public float y;
        public float z;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static float3 operator +(float3 lhs, float3 rhs) => new(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z);
        public static float3 operator -(float3 lhs, float3 rhs) => new(lhs.x - rhs.x, lhs.y - rhs.y, lhs.z - rhs.z);
        public static float3 operator *(float3 lhs, float rhs) => new(lhs.x * rhs, lhs.y * rhs, lhs.z * rhs);
        public static float3 operator /(float3 lhs, float rhs) => new(lhs.x / rhs, lhs.y / rhs, lhs.z / rhs);
        public static implicit operator float3(float v) => new(v, v, v);
        public static implicit operator float3(Vector3 v) => new(v.x, v.y, v.z);
        public static implicit operator Vector3(float3 v) => new(v.x, v.y, v.z);
    }

    public struct int2
    {
        public int x;
        public int y;

        public int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public static class math
    {
        public static float dot(float3 x, float3 y) => x.x * y.x + x.y * y.y + x.z * y.z;
        public static float lengthsq(float3 x) => dot(x, x);
        public static float length(float3 x) => MathF.Sqrt(lengthsq(x));
        public static float distancesq(float3 x, float3 y) => lengthsq(x - y);
        public static float distance(float3 x, float3 y) => length(x - y);
        public static float max(float x, float y) => x > y ? x : y;
        public static float min(float x, float y) => x < y ? x : y;
        public static int min(int x, int y) => x < y ? x : y;
        public static double min(double x, double y) => x < y ? x : y;
        public static double pow(double x, double y) => Math.Pow(x, y);
        public static uint hash(int2 v) => unchecked((uint)v.x * 0x8C3AEFD1u + (uint)v.y * 0x9E3779B9u + 0x5F356495u);

        public static float3 normalizesafe(float3 x, float3 defaultvalue = default)
        {
            var len = lengthsq(x);
            return len > 1.17549435e-38f ? x / MathF.Sqrt(len) : defaultvalue;
        }
    }
}
