/*
 * Central scene controller that links villagers, quests, the walk timer and interactive objects to
 * the on-screen prompts, player input, camera and cursor. Start subscribes its handlers to the
 * static events of those classes, picks a touch or desktop layout, and wires the camera axes. The
 * Show and Hide handlers record the nearest villager, quest or object and toggle the matching
 * prompt. Interact then uses that record to start a dialog, a quest or an object action. Dialog
 * and quest entry turn input off and free the cursor, and their exit paths restore both. OnQuit
 * must run before leaving the scene to detach the static handlers.
 */
using Cinemachine;
using System.Collections;
using UnityEngine;
using SimpleInputNamespace;
using UnityStandardAssets.Characters.ThirdPerson;
using UnityEngine.EventSystems;
using Utils;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Рабочий менеджер игры без сложностей
/// </summary>
public class SimpleGameManager : Singleton<SimpleGameManager>
{
    /// <summary>
    /// Its axis names are set in Start, cleared by StartDialog on desktop, and put back by
    /// RestoreCameraRotation.
    /// </summary>
    public CinemachineFreeLook CinemachineFreeLook;

    [SerializeField]
    private GameObject playerControlPanel;
    [SerializeField]
    private Canvas canvas;
    [SerializeField]
    private WalkTimerController walkTimerController;

    [SerializeField]
    private GameObject startDialogButton;
    [SerializeField]
    private TMP_Text startDialogText;
    [SerializeField]
    private DialogPanel dialogPanel;

    [SerializeField]
    private GameObject completeQuestButton;
    [SerializeField]
    private TMP_Text completeQuestText;
    [SerializeField]
    private GameObject messagePanel;
    [SerializeField]
    private TMP_Text messagePanelText;

    [SerializeField]
    private GameObject interactButton;
    [SerializeField]
    private TMP_Text interactButtonText;

    [SerializeField]
    private GameObject mapPanel;
    [SerializeField]
    private GameObject mapPanelButton;
    [SerializeField]
    private GameObject mapPanelHint;
    [SerializeField]
    private GameMap gameMap;

    [SerializeField]
    private TMP_Text questsCompletedTodayTextMobile;
    [SerializeField]
    private TMP_Text questsCompletedTodayTextPC;

    [Header("Для отладки: ")]
    public bool mobileTest;
    public ThirdPersonCharacter player;
    public GameObject mobileInput;
    public GameObject windowsHint;

    /// <summary>
    /// Set once in Start, then read by every Show and Hide handler to choose between touch buttons
    /// and desktop text prompts.
    /// </summary>
    public bool isMobileInput = false;

    /// <summary>
    /// Lets StartDialog and ShowDialogPossibility ignore new requests while a dialog is open, and
    /// lets DisableGrandpaMovement end a dialog before freezing the player.
    /// </summary>
    public bool isInDialog = false;
    public bool isInQuest = false;
    public QuestPanel questPanel;

    public Joystick LookJoystick;
    ThirdPersonUserControl _userControl;

    /// <summary>
    /// Static, so callbacks can be registered before this object starts. Start runs them once and
    /// then clears the field, so each registration fires at most one time.
    /// </summary>
    public static System.Action callBackAfterGameManagerStart;

    /// <summary>
    /// Interact checks villager first, then quest, then this object, so this object acts only when
    /// the other two are null.
    /// </summary>
    private InteractiveEnvObject interactiveObject;

    private VillagerInteraction villager;
    private Quest quest;

    // Анимация перед квестом
    private bool showAnimationBeforeQuest;

    /// <summary>
    /// Подписка на изменения состояния диалога 
    /// </summary>
    private void Start()
    {
        // The events are static and keep these handlers until UnsubscribeFromEvents removes them,
        // which OnQuit does.
        VillagerInteraction.ShowDialogButton += ShowDialogPossibility;
        VillagerInteraction.HideDialogButton += HideDialogPossibility;
        VillagerInteraction.OnDialogEnded += OnDialogEnded;

        Quest.ShowCompleteQuestButton += ShowCompleteQuestButton;
        Quest.HideCompleteQuestButton += HideCompleteQuestButton;
        Quest.OnQuestCompleted += OnQuestCompleted;

        WalkTimerController.OnTimeExpired += DisableGrandpaMovement;

        InteractiveEnvObject.ShowInteractiveButton += ShowInteractionPossibility;
        InteractiveEnvObject.HideInteractiveButton += HideInteractionPossibility;

        bool onMobile = Application.platform == RuntimePlatform.Android ||
            Application.platform == RuntimePlatform.IPhonePlayer;

        // In the Windows editor, the mobileTest flag replaces the platform check, so the touch
        // layout can be chosen without a device.
        if (Application.platform == RuntimePlatform.WindowsEditor) onMobile = mobileTest;

        if (!onMobile)
        {
            mobileInput.SetActive(false);

            isMobileInput = false;

            windowsHint.SetActive(true);
            // The hint's first child must exist, or GetChild throws. The label's own GameObject
            // name serves as the language key.
            TMP_Text component = windowsHint.transform.GetChild(0).GetComponent<TMP_Text>();
            if (component != null)
                component.text = Session.GetLanguageString(component.name);

            questsCompletedTodayTextMobile.gameObject.SetActive(false);
            questsCompletedTodayTextPC.gameObject.SetActive(true);
        }
        else
        {
            // Routes every Cinemachine axis read through SimpleInput, so the on-screen joystick
            // can drive the free-look camera.
            CinemachineCore.GetInputAxis = SimpleInput.GetAxis;

            isMobileInput = true;

            windowsHint.SetActive(false);

            questsCompletedTodayTextMobile.gameObject.SetActive(true);
            questsCompletedTodayTextPC.gameObject.SetActive(false);
        }
        // For non-students this hides both counters, overriding the toggles just made.
        UpdateQuestsCompletedText();

        print("ismobinput = " + isMobileInput);
        
        // On mobile, the joystick and camera both use "Look X" and "Look Y". On desktop they use
        // "Mouse X" and "Mouse Y". The chained assignment gives the joystick key and the camera
        // axis the same name.
        string camAxisPrefix = onMobile ? "Look" : "Mouse";
        LookJoystick.xAxis.Key = CinemachineFreeLook.m_XAxis.m_InputAxisName = camAxisPrefix + " X";
        LookJoystick.yAxis.Key = CinemachineFreeLook.m_YAxis.m_InputAxisName = camAxisPrefix + " Y";

        // Must be set before SetInputActive, which writes to it.
        _userControl = player.GetComponent<ThirdPersonUserControl>();
        // The first call deactivates the player, free-look camera and brain. The second turns them
        // back on with input enabled, so they end active after a full off-and-on cycle.
        SetInputActive(false, false);
        SetInputActive(true, true);

        callBackAfterGameManagerStart?.Invoke(); callBackAfterGameManagerStart = null;
    }

    /// <summary>
    /// Отписка от событий
    /// </summary>
    public void UnsubscribeFromEvents()
    {
        // Mirrors the subscriptions in Start. It also clears the dialog panel's villager, so no
        // stale target survives the scene.
        VillagerInteraction.ShowDialogButton -= ShowDialogPossibility;
        VillagerInteraction.HideDialogButton -= HideDialogPossibility;
        VillagerInteraction.OnDialogEnded -= OnDialogEnded;

        Quest.ShowCompleteQuestButton -= ShowCompleteQuestButton;
        Quest.HideCompleteQuestButton -= HideCompleteQuestButton;
        Quest.OnQuestCompleted -= OnQuestCompleted;

        WalkTimerController.OnTimeExpired -= DisableGrandpaMovement;

        InteractiveEnvObject.ShowInteractiveButton -= ShowInteractionPossibility;
        InteractiveEnvObject.HideInteractiveButton -= HideInteractionPossibility;
        dialogPanel.CleanVillager();
    }

    /// <summary>
    /// Изменить состояние активности инпута и перса
    /// </summary>
    /// <param name="inputActive"></param>
    /// <param name="playerActive"></param>
    public void SetInputActive(bool inputActive, bool playerActive)
    {
        // playerActive controls only the player object. inputActive controls user control, the
        // free-look camera and the brain, plus, on touch, the mobile input panel.
        player.gameObject.SetActive(playerActive);
        _userControl.inputActive = inputActive;
        CinemachineFreeLook.gameObject.SetActive(inputActive);
        cinemachineBrain.enabled = inputActive;
        if (isMobileInput)
        {
            mobileInput.SetActive(inputActive);
            // The true argument includes inactive joysticks, so each one receives OnPointerUp with
            // a null event even when hidden.
            foreach (Joystick joystick in mobileInput.GetComponentsInChildren<Joystick>(true))
            {
                joystick.OnPointerUp(null);
            }
        }
    }

    /// <summary>
    /// When true, SetCursorVisible forces the cursor visible and SetCursorLock forces it to None.
    /// No shown code sets it.
    /// </summary>
    private static bool blockCursorHide = false;
    public CinemachineBrain cinemachineBrain;

    /// <summary>
    /// On macOS, showing the cursor also unlocks it, because a locked cursor there stays hidden.
    /// </summary>
    public static void SetCursorVisible(bool visible)
    {
        // Если курсор видим всегда, не даем скрыть
        if (blockCursorHide) { visible = true; }

        // Курсор не даёт показаться, когда lockState выставлен как Lock.
        if (visible && ApplicationEx.IsRunningOnMacOS())
        {
            // Set cursor to None in Mac OS (cursor.visible and setting the lockState to None do not overcome the Camera Lock Cursor script.)
            // In other platforms this would cause the cursor to jitter when it locks/unlocks to the center.
            SetCursorLock(CursorLockMode.None);
        }
        Cursor.visible = visible;
    }

    /// <summary>
    /// Курсор внутри игры
    /// </summary>
    /// <param name="mode"></param>
    public static void SetCursorLock(CursorLockMode mode)
    {
        // Если курсор видим всегда, не даем заблокировать
        if (blockCursorHide)
        {
            // Because this forces None, the macOS check below cannot turn it into Confined.
            mode = CursorLockMode.None;
        }
        
        // Кнопку из меню перетащить нельзя, пока заблокирован курсор
        // Если выбрать Lock, курсор будет заблокирован при нажатии на кнопку
        if (mode == CursorLockMode.Locked && ApplicationEx.IsRunningOnMacOS())
        {
            // For example, a request for Locked on macOS becomes Confined, while other platforms
            // keep Locked.
            mode = CursorLockMode.Confined;
        }
        Cursor.lockState = mode;
    }

    /// <summary>
    /// Получить позицию игрока
    /// </summary>
    /// <returns></returns>
    public Vector3 GetPlayerPosition()
    {
        return player.transform.position;
    }

    /// <summary>
    /// При выходе из сцены
    /// </summary>
    /// <param name="movingIntoHouse">Заходит ли дед в дом</param>
    public void OnQuit(bool movingIntoHouse = false)
    {
        // Handlers are detached before the cursor is freed and the walk is stopped. StopWalk
        // receives the inverse flag, so OnQuit() passes true and OnQuit(true) passes false.
        UnsubscribeFromEvents();

        SetCursorVisible(true);
        SetCursorLock(CursorLockMode.None);

        // Остановка таймера холостого хода
        Singleton<IdleToWalker>.I.StopWalk(!movingIntoHouse);
    }

    /// <summary>
    /// Отобразить кнопку диалога
    /// </summary>
    /// <param name="villager"></param>
    private void ShowDialogPossibility(VillagerInteraction villager)
    {
        // While a dialog is open, villagers coming into range are ignored, so the active villager
        // reference is not replaced.
        if (isInDialog)
            return;
        this.villager = villager;
        dialogPanel.SetVillager(villager);
        
        if (isMobileInput)
        {
            startDialogButton.SetActive(true);
            // The touch prompt's label is keyed by the child's name. The desktop prompt below is
            // keyed by startDialogText's own name.
            TMP_Text component = startDialogButton.transform.GetChild(0).GetComponent<TMP_Text>();
            if (component != null)
                component.text = Session.GetLanguageString(component.name);
        }
        else
        {
            startDialogText.text = Session.GetLanguageString(startDialogText.name);
            startDialogText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Убрать кнопку диалога
    /// </summary>
    /// <param name="villager"></param>
    private void HideDialogPossibility(VillagerInteraction villager)
    {
        // Only the villager currently recorded can clear the prompt. A hide event from any other
        // villager does nothing.
        if (this.villager == villager)
        {
            this.villager = null;
            dialogPanel.CleanVillager();
            if (isMobileInput)
            {
                startDialogButton.SetActive(false);
            }
            else
            {
                startDialogText.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Начать диалог
    /// </summary>
    public void StartDialog()
    {
        // Relies on villager being set, as Interact checks before calling this.
        if (isInDialog)
            return;
        
        playerControlPanel.SetActive(false);
        _userControl.inputActive = false;
        dialogPanel.gameObject.SetActive(true);

        villager.StartDialog(Camera.main);
        if (!isMobileInput)
        {
            // Empty axis names stop mouse movement from turning the camera during the dialog.
            // OnDialogEnded restores them after a delay.
            CinemachineFreeLook.m_XAxis.m_InputAxisName = string.Empty;
            CinemachineFreeLook.m_YAxis.m_InputAxisName = string.Empty;
            SetCursorVisible(true);
            SetCursorLock(CursorLockMode.None);
        }
        isInDialog = true;
    }

    /// <summary>
    /// Закончить диалог
    /// </summary>
    public void EndDialog()
    {
        // Only asks the villager to finish. Panels and input come back when the villager raises
        // OnDialogEnded, which runs OnDialogEnded here.
        villager.EndDialog();
    }

    /// <summary>
    /// При завершении диалога
    /// </summary>
    private void OnDialogEnded()
    {
        playerControlPanel.SetActive(true);
        _userControl.inputActive = true;
        dialogPanel.gameObject.SetActive(false);
        if (!isMobileInput)
        {
            // Reverses StartDialog: the cursor is hidden and confined rather than locked, and
            // input comes back at once.
            SetCursorVisible(false);
            SetCursorLock(CursorLockMode.Confined);
            // Touch input never cleared the axes, so the restore runs only on desktop.
            StartCoroutine(RestoreCameraRotation());
        }

        isInDialog = false;
    }

    /// <summary>
    /// Отобразить кнопку взаимодействия
    /// </summary>
    /// <param name="interactiveObject"></param>
    private void ShowInteractionPossibility(InteractiveEnvObject interactiveObject)
    {
        // On desktop this reuses startDialogText, the same label as the dialog prompt, and simply
        // overwrites its text.
        this.interactiveObject = interactiveObject;
        if (isMobileInput)
        {
            interactButton.SetActive(true);
            interactButtonText.text = Session.GetLanguageString("InteractText");
        }
        else
        {
            startDialogText.text = Session.GetLanguageString("InteractText");
            startDialogText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Убрать кнопку взаимодействия
    /// </summary>
    private void HideInteractionPossibility()
    {
        // Unlike the villager and quest handlers, this clears the record without checking which
        // object sent the event.
        interactiveObject = null;
        if (isMobileInput)
        {
            interactButton.SetActive(false);
        }
        else
        {
            startDialogText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Отключение передвижения игрока
    /// </summary>
    private void DisableGrandpaMovement()
    {
        if (isInDialog)
        {
            // A dialog still open when the timer runs out is ended first. Then the player and
            // input are switched off through SetInputActive.
            EndDialog();
        }
        SetInputActive(false, false);
    }

    /// <summary>
    /// Восстановить поворот камеры
    /// </summary>
    /// <returns></returns>
    private IEnumerator RestoreCameraRotation()
    {
        // After 1.3 seconds, the fixed "Mouse" names are written back, which match the desktop
        // prefix chosen in Start.
        yield return new WaitForSeconds(1.3f);
        CinemachineFreeLook.m_XAxis.m_InputAxisName = "Mouse X";
        CinemachineFreeLook.m_YAxis.m_InputAxisName = "Mouse Y";
    }

    /// <summary>
    /// Отобразить кнопку выполнения квеста
    /// </summary>
    /// <param name="quest"></param>
    private void ShowCompleteQuestButton(Quest quest)
    {
        // There is no isInQuest check, so a later quest in range replaces the recorded one.
        this.quest = quest;
        if (isMobileInput)
        {
            completeQuestButton.SetActive(true);
            TMP_Text component = completeQuestButton.transform.GetChild(0).GetComponent<TMP_Text>();
            if (component != null)
                component.text = Session.GetLanguageString(component.name);
        }
        else
        {
            completeQuestText.text = Session.GetLanguageString(completeQuestText.name);
            completeQuestText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Убрать кнопку выполнения квеста
    /// </summary>
    /// <param name="quest"></param>
    private void HideCompleteQuestButton(Quest quest)
    {
        // As with villagers, only the recorded quest can clear the prompt.
        if (this.quest == quest)
        {
            this.quest = null;
            if (isMobileInput)
            {
                completeQuestButton.SetActive(false);
            }
            else
            {
                completeQuestText.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Приступить к выполнению квеста
    /// </summary>
    public void CompleteQuest()
    {
        // Saves Session.ShowAnimation and turns it off for the quest. ExitQuest and
        // OnQuestCompleted restore the saved value. Requires quest to be non-null, as Interact
        // checks.
        showAnimationBeforeQuest = Session.ShowAnimation;
        Session.ShowAnimation = false;

        walkTimerController.gameObject.SetActive(false);
        playerControlPanel.SetActive(false);
        dialogPanel.gameObject.SetActive(false);
        questPanel.gameObject.SetActive(true);
        if (isMobileInput)
        {
            // The plain lookup finds only an active drag listener. The exit paths pass true, so
            // they can find it again once it is inactive.
            canvas.GetComponentInChildren<SimpleInputDragListener>().gameObject.SetActive(false);
        }
        else
        {
            SetCursorVisible(true);
            SetCursorLock(CursorLockMode.None);
        }
        // The quest is started only after the walk UI is hidden and the quest panel is shown.
        quest.CompleteQuest();

        isInQuest = true;
    }

    /// <summary>
    /// Выйти из квеста
    /// </summary>
    public void ExitQuest(bool exitAndStop = false)
    {
        // Restores the same UI and cursor state that CompleteQuest changed, then lets the quest
        // clean up.
        Session.ShowAnimation = showAnimationBeforeQuest;

        walkTimerController.gameObject.SetActive(true);
        playerControlPanel.SetActive(true);
        dialogPanel.gameObject.SetActive(false);
        questPanel.gameObject.SetActive(false);
        if (isMobileInput)
        {
            canvas.GetComponentInChildren<SimpleInputDragListener>(true).gameObject.SetActive(true);
        }
        else
        {
            SetCursorVisible(false);
            SetCursorLock(CursorLockMode.Confined);
        }
        quest.ExitQuest();

        // With exitAndStop, QuestController is also told to stop the running quest.
        // FailToCompleteQuest uses this path.
        if (exitAndStop)
            QuestController.I.StopCurrentQuest();

        // Closes whichever of the three mini-game panels is still open, then hides all displays
        // and marks the prime UI inactive.
        if (UIPrimeController.I.sorobanGamePanel.isActiveAndEnabled)
            UIPrimeController.I.sorobanGamePanel.OnClose();

        if (UIPrimeController.I.sorobanMultiplyPanel.isActiveAndEnabled)
            UIPrimeController.I.sorobanMultiplyPanel.OnGameQuit();

        if (UIPrimeController.I.guessNumberPanel.isActiveAndEnabled)
            UIPrimeController.I.guessNumberPanel.OnGameQuit();

        DisplayController.I.HideAll();
        UIPrimeController.I.UpdateActiveAll(false);

        isInQuest = false;
    }


    /// <summary>
    /// Завершить квест
    /// </summary>
    /// <param name="quest"></param>
    public void OnQuestCompleted(Quest quest)
    {
        // Restores the same state as ExitQuest but does not call quest.ExitQuest or close the
        // mini-game panels. It does refresh the daily counter and show a success message for 2
        // seconds.
        Session.ShowAnimation = showAnimationBeforeQuest;

        walkTimerController.gameObject.SetActive(true);
        playerControlPanel.SetActive(true);
        dialogPanel.gameObject.SetActive(false);
        questPanel.gameObject.SetActive(false);
        if (isMobileInput)
        {
            canvas.GetComponentInChildren<SimpleInputDragListener>(true).gameObject.SetActive(true);
        }
        else
        {
            SetCursorVisible(false);
            SetCursorLock(CursorLockMode.Confined);
        }
        isInQuest = false;
        UpdateQuestsCompletedText();
        
        StartCoroutine(ShowMessagePanelForSeconds(2, Session.GetLanguageString("CompletedQuestText")));
    }

    public void FailToCompleteQuest()
    {
        // Leaves and stops the quest first, then shows the failure message for 2 seconds.
        ExitQuest(true);
        StartCoroutine(ShowMessagePanelForSeconds(2, Session.GetLanguageString("UncompletedQuestText"))); 
    }

    /// <summary>
    /// Показать панель сообщения на определённое количество секунд
    /// </summary>
    /// <param name="seconds"></param>
    public IEnumerator ShowMessagePanelForSeconds(int seconds, string text)
    {
        // The text is set after the panel is activated. Both happen in the same frame before the
        // wait, so the message appears at once.
        messagePanel.SetActive(true);
        messagePanelText.text = text;
        yield return new WaitForSeconds(seconds);
        messagePanel.SetActive(false);
    }

    #region Buttons

    /// <summary>
    /// Вызывается, когда игрок нажимает на кнопку взаимодействия
    /// </summary>
    public void Interact()
    {
        // With several targets in range, the order here decides: a villager beats a quest, and a
        // quest beats an interactive object. The object test uses Unity's truth check, which is
        // false for destroyed objects.
        if (villager != null)
        {
            StartDialog();
        }
        else if (quest != null)
        {
            CompleteQuest();
        }
        else if (interactiveObject)
        {
            interactiveObject.Interact();
        }
    }

    /// <summary>
    /// Вызывается, когда игрок нажимает на кнопку открытия глобальной карты
    /// </summary>
    public void ToggleMap(bool showButton = true)
    {
        // All following states are derived from the new map state. For example, with the map
        // closed, ToggleMap() opens it, disables input, hides the control panel, shows the map
        // button and hides the hint.
        mapPanel.SetActive(!mapPanel.activeSelf);
        // The map is given the player's transform on every toggle, both opening and closing.
        gameMap.FindInterfacePoint(player.transform);
        _userControl.inputActive = !mapPanel.activeSelf;
        playerControlPanel.SetActive(!mapPanel.activeSelf);
        mapPanelButton.SetActive(showButton);
        mapPanelHint.SetActive(!showButton);
    }

    public void UpdateQuestsCompletedText()
    {
        // For students, both counters show completed over total. With 3 of 5 tasks done, both read
        // "3/5".
        if (Session.I.IsStudent)
        {
            questsCompletedTodayTextPC.text = $"{WalkTimerController.questsCompletedToday}/{WalkTimerController.quantityTasks}";
            questsCompletedTodayTextMobile.text = $"{WalkTimerController.questsCompletedToday}/{WalkTimerController.quantityTasks}";
        }
        else
        {
            questsCompletedTodayTextPC.gameObject.SetActive(false);
            questsCompletedTodayTextMobile.gameObject.SetActive(false);
        }
    }

    #endregion
}
