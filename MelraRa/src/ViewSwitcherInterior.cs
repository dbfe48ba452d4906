/*
 * Switches between the overview camera and a walking player inside a building. The interior comes
 * from the loader's static event, which is subscribed in Start, and SwitchToPlayer needs it to be
 * set so it can place the player at the interior's entry point.
 */
using UnityEngine;

public class ViewSwitcherInterior : MonoBehaviour
{
    [SerializeField] private GameObject mainCamera;
    [SerializeField] private GameObject playerCamera;
    [SerializeField] private PlayerMovementInterior player;

    private BuildingInterior interior;

    private void Start()
    {
        BuildingInteriorLoader.OnHouseInteriorLoaded += OnHouseInteriorLoaded;
    }

    public void OnHouseInteriorLoaded(BuildingInterior interior)
    {
        this.interior = interior;
    }
    public void SwitchToPlayer()
    {
        mainCamera.SetActive(false);
        // The player is positioned before activation and Init so that it starts at the entrance.
        player.transform.position = interior.EnterPositions.position;        
        player.gameObject.SetActive(true);
        player.Init();
        playerCamera.SetActive(true);
    }

    public void SwitchToUpDownView()
    {
        mainCamera.SetActive(true);
        player.gameObject.SetActive(false);
        playerCamera.SetActive(false);
    }
}
