using System;

namespace _ValsaDex.Scripts.Scriptable
{
    /// <summary>
    /// Values are powers of two so several types can be combined, such as Fire | Cold = 6.
    /// </summary>
    [Flags]
    public enum EnemyType
    {
        None      = 0,
        Physical  = 1,
        Fire      = 2,
        Cold      = 4,
        Lightning = 8,
        Chaos     = 16
    }    
}
