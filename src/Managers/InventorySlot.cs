using UnityEngine;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.Scriptable.Components;

namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// A value type, so changing a copy's count leaves the stored slot unchanged.
    /// </summary>
    public struct InventorySlot
    {
        public Item item;
        public int  number;
    }
}
