using Unity.Mathematics;

namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// Radii are stored squared so range checks can compare squared distances without a square
    /// root.
    /// </summary>
    public struct AgentData
    {
        public bool   Skip;
        public float  RadiusSq;
        public float  AttackRadiusSq;
        public bool   IsBoss;
        public bool   IsEventBoss;
        public bool   Dead;
        public float3 UnitCenter;
        public int    AiType;
    }
}
