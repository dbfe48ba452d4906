/*
 * Puts a material into the last slot of each renderer in one building whose mesh filter holds
 * searchedMesh: newMaterial on quest completion, oldMaterial otherwise. The building list is
 * fetched once and cached for later calls.
 */
using System.Linq;
using UnityEngine;
using Utils;

public class MeshMaterialChanger : QuestReactiveBase
{
    [SerializeField] private int buildingId;
    [SerializeField] private Mesh searchedMesh;
    [SerializeField] private Material oldMaterial;
    [SerializeField] private Material newMaterial;

    private Building[] buildings;

    public override void OnQuestNotCompleted()
    {
        Change(oldMaterial);
    }

    public override void OnQuestCompleted()
    {
        Change(newMaterial);
    }

    public override int? GetRequiredBuildingId() => buildingId;

    private void Change(Material material)
    {
        if (buildings == null)
            buildings = BuildingConstructController.I.GetBuildings();

        var building = buildings.FirstOrDefault(x => x.Id == buildingId);

        if (building == null)
        {
            DebugEx.LogWarning("Building not found for id: " + buildingId);
            return;
        }

        var meshFilters = building.gameObject.GetComponentsInChildren<MeshFilter>();

        foreach (var meshFilter in meshFilters)
        {
            if (meshFilter.sharedMesh == searchedMesh)
            {
                var meshRenderer = meshFilter.GetComponent<MeshRenderer>();

                if (meshRenderer != null)
                {
                    // The materials getter hands back an array, so the edited array has to be
                    // assigned back for the renderer to use it; for a renderer with materials A
                    // and B, B is the slot replaced.
                    Material[] materials = meshRenderer.materials;
                    materials[materials.Length - 1] = material;
                    meshRenderer.materials = materials;
                }
            }
        }
    }
}
