namespace MelraRa.Helpers
{
/// <summary>
/// Scene component that forwards a single string argument to DebugEx.Log.
/// </summary>
public class AndroidLogHelper : UnityEngine.MonoBehaviour
{
    public void Log(string text)
    {
        Utils.DebugEx.Log(text);
    }

    public void LogError(string text)
    {
        Utils.DebugEx.Log(text);
    }
}
}
