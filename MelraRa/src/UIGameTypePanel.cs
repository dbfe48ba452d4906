/*
 * Configures the game-type menu buttons and the shared profile and AR controls, depending on
 * whether the standard games or homework panel is open, and sends each menu button to its panel or
 * scene flow. OnEnable picks one of two button layouts from GameSelection state. It then reopens
 * chat for guests who have chat access and asks Session to load messages, with UIPublicPanel
 * reporting new ones. The homework and exercises handlers hide the menu before handing control to
 * GameSelection or a scene load. OnQuit picks one of three exits: closing the game panels for a
 * student, reloading the school view in the school app, or GameSelection's own quit.
 */
using UnityEngine;

public class UIGameTypePanel : MonoBehaviour
{
    #region Inspector Vars

    public GameObject logo;
    public GameObject activitySelectionPanel;
    public GameObject statBtn;
    public GameObject achievementsBtn;
    public GameObject feedbackBtn;
    public GameObject chatBtn;
    public GameObject buildingBuyingBtn;

    #endregion

    #region UnityEvents

    void OnEnable()
    {
        // The chat button starts hidden on every enable, and EnableChatButtonToGuest at the end is
        // the only place here that turns it back on, so for non-guests it stays off.
        chatBtn.SetActive(false);

        if (Singleton<GameSelection>.I.IsStandardGamesPanelOrHWPanelActive)
        {
            activitySelectionPanel.SetActive(false);
            // The stats and building buttons appear only when OnHomework is exactly false, so they
            // stay hidden during homework.
            statBtn.SetActive(Singleton<GameSelection>.I?.OnHomework == false);
            achievementsBtn.SetActive(false);
            feedbackBtn.SetActive(false);
            buildingBuyingBtn.SetActive(Singleton<GameSelection>.I?.OnHomework == false);

            Singleton<UIPrimeController>.I.profilePanel.ToggleUserNameDisplay(false);

            Singleton<UIPrimeController>.I.ShowARPanel(false);
            Singleton<UIPrimeController>.I.profilePanel.MakeShopButtonVisible(false);
        }
        else
        {
            activitySelectionPanel.SetActive(true);
            statBtn.SetActive(true);
            achievementsBtn.SetActive(true);
            feedbackBtn.SetActive(true);
            buildingBuyingBtn.SetActive(true);

            Singleton<UIPrimeController>.I.profilePanel.ToggleUserNameDisplay(true);
            Singleton<UIPrimeController>.I.ShowARPanel(true);
            Singleton<UIPrimeController>.I.profilePanel.MakeShopButtonVisible(true);
        }

        // This runs after both layouts, so neither branch can undo the guest chat check.
        EnableChatButtonToGuest();

        Session.I.LoadMessage(Singleton<UIPublicPanel>.I.CheckNewMessageState);
    }

    #endregion

    #region UI Buttons Events

    public void EnableChatButtonToGuest()
    {
        if (Session.I.IsGuest && ChatAccessBonus.accessToChat)//предусмотрено что проверяется на гостя в нужных сценах, но мало ли что и где и как изменится
            chatBtn.SetActive(true);
    }

    public void OnQuit()
    {
        Singleton<UIPrimeController>.I.profilePanel.ToggleUserNameDisplay(true);
        // A student with the standard or homework panel open only has those panels hidden; anyone
        // else, or anyone with the panels closed, falls through to the school or general quit.
        if (Singleton<GameSelection>.I.IsStandardGamesPanelOrHWPanelActive && Session.I.IsStudent)
        {
            Singleton<GameSelection>.I.HidePanels();
        }
        else if (Session.IS_SCHOOL_APP)
        {
            Session.I.LoadSchool();
            Singleton<UIPrimeController>.I.lessonPanel.MoveMenuBtn(true);
            Singleton<UIPrimeController>.I.lessonPanel.SetActiveAllElements(true);
        }
        else
        {
            Singleton<GameSelection>.I.OnQuit();
        }
    }

    public void OnHomeworkLoad()
    {
        Singleton<UIPrimeController>.I.profilePanel.ToggleUserNameDisplay(false);
        // Only the default role may load homework; any other role gets a localized "no_data" popup
        // and the menu stays unchanged.
        if (!Session.I.RoleId.Equals(Session.DEFAULT_ROLE_ID))
        {
            Singleton<PopupController>.I.Show(Session.GetLanguageString("no_data"));
        }
        else
        {
            activitySelectionPanel.SetActive(false);
            statBtn.SetActive(false);
            achievementsBtn.SetActive(false);
            feedbackBtn.SetActive(false);
            buildingBuyingBtn.SetActive(false);
            Singleton<UIPrimeController>.I.ShowARPanel(false);
            Singleton<UIPrimeController>.I.GoLoadingPanel(true);
            // The static flag is set before branching, so it is already true whichever of the
            // scene load or GoHomework runs.
            GameSelection.PressHomeworkButton = true;
            // When no GameSelection instance exists yet, the game scene is loaded instead of
            // calling GoHomework.
            if (Singleton<GameSelection>.NoInstance())
            {
                Session.I.LoadGameScene();
            }
            else
            {
                Singleton<GameSelection>.I.GoHomework(true);
            }
            Singleton<UIPrimeController>.I.profilePanel.MakeShopButtonVisible(false);        
        }
    }

    public void OnExercisesLoad()
    {

        Singleton<UIPrimeController>.I.profilePanel.ToggleUserNameDisplay(false);
        activitySelectionPanel.SetActive(false);
        achievementsBtn.SetActive(false);
        feedbackBtn.SetActive(false);
        // Unlike homework loading, exercises keep the building and stats buttons visible.
        buildingBuyingBtn.SetActive(true);
        Singleton<UIPrimeController>.I.ShowARPanel(false);
        Singleton<GameSelection>.I.GoStandardGames();
        Singleton<GameTypeIndicator>.I?.ResetIndicator();
        Singleton<UIPrimeController>.I.profilePanel.MakeShopButtonVisible(false);
        statBtn.SetActive(true);
    }

    public void FeedbackToggle()
    {
        Singleton<UIPrimeController>.I.FeedbackToggle(true);
    }

    public void GoBuildingConstructPanel()
    {
        if (Singleton<GameSelection>.I.IsStandardGamesPanelOrHWPanelActive)
        {
            // The standard or homework panel is closed first, so the building panel does not open
            // on top of it.
            Singleton<GameSelection>.I.ToggleStandard(false);
        }
        Singleton<UIPrimeController>.I.GoBuildingConstructPanel();

        // If the tutorial is being shown, it moves on to its next step as the building panel
        // opens.
        if (Singleton<UIPrimeController>.I.tutorialPanel.tutorialShown)
        {
            Singleton<UIPrimeController>.I.tutorialPanel.Continue();
        }
    }

    public void GoStatPanel()
    {
        Singleton<UIPrimeController>.I.GoSorobanStatPanel(true);
    }

    public void GoAchievementsPanel()
    {
        Singleton<UIPrimeController>.I.ShowAchievementsPanel(true);
    }

    public void GoChatPanel()
    {
        Singleton<UIPrimeController>.I.ShowChatPanel(true);
    }

    #endregion
}
