/*
 * Switches the school screen between a generic panel and an answer input panel. It wires a numpad
 * to the current input field and sends answers to the room's school board. Submission runs from
 * the Enter key or button through the numpad, and a successful result from the board switches
 * input off.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISchoolPanel : Singleton<UISchoolPanel>, ISubmitAcceptor
{
    public GameObject feedbackButton;
    public RectTransform genericPanel;
    public RectTransform gamePanel;
    public UINumpadInput numpadPanel;
    public RectTransform keyboardPanel;
    public Button submitBtn;

    private TMPro.TMP_InputField typeInField;
    private UIFeedbackPanel feedbackPanel => UIPrimeController.I.feedbackPanel;

    public void Init()
    {
        GoGeneric();
    }

    public void GoGeneric()
    {
        genericPanel.gameObject.SetActive(true);
        gamePanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Stores the field for Update and OnSubmit, and passes this panel to the numpad as its submit
    /// acceptor.
    /// </summary>
    public void GoGame(TMPro.TMP_InputField inputField)
    {
        typeInField = inputField;
        genericPanel.gameObject.SetActive(false);
        gamePanel.gameObject.SetActive(true);
        numpadPanel.Init(inputField, this);
        ToggleInput(true);
    }

    public void OnSubmit()
    {
        AR.RoomController.I.schoolBoard.Submit(typeInField, SubmitCallback);
    }

    /// <summary>
    /// Init runs whether the panel is being shown or hidden.
    /// </summary>
    public void FeedbackPanelActive(bool isActive)
    {
        feedbackPanel.gameObject.SetActive(isActive);
        feedbackPanel.Init();
    }

    public void OnGameQuit()
    {
        AR.RoomController.I.ExitExampleRoutine();
    }

    public void OnQuit()
    {
        GameHelper.SceneLoad("Soroban", OnLoaded);
    }

    /// <summary>
    /// Submits only while the submit button is interactable. After a successful answer, neither
    /// Enter nor the button does anything until GoGame runs again.
    /// </summary>
    public void OnManualSubmit()
    {
        if(submitBtn.IsInteractable())
            numpadPanel.OnSubmit();
    }

    private void Update()
    {
        if (typeInField != null && typeInField.interactable)
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                OnManualSubmit();
            }
        }
    }

    void OnLoaded(AsyncOperation param = null)
    {
        GameSelection.I.HidePanels();
    }

    /// <summary>
    /// Hides the numpad. The keyboard panel is switched off before being set to isOn, so when isOn
    /// is true it goes through a disable and enable, and its OnEnable handlers run again.
    /// </summary>
    private void ToggleInput(bool isOn)
    {
        submitBtn.interactable = isOn;
        numpadPanel.gameObject.SetActive(false);
        keyboardPanel.gameObject.SetActive(false);
        keyboardPanel.gameObject.SetActive(isOn);
    }

    private void SubmitCallback(bool isOk)
    {
        if (isOk)
        {
            ToggleInput(false);
        }
    }
}
