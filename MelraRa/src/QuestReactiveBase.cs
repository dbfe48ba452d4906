/*
 * Contract for components reacting to one building's quest result.
 */
using UnityEngine;

public abstract class QuestReactiveBase : MonoBehaviour
{
    public abstract void OnQuestCompleted();
    public abstract void OnQuestNotCompleted();
    public abstract int? GetRequiredBuildingId();
}
