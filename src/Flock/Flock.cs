using UnityEngine;

namespace _ValsaDex.Scripts.Flock
{
    /// <summary>
    /// The group that flock behaviours are calculated for.
    /// </summary>
    public class Flock : MonoBehaviour
    {
    }
}
