/*
 * Sets a UniTask synchronization context as the current one at subsystem registration, before the
 * first scene loads.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class SyncContextInjecter
{
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
	public static void Inject()
	{
		SynchronizationContext.SetSynchronizationContext(new UniTaskSynchronizationContext());
	}
}
