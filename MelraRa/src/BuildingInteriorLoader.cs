/*
 * When the scene starts, instantiates the first interior prefab whose BuildingId equals the id
 * stored in PlayerPrefs and announces it through OnHouseInteriorLoaded; when none matches, nothing
 * is created and the event is not raised.
 */
using UnityEngine;

public class BuildingInteriorLoader : MonoBehaviour
{
    [SerializeField] private BuildingInterior[] houseInteriors;

    public static System.Action<BuildingInterior> OnHouseInteriorLoaded;

    private void Start()
    {
        //Íàõîä. è àêòèò. íóæíîãî èíòåðüåðà 
        int buildingId = PlayerPrefs.GetInt("buildingId");
        for (int i = 0; i < houseInteriors.Length; i++)
        {
            if (houseInteriors[i].BuildingId == buildingId) 
            {
                BuildingInterior buildingInterior = Instantiate(houseInteriors[i]);
                //Âûçûâàåì ìåòîä
                OnHouseInteriorLoaded.Invoke(buildingInterior);
                break;
            }
        }
    }
}
