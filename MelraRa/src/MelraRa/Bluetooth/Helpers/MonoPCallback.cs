using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Turns a managed handler into a function pointer that native code calls with a UTF-8 string:
/// the text itself for Action&lt;string&gt;, the JSON of the value otherwise.
/// </summary>
public static class MonoPCallback
{
	private delegate void NativeCallback(IntPtr data);

	// Native code may call a pointer at any later time, so its delegate is never collected.
	private static readonly List<NativeCallback> Callbacks = new List<NativeCallback>();

	public static IntPtr ActionToIntPtr<T>(this Action<T> action)
	{
		NativeCallback callback = data =>
		{
			var text = Marshal.PtrToStringUTF8(data);
			action?.Invoke(typeof(T) == typeof(string) ? (T)(object)text : JsonUtility.FromJson<T>(text));
		};
		lock (Callbacks)
		{
			Callbacks.Add(callback);
		}
		return Marshal.GetFunctionPointerForDelegate(callback);
	}
}
