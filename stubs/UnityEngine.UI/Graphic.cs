// Stands in for Unity UI's Graphic, Image, RawImage and Text: they hold their values and draw nothing.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        Material _material;
        // As Unity's, a graphic without a material of its own reports the default one.
        public Material material { get => _material ??= new Material(); set => _material = value; }
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        float _fill = 1f;

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public int fillOrigin { get; set; }
        public float fillAmount { get => _fill; set => _fill = Mathf.Clamp01(value); }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    static class UIChild
    {
        // Where a scene would hold a child object (a label, a placeholder, a content), it is made on first use.
        internal static T Make<T>(Component owner, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(owner.transform, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }
    }
}
