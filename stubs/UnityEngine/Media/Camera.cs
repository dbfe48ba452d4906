// Stands in for UnityEngine.Camera: no drawing; screen and world points map one to one.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public enum GateFitMode { Vertical = 1, Horizontal, Fill, Overscan, None = 0 }

        // The first live camera tagged MainCamera, else the first live camera.
        public static Camera main
        {
            get
            {
                var all = FindObjectsOfType<Camera>();
                foreach (var c in all)
                    if (c.enabled && c.CompareTag("MainCamera"))
                        return c;
                return all.Length > 0 ? all[0] : null;
            }
        }

        public GateFitMode gateFit { get; set; }
        public Vector2 sensorSize { get; set; } = new Vector2(36f, 24f);

        public Ray ScreenPointToRay(Vector3 pos) => new Ray(transform.position, transform.forward);
        public Ray ViewportPointToRay(Vector3 pos) => new Ray(transform.position, transform.forward);
        public Vector3 WorldToScreenPoint(Vector3 pos) => pos;
        public Vector3 ScreenToWorldPoint(Vector3 pos) => pos;
    }
}
