// Stands in for UnityEngine renderers, Material, RenderSettings, Mesh, Light, ParticleSystem and TextMesh: plain values, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; } = -1;

        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) ? v : 0f;
        public void SetInt(string name, int value) => values[name] = value;
        public void SetOverrideTag(string tag, string value) { }
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; } = new Material();
    }

    public class Renderer : Component
    {
        Material[] mats = { new Material() };
        public bool enabled { get; set; } = true;
        /// <summary>
        /// This returns the stored Material itself, so a change reaches every user of it, unlike
        /// Unity, which gives the renderer its own copy the first time this is read.
        /// </summary>
        public Material material { get => mats.Length > 0 ? mats[0] : null; set => mats = new[] { value }; }
        public Material[] materials { get => (Material[])mats.Clone(); set => mats = value; }
        public Material[] sharedMaterials { get => materials; set => materials = value; }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class Mesh : Object { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Light : Behaviour { }

    public class ParticleSystem : Component
    {
        public void Play() { }
    }

    public class TextMesh : Component
    {
        public string text { get; set; }
    }
}
