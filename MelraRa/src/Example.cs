/*
 * Passes a key and a managed completion handler to a native function statically linked into the
 * app. MonoPCallback.ActionToIntPtr turns the handler into a pointer the native side can call back
 * with a ResultData.
 */
using System;
using UnityEngine.Scripting;
using System.Runtime.InteropServices;

public class Example
{
    public class ResultData
    {
        public bool Success;
        public String ValueStr;
        public int ValueInt;
    };

    [DllImport ("__Internal")]
    extern static private void GetSomeDataWithCallback(string key, System.IntPtr callback);

    public static void GetSomeData(string key, System.Action<ResultData> completionHandler)
    {
        GetSomeDataWithCallback(key, MonoPCallback.ActionToIntPtr<ResultData>(completionHandler));
    }
}
