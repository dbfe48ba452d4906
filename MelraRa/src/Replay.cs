/*
 * Base for replay prompts where accepting and denying both end by deactivating the replay.
 */
using UnityEngine;

public abstract class Replay : MonoBehaviour, IReplay
{
	public abstract bool IsReplay { get; }

	public virtual void OnAcceptReplay()
	{
		DeactivateReplay();
	}

	public virtual void OnDenyReplay()
	{
		DeactivateReplay();
	}

	protected abstract void DeactivateReplay();
}
