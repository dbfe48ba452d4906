/*
 * Restores the outdoor state once after leaving a building, because the OnExitHouse flag is
 * deleted as soon as it is seen. The coroutine waits until the IdleToWalker and QuestController
 * singletons exist. It then hides homework and the settings button, switches to walking and moves
 * the player to the position DoorTrigger saved.
 */
using System.Collections;
using System.Collections.Generic;
using School;
using UnityEngine;

public class ExitBuildingSpawnPoint : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        if (PlayerPrefs.GetInt("OnExitHouse") == 1) 
        {
            PlayerPrefs.DeleteKey("OnExitHouse");
            PlayerPrefs.Save();

            StartCoroutine(OnExitHouse());
        }
    }
    //Èíèöèàëèçàöèÿ ïîçèöèè -----------------------
    public IEnumerator OnExitHouse()
    {
        // WaitUntil re-checks each frame, so the rest may run several frames after Start.
        yield return new WaitUntil(() => Singleton<IdleToWalker>.I != null && Singleton<QuestController>.I != null);
        Singleton<HomeworkController>.I.gameObject.SetActive(false);
        Singleton<UIPublicPanel>.I.SetVisibleSettingsButton(false);

        Singleton<IdleToWalker>.I.Walk();
        Singleton<CatBehaviorManager>.I.SwitchBehavior();
        Singleton<SimpleGameManager>.I.player.transform.position = new Vector3(PlayerPrefs.GetFloat("playerXPos"), PlayerPrefs.GetFloat("playerYPos"), PlayerPrefs.GetFloat("playerZPos"));
    }
}
