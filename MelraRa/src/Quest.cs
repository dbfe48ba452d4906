/*
 * Drives one quest point in the scene. Setting IsActive or IsCompleted toggles the visual
 * indicator, raises static events and notifies the optional questReactive. When the player stands
 * in the trigger of an active, incomplete quest, the complete button is offered. CompleteQuest
 * then subscribes to both games' answer events, freezes walking and starts an exercise through the
 * ManualStarter under Display. A correct answer leads to Complete, which unsubscribes through
 * ExitQuest before the flags change; wrong answers count toward a new example or a failure.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;

[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(QuestGameSettings))]
public class Quest : MonoBehaviour
{
    public int id;
    public QuestDialog[] dialog;

    public static System.Action<Quest> OnQuestActivated;
    public static System.Action<Quest> OnQuestStoped;

    public static System.Action<Quest> ShowCompleteQuestButton;
    public static System.Action<Quest> HideCompleteQuestButton;

    public static System.Action<Quest> OnQuestCompleted;

    private bool _isActive = false;
    public bool IsActive 
    { 
        get 
        { 
            return _isActive;
        } 
        set
        {
            // The side effects run on every set, even when the value is unchanged.
            _isActive = value;
            if (_isActive == true)
            {
                visualIndicator.SetActive(true);
                OnQuestActivated?.Invoke(this);
                
                questReactive?.OnQuestNotCompleted();
            }
            else
            {
                visualIndicator.SetActive(false);
                OnQuestStoped?.Invoke(this);
                HideCompleteQuestButton?.Invoke(this);
            }
        }
    }

    private bool _isCompleted = false;
    public bool IsCompleted 
    { 
        get 
        { 
            return _isCompleted;
        } 
        set
        {
            _isCompleted = value;
            if (_isCompleted == true)
            {
                visualIndicator.SetActive(false);

                questReactive?.OnQuestCompleted();
            }
            else
            {
                questReactive?.OnQuestNotCompleted();
            }
        }
    }

    private int incorrectAnswersNumber = 0;
    /// <summary>
    /// -1 means no prerequisite quest, which GetRequiredQuestId returns as null.
    /// </summary>
    [SerializeField] private int requiredQuestId = -1;

    private ManualStarter starterScript;
    
    [SerializeField] private QuestGameSettings questGameSettings;
    [SerializeField] private QuestReactiveBase questReactive;

    [SerializeField] private GameObject visualIndicator;
    
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") && IsActive == true && IsCompleted == false) 
        {
            ActivateCompleteQuestButton();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player") && IsActive == true && IsCompleted == false) 
        {
            HideCompleteQuestButton?.Invoke(this);
        }
    }

    [Button(enabledMode: EButtonEnableMode.Playmode)]
    public void ActivateCompleteQuestButton()
    {
        ShowCompleteQuestButton?.Invoke(this);
    }

    /// <summary>
    /// Each call adds handlers to static events, so each call must be paired with ExitQuest.
    /// Calling it twice would run Complete twice for every correct answer.
    /// </summary>
    public void CompleteQuest() 
    {
        PlusMinusGame.OnConfirmAnswer += Complete;
        PlusMinusGame.OnIncorrectAnswer += OnIncorrectAnswer;
        MultiplyGame.OnConfirmAnswer += Complete;
        MultiplyGame.OnIncorrectAnswer += OnIncorrectAnswer;

        Singleton<IdleToWalker>.I.FreezeWalk();

        GameObject display = GameObject.Find("Display");

        // The search includes inactive children.
        starterScript = display.GetComponentInChildren<ManualStarter>(true);

        if(starterScript != null)
        {
            UIPrimeController primeController = Singleton<UIPrimeController>.I;
            primeController.profilePanel.MakeShopButtonVisible(false);
            
            INumpadInput numPad = primeController.numpadPanel;
            IGameStarter gameStarter = null;
            System.Type gameTypeScript = null;

            // Uses the type of the last homework if there is one, otherwise the default quest
            // homework.
            GameType gameType = (Api.HomeworkApi.LastMindHomework?.GetOldHomeworkType()) ?? Api.HomeworkApi.GetDefaultQuestHomework().GetOldHomeworkType();

            // Any other game type reaches OnGameChosen with gameStarter and gameTypeScript still
            // null.
            switch (gameType)
            {
                case GameType.PlusMinus:
                case GameType.Plus:
                case GameType.Minus:
                    primeController.GoSoroban(true);
                    gameStarter = primeController.sorobanPanel;
                    gameTypeScript = typeof(SorobanStandardGame);
                    break;
                case GameType.Multiply:
                    primeController.GoSorobanMultiply(true);
                    gameStarter = primeController.sorobanMultiplyPanel;
                    gameTypeScript = typeof(MultiplyStandardGame);
                    break;
                case GameType.GuessNumber:
                    Singleton<GuessNumber>.I.Init();
                    gameStarter = Singleton<GuessNumber>.I;
                    gameTypeScript = typeof(GuessNumberStandardGame);
                    break;
            }

            starterScript.OnGameChosen(gameStarter, gameType, gameTypeScript, numPad);

            starterScript.InitQuestGameSettings();
            starterScript.OnStartBtn();
        }
    }

    public void ExitQuest() 
    {
        Singleton<UIPublicPanel>.I.ChangeSocialButtonVisibility(false);

        PlusMinusGame.OnConfirmAnswer -= Complete;
        PlusMinusGame.OnIncorrectAnswer -= OnIncorrectAnswer;
        MultiplyGame.OnConfirmAnswer -= Complete;
        MultiplyGame.OnIncorrectAnswer -= OnIncorrectAnswer;

        Singleton<IdleToWalker>.I.UnfreezeWalk();
    }
    /// <summary>
    /// ExitQuest runs first so that no further answer events reach this quest. Setting IsActive to
    /// false hides the indicator and fires OnQuestStoped; IsCompleted then notifies questReactive
    /// of completion.
    /// </summary>
    private void Complete()
    {
        ExitQuest();
        OnQuestCompleted?.Invoke(this);
        HideCompleteQuestButton?.Invoke(this);
        Singleton<DisplayController>.I.HideAll();
        IsActive = false;
        IsCompleted = true;
    }

    /// <summary>
    /// The second and fourth wrong answers start a new example after 1.1 seconds. The sixth fails
    /// the quest and resets the count to zero. Odd counts do nothing.
    /// </summary>
    private void OnIncorrectAnswer()
    {
        incorrectAnswersNumber++;

        if (incorrectAnswersNumber == 2 || incorrectAnswersNumber == 4) 
        {
            StartCoroutine(StartNewExample());
        } 
        else if (incorrectAnswersNumber == 6) 
        {
            StartCoroutine(FailToCompleteQuest());

            incorrectAnswersNumber = 0;
        }
    }

    public IEnumerator StartNewExample() 
    {
        yield return new WaitForSeconds(1.1f);

        starterScript.OnStartBtn();
    }

    public IEnumerator FailToCompleteQuest() 
    {
        yield return new WaitForSeconds(1.1f);

        Singleton<SimpleGameManager>.I.FailToCompleteQuest();
    }

    /// <summary>
    /// A building id of 0 from questReactive counts as none and is returned as null.
    /// </summary>
    public int? GetRequiredBuildingId()
    {
        int? requiredBuildingId = questReactive.GetRequiredBuildingId();
        return requiredBuildingId == 0 ? null : requiredBuildingId;
    }

    public int? GetRequiredQuestId()
    {
        return requiredQuestId == -1 ? null : (int?)requiredQuestId;
    }
}
