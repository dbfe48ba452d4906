/*
 * Runs the input side of the guess-number game: a start screen, a game screen with an answer field
 * and timer, and a numpad that submits back to this panel. Init must run first to store a numpad,
 * because GoGenericPanel hides that numpad's object. OnGameStart swaps to the game screen and
 * binds the numpad with this panel as acceptor. A submit disables the numpad, passes the text to
 * GuessNumber and, after half a second, clears and reopens the field. OnGameQuit stops any pending
 * reopen and returns to the start screen.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIGuessNumberPanel : MonoBehaviour, ISubmitAcceptor
{
    #region Private Vars

    [SerializeField]
    private RectTransform genericPanel = null;
    [SerializeField]
    private RectTransform gamePanel = null;
    [SerializeField]
    private TMP_InputField answerInput = null;
    [SerializeField]
    private Image timerBGImage = null;
    [SerializeField]
    private Image timerImage = null;
    [SerializeField]
    private Color textComponentColor = default;

    /// <summary>
    /// Replaced in OnGameStart with the numpad chosen for the game.
    /// </summary>
    private INumpadInput numpadInput = null;

    /// <summary>
    /// Handle of the pending ReturnToStart, kept so OnGameQuit can stop it.
    /// </summary>
    private Coroutine returnCrt = null;

    #endregion

    #region UnityEvents

    void Update()
    {
        // Enter is ignored while the field is disabled, which blocks repeat submits during the
        // half-second reset.
        if (answerInput.interactable)
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                OnManualSubmit();
            }
        }
    }

    #endregion

    /// <summary>
    /// Initialize the panel in start state
    /// </summary>
    /// <param name="defaultNumpad">Numpad for setting in panel. In case of no user interaction, default numpad will be enabled</param>
    public void Init(INumpadInput defaultNumpad)
    {
        // Assigned before GoGenericPanel, which reads MyObject from it.
        numpadInput = defaultNumpad;

        GoGenericPanel();

        timerBGImage.gameObject.SetActive(false);
        timerImage.fillAmount = 0;

        answerInput.text = string.Empty;
        answerInput.textComponent.color = textComponentColor;
        answerInput.readOnly = true;
        answerInput.interactable = false;
    }

    #region UI Buttons Events

    public void OnQuit()
    {
        Singleton<GameSelection>.I.GoStandardGames();
        Singleton<GameTypeIndicator>.I.ResetIndicator();
    }

    #endregion

    #region Public

    /// <summary>
    /// Show the correct answer
    /// </summary>
    public void ShowRightAnswer()
    {
        answerInput.textComponent.color = Color.green;
    }

    /// <summary>
    /// Show the wrong answer
    /// </summary>
    public void ShowWrongAnswer()
    {
        answerInput.textComponent.color = Color.red;
    }

    /// <summary>
    /// Set the fill amount value in timer image
    /// </summary>
    public void SetTimer(float value)
    {
        // value is the fill fraction, where 0 is empty and 1 is full.
        timerImage.fillAmount = value;
    }

    /// <summary>
    /// Start the game with the number muneric panel
    /// </summary>
    public void OnGameStart(INumpadInput numpadInput)
    {
        Singleton<UIPrimeController>.I.profilePanel.DisableUserNameDisplay();
        this.numpadInput = numpadInput;
        timerBGImage.gameObject.SetActive(true);

        answerInput.textComponent.color = textComponentColor;

        genericPanel.gameObject.SetActive(false);
        gamePanel.gameObject.SetActive(true);
        // This panel is passed as the acceptor, so the numpad's submit comes back to OnSubmit.
        this.numpadInput.Init(answerInput, this);

        answerInput.interactable = true;
        answerInput.readOnly = false;
        answerInput.Select();
        answerInput.ActivateInputField();
    }

    public void OnGameQuit()
    {
        // Stopping the reset keeps a late ReturnToStart from re-enabling the field after the game
        // has quit.
        if (returnCrt != null)
        {
            StopCoroutine(returnCrt);
        }

        Singleton<UIPrimeController>.I.profilePanel.ToggleUserNameDisplay(false);

        Singleton<UIPrimeController>.I.GoTimerPanel(false);
        timerBGImage.gameObject.SetActive(false);
        Singleton<GuessNumber>.I.OnGameQuit();

        answerInput.interactable = false;

        GoGenericPanel();
    }

    public void OnManualAnswerUpdate()
    {
        answerInput.text = answerInput.text.Trim();
    }

    public void OnManualSubmit()
    {
        if (numpadInput.IsInteractable)
        {
            numpadInput.OnSubmit();
        }

        // The field is disabled only when it holds text, so Enter on an empty field leaves it
        // editable.
        if (answerInput.text.Length > 0)
        {
            answerInput.interactable = false;
        }
    }

    public void FeedbackToggle(bool flag)
    {
        Singleton<UIPrimeController>.I.FeedbackToggle(flag);
    }

    public void GoStat()
    {
        Singleton<UIPrimeController>.I.GoSorobanStatPanel(true);
    }

    #endregion

    #region ISubmitAcceptor Epmlementation

    /// <summary>
    /// Submite the answer. This method is called by numeric panel
    /// </summary>
    public void OnSubmit()
    {
        numpadInput.IsInteractable = false;

        // The text is sent before the coroutine clears it, so GuessNumber receives the submitted
        // answer.
        Singleton<GuessNumber>.I.OnSubmitAnswer(answerInput.text);
        returnCrt = StartCoroutine(ReturnToStart());
    }

    IEnumerator ReturnToStart()
    {
        // The 0.5 s pause leaves the answer and its colour on screen before the field is cleared
        // and re-enabled.
        yield return new WaitForSeconds(0.5f);
        answerInput.text = string.Empty;
        answerInput.textComponent.color = textComponentColor;
        numpadInput.IsInteractable = true;
        answerInput.interactable = true;
        answerInput.readOnly = false;
        answerInput.Select();
        answerInput.ActivateInputField();
    }

    #endregion

    #region Private

    void GoGenericPanel()
    {
        genericPanel.gameObject.SetActive(true);
        gamePanel.gameObject.SetActive(false);
        numpadInput.MyObject.SetActive(false);
    }

    #endregion
}
