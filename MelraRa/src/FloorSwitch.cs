/*
 * Manages one- or two-floor interiors. On OnInit it finds the floor objects, sets which floor
 * button is visible and announces the first floor. After that, floors switch from the button
 * methods or the panel's OnFloorChange event. Every switch raises OnFloorSwitch with the current
 * floor, which BuildingCameraControl uses as its orbit target, and records the floor in
 * BuildingInteriorController.
 */
using UnityEngine;

public class FloorSwitch : MonoBehaviour
{
    public int floorsNumber;
    
    [SerializeField] private GameObject firstFloorButton;
    [SerializeField] private GameObject secondFloorButton;

    private GameObject firstFloor;
    private GameObject secondFloor;
    private GameObject ceiling;

    public static System.Action<GameObject> OnFloorSwitch;

    private void Start()
    {
        UIBuildingInteriorPanel.OnFloorChange += OnFloorChange;
//Ïîäïèñûâàåìñÿ íà âûçîâ ñîáûòèÿ 
        BuildingInteriorController.OnInit += OnInit;
    }

    private void OnDestroy()
    {
        UIBuildingInteriorPanel.OnFloorChange -= OnFloorChange;
        BuildingInteriorController.OnInit -= OnInit;
    }

    private void OnInit(BuildingInterior interior)
    {
        ceiling = interior.Ceiling;
        // Only the first item's parent is used as the floor object, so the first floor needs at
        // least one item.
        firstFloor = interior.FirstFloorInteriorItems[0].transform.parent.gameObject;

        if (interior.SecondFloorInteriorItems.Length == 0)
        {
            // Both buttons are hidden since there is no floor to switch to, and secondFloor stays
            // unset.
            floorsNumber = 1;

            firstFloorButton.SetActive(false);
            secondFloorButton.SetActive(false);
        }
        else
        {
            floorsNumber = 2;

            secondFloor = interior.SecondFloorInteriorItems[0].transform.parent.gameObject;
            secondFloor.SetActive(false);

            firstFloorButton.SetActive(false);
            secondFloorButton.SetActive(true);
        }
        OnFloorSwitch?.Invoke(firstFloor);
    }

    public void GoToSecondFloor()
    {
        // Only the second floor is toggled; the first floor stays active underneath it.
        secondFloor.SetActive(true);

        firstFloorButton.SetActive(true);
        secondFloorButton.SetActive(false);

        OnFloorSwitch?.Invoke(secondFloor);

        Singleton<BuildingInteriorController>.I.SetCurrentFloor(2);
    }

    public void GoToFirstFloor()
    {
        secondFloor.SetActive(false);

        firstFloorButton.SetActive(false);
        secondFloorButton.SetActive(true);

        OnFloorSwitch?.Invoke(firstFloor);

        Singleton<BuildingInteriorController>.I.SetCurrentFloor(1);
    }

    public void ToggleCeiling(bool active)
    {
        ceiling.SetActive(active);
    }

    private void OnFloorChange(int floor)
    {
        Singleton<BuildingInteriorController>.I.SetCurrentFloor(floor);

        // Any value other than 1 is treated as the second floor.
        if (floor == 1)
        {
            GoToFirstFloor();
        }
        else
        {
            GoToSecondFloor();
        }
    }
}
