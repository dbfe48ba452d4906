/*
 * Declares an internal class HelpManager that has no members, state or behaviour.
 */
using DG.Tweening;
using MelraRa.Utils;
using MelraRa.WebSocketHelper;
using MelraRa.WebSocketHelper.Types;
using NativeShareNamespace;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Toggle = UnityEngine.UI.Toggle;

namespace MelraRa.ObnoLio.Help
{
	internal class HelpManager
	{
		
	}
}
