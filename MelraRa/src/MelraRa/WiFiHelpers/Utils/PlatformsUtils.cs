/*
 * Extension that reads a native string at a pointer through Marshal.PtrToStringAuto.
 */
using System;
using System.Runtime.InteropServices;

namespace MelraRa.WiFiHelpers.Utils
{
	internal static class PlatformsUtils
	{
		public static string PtrToStringAuto(this IntPtr ptr)
		{
			return Marshal.PtrToStringAuto(ptr);
		}
	}
}
