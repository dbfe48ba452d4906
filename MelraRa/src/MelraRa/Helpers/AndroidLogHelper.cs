/*
 * Exposes Log and LogError, and both forward the text to DebugEx.Log.
 */
namespace MelraRa.Helpers
{
public class AndroidLogHelper : UnityEngine.MonoBehaviour
{
    public void Log(string text)
    {
        global::Utils.DebugEx.Log(text);
    }

    public void LogError(string text)
    {
        global::Utils.DebugEx.Log(text);
    }
}
}
