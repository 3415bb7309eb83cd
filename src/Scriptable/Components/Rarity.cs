using System;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Components
{
    /// <summary>
    /// Unknown is the default value; the rest run in order, from Common = 1 up.
    /// </summary>
    [Serializable]
    public enum Rarity
    {
        Unknown,
        Common,
        Magic,
        Rare,
        Epic,
        Legendary,
        Unique,
        Preview
    }
}
