// Stands in for UnityEngine.Rect: position and size in plain floats.
namespace UnityEngine
{
    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        /// <summary>
        /// Read-only here. In Unity, setting xMin moves the left edge and keeps xMax.
        /// </summary>
        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 min => new Vector2(xMin, yMin);
        public Vector2 max => new Vector2(xMax, yMax);

        public static Vector2 NormalizedToPoint(Rect r, Vector2 n) =>
            new Vector2(Mathf.Lerp(r.x, r.x + r.width, n.x), Mathf.Lerp(r.y, r.y + r.height, n.y));

        public override string ToString() => $"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})";
    }
}
