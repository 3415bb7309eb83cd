// Stand-in for Cinemachine's virtual camera: holds its Follow and LookAt targets (nothing is rendered).
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public Transform Follow { get; set; }
        public Transform LookAt { get; set; }
    }
}
