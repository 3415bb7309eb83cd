using UnityEngine;

namespace _ValsaDex.Scripts.Flock
{
    /// <summary>
    /// A member of a flock. Behaviours read its transform.
    /// </summary>
    public class FlockAgent : MonoBehaviour
    {
    }
}
