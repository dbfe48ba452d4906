/*
 * On Start, registers an empty initialization callback and starts Vuforia unless it is already
 * initialized. OnDestroy unregisters the callback, so the controller keeps no reference to the
 * destroyed component.
 */
using UnityEngine;
using Vuforia;

public class VuforiaLoader : MonoBehaviour
{
	private bool vuforiaOn;

	private VuforiaBehaviour vuforiaBehaviour;

	private void Start()
	{
		VuforiaARController.Instance.RegisterVuforiaInitializedCallback(VuforiaInitialized);
		if (VuforiaRuntime.Instance.InitializationState != VuforiaRuntime.InitState.INITIALIZED)
		{
			VuforiaRuntime.Instance.InitVuforia();
		}
	}

	private void OnDestroy()
	{
		VuforiaARController.Instance.UnregisterVuforiaInitializedCallback(VuforiaInitialized);
	}

	private void VuforiaInitialized()
	{
	}
}
