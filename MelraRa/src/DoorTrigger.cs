/*
 * Sends the player into a built building; unbuilt buildings ignore the trigger. Any collider
 * entering the trigger stores the building id and exit spawn point in PlayerPrefs. It then frees
 * the cursor, detaches the game manager's events and opens the interior panel. Finally it loads
 * the HouseInterior scene and hides the loading panel once that scene has loaded.
 */
using UnityEngine;

public class DoorTrigger : MonoBehaviour
{
    [SerializeField] private Building building;

    private void OnTriggerEnter(Collider other)
    {
        if (!building.IsBuild)
            return;

        PlayerPrefs.SetInt("buildingId", building.Id);

        PlayerPrefs.SetFloat("playerXPos", building.ExitHouseSpawnPoint.position.x);
        PlayerPrefs.SetFloat("playerYPos", building.ExitHouseSpawnPoint.position.y);
        PlayerPrefs.SetFloat("playerZPos", building.ExitHouseSpawnPoint.position.z);
        // Saved before the scene change so the interior scene and ExitBuildingSpawnPoint can read
        // these keys.
        PlayerPrefs.Save();

        SimpleGameManager.SetCursorVisible(true);
        SimpleGameManager.SetCursorLock(CursorLockMode.None);

        Singleton<SimpleGameManager>.I.UnsubscribeFromEvents();

        Singleton<UIPrimeController>.I.GoBuildingInteriorPanel();
        GameHelper.SceneLoad("HouseInterior", delegate
        {
            Singleton<UIPrimeController>.I?.GoLoadingPanel(false);
        });
    }
}
