using System;
using Random = UnityEngine.Random;

namespace _ValsaDex.Scripts.Components
{
    [Serializable]
    public class LootItem
    {
        public string itemID = "";
        public string displayName = "";

        public float dropChance;               // 0–1

        public int dropQuantityMin = 1;        // minimum items dropped
        public int dropQuantityMax = 1;        // maximum items dropped

        // Called at runtime to roll an actual quantity
        public int GetRandomQty()
        {
            // The int overload of Random.Range excludes its maximum, hence the +1; min 1 and max 3
            // yields 1, 2 or 3.
            return Random.Range(dropQuantityMin, dropQuantityMax + 1);
        }
    }
}
