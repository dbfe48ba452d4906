/*
 * Holds the data for one building interior. BuildingInteriorLoader picks the prefab whose
 * BuildingId matches the stored building. BuildingInteriorController writes prices and built state
 * into the two floor item arrays. FloorSwitch takes each floor object as the parent of that
 * floor's first item and toggles the ceiling.
 */
using UnityEngine;

public class BuildingInterior : MonoBehaviour
{
    [SerializeField] private int buildingId;
    [SerializeField] private Transform enterPositions;
    [SerializeField] private InteriorItem[] firstFloorInteriorItems;
    [SerializeField] private InteriorItem[] secondFloorInteriorItems;
    [SerializeField] private GameObject ceiling;

    public Transform EnterPositions => enterPositions;
    public int BuildingId => buildingId;

    public InteriorItem[] FirstFloorInteriorItems
    {
        get => firstFloorInteriorItems;
        set => firstFloorInteriorItems = value;
    }

    public InteriorItem[] SecondFloorInteriorItems
    {
        get => secondFloorInteriorItems;
        set => secondFloorInteriorItems = value;
    }

    public GameObject Ceiling => ceiling;
}
