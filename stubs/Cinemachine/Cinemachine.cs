// Stands in for Cinemachine: cameras and axes as plain values, with no effect on any view.
using UnityEngine;

namespace Cinemachine
{
    public static class CinemachineCore
    {
        public delegate float AxisInputDelegate(string axisName);

        public static AxisInputDelegate GetInputAxis;
    }

    public struct AxisState
    {
        public string m_InputAxisName;
        public bool m_InvertInput;

        public struct Recentering
        {
            public bool m_enabled;
            public float m_WaitTime;
            public float m_RecenteringTime;

            /// <summary>
            /// Empty in this stub, so nothing recenters; in Cinemachine this recenters the axis at
            /// once.
            /// </summary>
            public void RecenterNow() { }
        }
    }

    public struct LensSettings
    {
        public float FarClipPlane;
    }

    public class CinemachineFreeLook : MonoBehaviour
    {
        public AxisState m_XAxis, m_YAxis;
        public AxisState.Recentering m_YAxisRecentering, m_RecenterToTargetHeading;
        public LensSettings m_Lens;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public Transform Follow { get; set; }
        public Transform LookAt { get; set; }
    }

    public class CinemachineBrain : MonoBehaviour { }
}
