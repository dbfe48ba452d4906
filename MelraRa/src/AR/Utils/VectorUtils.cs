/*
 * Small Vector3 helpers: averaging points, replacing one component, and turning a direction into
 * Euler angles.
 */
using System.Linq;
using UnityEngine;

namespace AR.Utils
{
    public static class VectorUtils
    {
        public static Vector3 CenterOfVectors(Vector3 point1, Vector3 point2)
        {
            return CenterOfVectors(new[] {point1, point2});
        }

        /// <summary>
        /// Mean of the points; null or empty input gives zero. Example: (0,0,0) and (2,4,0) average
        /// to (1,2,0).
        /// </summary>
        public static Vector3 CenterOfVectors(Vector3[] vectors)
        {
            var sum = Vector3.zero;
            if (vectors == null || vectors.Length == 0)
            {
                return sum;
            }

            sum = vectors.Aggregate(sum, (current, vec) => current + vec);

            return sum / vectors.Length;
        }

        /// <summary>
        /// Returns a new vector; the argument is a struct copy and stays unchanged.
        /// </summary>
        public static Vector3 SetX(this Vector3 vector, float x)
        {
            return new Vector3(x, vector.y, vector.z);
        }

        public static Vector3 SetY(this Vector3 vector, float y)
        {
            return new Vector3(vector.x, y, vector.z);
        }

        public static Vector3 SetZ(this Vector3 vector, float z)
        {
            return new Vector3(vector.x, vector.y, z);
        }
  

        /// <summary>
        /// Euler angles of the rotation that turns the up axis onto the direction from from to to;
        /// from the origin to (1,0,0) gives (0,0,270).
        /// </summary>
        public static Vector3 CalculateAngle(Vector3 from, Vector3 to)
        {
            return Quaternion.FromToRotation(Vector3.up, to - from).eulerAngles;
        }
    }
}
