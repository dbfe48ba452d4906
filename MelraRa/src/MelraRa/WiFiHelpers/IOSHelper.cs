/*
 * Gives iOS the same behaviour as MacOSHelper, adding nothing.
 */
using UnityEngine;

namespace MelraRa.WiFiHelpers
{
	internal class IOSHelper : MacOSHelper
	{
	}
}
