// Stands in for UnityEngine.Rendering.BlendMode: the blend factors materials are given.
namespace UnityEngine.Rendering
{
    public enum BlendMode { Zero = 0, One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
}
