/*
 * Maps a world position to 0–1 coordinates on X and Z between the lower and upper markers; Y is
 * ignored, and values outside the markers clamp to 0 or 1.
 */
using UnityEngine;

namespace Billiard
{
    public class Bounds : Singleton<Bounds>
    {
        [SerializeField] private Transform lower;
        [SerializeField] private Transform upper;

        public Vector2 FindNormalizePositions(Vector3 positions)
        {
            float xNormalized = Mathf.InverseLerp(lower.position.x, upper.position.x, positions.x);
            float zNormalized = Mathf.InverseLerp(lower.position.z, upper.position.z, positions.z);
            return new Vector2(xNormalized, zNormalized);
        }
    }
}
