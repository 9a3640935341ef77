// Stand-in for Cinemachine's free-look camera: it only holds what to follow and look at.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineFreeLook : MonoBehaviour
    {
        public Transform m_Follow;
        public Transform m_LookAt;

        public Transform Follow
        {
            get => m_Follow;
            set => m_Follow = value;
        }

        public Transform LookAt
        {
            get => m_LookAt;
            set => m_LookAt = value;
        }
    }
}
