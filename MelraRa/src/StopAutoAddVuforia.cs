/*
 * On Awake, uses reflection to build a delegate for VuforiaRuntime's non-public
 * AttachVuforiaToMainCamera method on the runtime instance. It then removes that delegate from
 * SceneManager.sceneLoaded, so later scene loads no longer call it. A failure is logged, and the
 * component removes itself either way.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Vuforia;
using Utils;

public class StopAutoAddVuforia : MonoBehaviour
{
	private void Awake()
	{
		try
		{
			_ = typeof(SceneManager).GetEvent("sceneLoaded").EventHandlerType;
			MethodInfo method = typeof(VuforiaRuntime).GetMethod("AttachVuforiaToMainCamera", BindingFlags.Instance | BindingFlags.NonPublic);
			// Delegate removal matches on target and method, so this newly built delegate removes
			// the one already subscribed.
			SceneManager.sceneLoaded -= Delegate.CreateDelegate(typeof(UnityAction<Scene, LoadSceneMode>), VuforiaRuntime.Instance, method) as UnityAction<Scene, LoadSceneMode>;
		}
		catch (Exception ex)
		{
			DebugEx.LogError("Cant remove the AttachVuforiaToMainCamera action. Exception " + ex.Message);
		}
		UnityEngine.Object.Destroy(this);
	}
}
