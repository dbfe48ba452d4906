using UnityEngine;

namespace Utils
{
    static class TransformEx
    {
        public static void DestroyChildAt(this Transform transform, int index)
        {
            // An index at or past childCount does nothing. Destroy is deferred, so childCount
            // stays the same until the end of the frame.
            if (index < transform.childCount) Object.Destroy(transform.GetChild(index).gameObject);
        }

        /// <summary>
        /// Set the state of children 
        /// </summary>
        public static void SetActive(this Transform transform, bool flag)
        {
            // Only direct children change; this transform's own object keeps its state.
            for (var i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.SetActive(flag);
        }

        public static void SetActive(this GameObject[] go, bool flag)
        {
            foreach (var gameObject in go)
                gameObject.SetActive(flag);
        }

        /// <summary>
        /// Includes all inactive children.
        /// </summary>
        public static void DestroyAllChildren(this Transform transform, string excludePattern = "")
        {
            // Walk backwards because SetParent(null) removes the child at once, which would shift
            // the indices of children not yet visited.
            for (var i = transform.childCount - 1; i >= 0; i--) {
                var child = transform.GetChild(i);
                // An empty pattern destroys every child; otherwise children whose name starts with
                // the pattern are kept.
                if (string.IsNullOrEmpty(excludePattern) || !child.name.StartsWith(excludePattern)) {
                    child.SetParent(null); //need this since Destroy does not happen immediately
                    Object.Destroy(child.gameObject);
                }
            }
        }

        /// <summary>
        /// Get offset between tranform and parent. If transform don't have parent will cause error!
        /// </summary>
        /// <param name="transform">Expect have parent.</param>
        /// <returns></returns>
        public static Vector3 GetOffset(this Transform transform)
        {
            return transform.parent.position - transform.position;
        }

        /// <summary>
        /// Destroy child objects from count to childCount.
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static void ClampChildCount(this Transform transform, int count)
        {
            if (transform.childCount - count > 0) {
                // Destroy is deferred, so childCount does not shrink during the loop. For example,
                // 5 children and count 2 destroy indices 4, 3 and 2.
                for (int i = transform.childCount - 1; i >= count && i >= 0; i--) {
                    Object.Destroy(transform.GetChild(i).gameObject);
                }
            }
        }

        /// <summary>
        /// Convert vector3 from screen-space to world-space on the specified plane 
        /// </summary>
        /// <param name="screenPosition">The position in screen-space that needs to be converted to world-space</param>
        /// <param name="z">Z distance to the world-space</param>
        /// <returns>Converted vector in world space</returns>
        public static Vector3 GetWorldPositionOnPlane(this Vector3 screenPosition, float z)
        {
            var ray = Camera.main.ScreenPointToRay(screenPosition);
            var xy = new Plane(Vector3.forward, new Vector3(0, 0, z));
            // The return value is ignored. If the ray is parallel to the plane, distance is 0 and
            // the result is the ray origin.
            xy.Raycast(ray, out var distance);
            return ray.GetPoint(distance);
        }

        public static string GetPath(this Transform transform)
        {
            var path = transform.name;
            // Builds a root-first path such as "Canvas/Panel/Button"; the scene name is not
            // included.
            while (transform.parent != null) {
                transform = transform.parent;
                path = transform.name + "/" + path;
            }
            return path;
        }
    }
}
