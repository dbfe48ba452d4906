/*
 * Shows or hides named direct children of one building according to its quest result. Completion
 * turns on the children listed for activation and turns off those listed for hiding, and the other
 * result reverses both.
 */
using System;
using System.Linq;
using UnityEngine;
using Utils;

public class GameObjectActivator : QuestReactiveBase
{
    [SerializeField] private int buildingId;
    [SerializeField] private string[] gameObjectToBeActivatedNames;
    [SerializeField] private string[] gameObjectToBeHiddenNames;

    private Building[] buildings;

    public override void OnQuestCompleted()
    {
        SetActive(true);
    }

    public override void OnQuestNotCompleted()
    {
        SetActive(false);
    }

    public override int? GetRequiredBuildingId() => buildingId;

    private void SetActive(bool active)
    {
        // The building list is fetched on first use and reused for later calls.
        if (buildings == null)
            buildings = BuildingConstructController.I.GetBuildings();

        var building = buildings.FirstOrDefault(x => x.Id == buildingId);

        if (building == null)
        {
            DebugEx.LogWarning("Building not found for id: " + buildingId);
            return;
        }

        foreach (Transform child in building.transform)
        {
            if (gameObjectToBeActivatedNames.Contains(child.name))
            {
                child.gameObject.SetActive(active);
            }

            // This check runs after the activation list, so a name in both lists ends up at
            // !active.
            if (gameObjectToBeHiddenNames.Contains(child.name))
            {
                child.gameObject.SetActive(!active);
            }
        }
    }
}
