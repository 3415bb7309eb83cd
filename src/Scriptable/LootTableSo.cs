using System.Collections.Generic;
using _ValsaDex.Scripts.Components;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable
{
    [CreateAssetMenu(fileName = "LootTableSo", menuName = "LootTableSo", order = 0)]
    public class LootTableSo : ScriptableObject
    {
        [field: SerializeField] public List<LootItem> LootTable { get; private set; }
    }
}
