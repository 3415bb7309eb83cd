using UnityEngine;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// None is the default, meaning the stat has no category.
    /// </summary>
    public enum StatType
    {
        None,
        Prefix,
        Suffix,
        Unique,
        Corrupted,
        Scourge,
        Essence,
        Weapon,
    }
}
