/*
 * Swaps two scene objects by quest result: completion hides the uncompleted-quest object and shows
 * the completed one with an optional fade-in, and the other result does the reverse; either object
 * may be left unset and is then skipped.
 */
using UnityEngine;

public class GameObjectSubstitute : QuestReactiveBase
{
    [SerializeField] private int buildingId;
    [SerializeField] private GameObject uncompletedQuestObject;
    [SerializeField] private GameObject completedQuestObject;
    [SerializeField] private FadeInEffect fadeInEffect;

    public override void OnQuestCompleted()
    {
        if (uncompletedQuestObject != null)
        {
            uncompletedQuestObject.SetActive(false);
        }

        if (completedQuestObject != null)
        {
            completedQuestObject.SetActive(true);
            // The fade runs only on completion, not when the objects switch back.
            fadeInEffect?.StartFadeInEffect();
        }
    }

    public override void OnQuestNotCompleted()
    {
        if (uncompletedQuestObject != null)
        {
            uncompletedQuestObject.SetActive(true);
        }

        if (completedQuestObject != null)
        {
            completedQuestObject.SetActive(false);
        }
    }

    public override int? GetRequiredBuildingId() => buildingId;
}
