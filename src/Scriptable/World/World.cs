using _ValsaDex.Scripts.Scriptable.Abilities;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.World
{
    [CreateAssetMenu(fileName = "World", menuName = "SO/World", order = 0)]
    public class World : ScriptableObject
    {
        [field: SerializeField] public int worldId { get; private set; }
        [field: SerializeField] public string worldName { get; private set; }
        [field: SerializeField] public GameObject worldPrefab { get; private set; }
        [field: SerializeField] public StatSo[] StatSos { get; private set; }
        /// <summary>
        /// Enemy kinds that can appear in this world.
        /// </summary>
        [field: SerializeField] public UnitSo[] enemyUnitSo { get; private set; }

        [field: SerializeField] public int spawnMultiplier { get; private set; } = 1;
        /// <summary>
        /// Defaults cap the world at 1000 enemies and ten minutes per run unless overridden.
        /// </summary>
        [field: SerializeField] public int maxEnemySpawn { get; private set; } = 1000;
        [field: SerializeField] public int runCompletedMinutes { get; private set; } = 10;
    }
}
