/*
 * Drives the house interior screen. It localizes the button labels on each enable, opens the
 * interior panel, leaves for the Soroban scene, and switches between a top-down view and a
 * walk-around player view. Walk and StopWalk change the settings button, ceiling, panels and
 * camera view together, in opposite directions.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIHouseInterior : MonoBehaviour
{
    [SerializeField] private GameObject upDownViewPanel;
    [SerializeField] private GameObject playerViewPanel;
    [SerializeField] private ViewSwitcherInterior viewSwitcher;
    [SerializeField] private Button exitButton;
    [SerializeField] private Button interiorButton;
    [SerializeField] private Button exploreButton;
    [SerializeField] private FloorSwitch floorSwitch;

    private void OnEnable()
    {
        exitButton.GetComponentInChildren<TMPro.TMP_Text>().text = Session.GetLanguageString("BackText");
        interiorButton.GetComponentInChildren<TMPro.TMP_Text>().text = Session.GetLanguageString("InteriorText");
        exploreButton.GetComponentInChildren<TMPro.TMP_Text>().text = Session.GetLanguageString("ExploreText");
    }

    public void GoBuildingInteriorPanel()
    {
        Singleton<UIPrimeController>.I.GoBuildingInteriorPanel();
    }

    public void OnExit()
    {
        // Saved to PlayerPrefs before the load, so the flag survives the scene change.
        PlayerPrefs.SetInt("OnExitHouse", 1);
        GameHelper.SceneLoad("Soroban");
    }

    public void Walk()
    {
        Singleton<UIPublicPanel>.I.SetVisibleSettingsButton(false);
        // Walking starts on the second floor when there is more than one floor; StopWalk does not
        // switch the floor back.
        if (floorSwitch.floorsNumber > 1) floorSwitch.GoToSecondFloor();
        floorSwitch.ToggleCeiling(true);
        upDownViewPanel.SetActive(false);
        playerViewPanel.SetActive(true);
        viewSwitcher.SwitchToPlayer();
    }

    public void StopWalk()
    {
        Singleton<UIPublicPanel>.I.SetVisibleSettingsButton(true);
        floorSwitch.ToggleCeiling(false);
        upDownViewPanel.SetActive(true);
        playerViewPanel.SetActive(false);
        viewSwitcher.SwitchToUpDownView();
    }
}
