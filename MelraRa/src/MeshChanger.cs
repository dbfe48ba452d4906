/*
 * Replaces a mesh on one building's child mesh filters depending on quest result, looking the
 * building up by id on every call.
 */
using System.Linq;
using UnityEngine;
using Utils;

public class MeshChanger : QuestReactiveBase
{
    [SerializeField] private int buildingId;
    [SerializeField] private Mesh searchedMesh;
    [SerializeField] private Mesh newMesh;

    public override void OnQuestCompleted()
    {
        Change(newMesh);
    }

    public override void OnQuestNotCompleted()
    {
        Change(searchedMesh);
    }

    public override int? GetRequiredBuildingId() => buildingId;

    private void Change(Mesh mesh)
    {
        var building = BuildingConstructController.I.GetBuildings().FirstOrDefault(x => x.Id == buildingId);

        if (building == null)
        {
            DebugEx.LogWarning("Building not found for id: " + buildingId);
            return;
        }

        var meshFilters = building.gameObject.GetComponentsInChildren<MeshFilter>();

        foreach (var meshFilter in meshFilters)
        {
            // GetComponentsInChildren here skips inactive objects, and only filters whose shared
            // mesh equals searchedMesh receive the given mesh, so a filter already holding another
            // mesh is left alone.
            if (meshFilter.sharedMesh == searchedMesh)
            {
                meshFilter.sharedMesh = mesh;
            }
        }
    }
}
