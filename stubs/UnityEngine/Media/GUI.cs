// Stands in for UnityEngine.GUI and GUIUtility (immediate-mode GUI): nothing is drawn, so no button is ever clicked; the copy buffer is a plain string.
namespace UnityEngine
{
    public static class GUI
    {
        public static bool Button(Rect position, string text) => false;
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
