// Stand-in for Cinemachine's virtual camera: while active, the main camera follows its Follow target (as the brain does).
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public Transform Follow { get; set; }
        public Transform LookAt { get; set; }

        private void LateUpdate()
        {
            var camera = Camera.main;
            if (Follow == null || camera == null) return;
            var target = Follow.position;
            camera.transform.position = new Vector3(target.x, target.y, camera.transform.position.z);
        }
    }
}
