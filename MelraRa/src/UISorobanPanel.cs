/*
 * Starts the general soroban games. OnStartGame stores the injected game, numpad and return
 * action, sets the game count from GamesToPlay and calls NextGame. NextGame asks the quest API or
 * the session for a sequence. SequenceCallback parses that sequence and passes it, with the
 * settings and remaining count, to UISorobanGamePanel.Preset. RegisterResult sends an answer to
 * the session and routes the success flag back to the stored ICallback as a DataSave notification.
 */
using System;
using UnityEngine;
using Api;
using Api.Types;
using AR.Utils;

public class UISorobanPanel : MonoBehaviour, IGameStarter
{
    /// <summary>
    /// Looked up through UIPrimeController on each access, not cached.
    /// </summary>
    private UISorobanGamePanel sorobanGamePanel => Singleton<UIPrimeController>.I.sorobanGamePanel;

    /// <summary>
    /// Set from GamesToPlay on each start, lowered by GamePlayed, and passed to the game panel with
    /// each sequence.
    /// </summary>
    private int gameCountProgress;
    private ICallback callbackObj;
    private GameType currentGameType;
    private IGame currentGame;
    private INumpadInput currentNumpadInput;
    private Action<GameStat> returnAction;
    private GameSettings gameSettings;

    /// <summary>
    /// Init soroban main panel
    /// </summary>
    public void Init()
    {
        Singleton<GameTypeIndicator>.I?.ToggleTrigger(true);
        if (!gameSettings)
            gameSettings = Singleton<DisplayController>.I.gameSettings;
        SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);
        sorobanGamePanel.gameObject.SetActive(false);
        // The greeting is skipped while the animator is already playing its queue.
        if (Session.ShowAnimation && !Singleton<SorobanAnimator>.I.PlayingQueue)
        {
            Singleton<SorobanAnimator>.I.Hello(null);
        }
    }

    /// <summary>
    /// used when changing the statistic date or leaving statistic
    /// </summary>
    public void OnReset()
    {
        if (!gameSettings)
            gameSettings = Singleton<DisplayController>.I.gameSettings;
        gameSettings.ResetPlusMinus();
        // Clears the stored homework id for the current game type.
        Singleton<Session>.I.SetHomeworkId(gameSettings.GameType, string.Empty);
    }

    /// <summary>
    /// Replay usage
    /// </summary>
    public void GamePlayed()
    {
        gameCountProgress--;
    }

    public void OnHomeworkLoad()
    {
        // Only the default role may load homework; any other role gets a short popup.
        if (!Singleton<Session>.I.RoleId.Equals(Session.DEFAULT_ROLE_ID))
        {
            Singleton<PopupController>.I.Show(Session.GetLanguageString("no_data", ""), 1.5f);
            return;
        }
        Singleton<UIPrimeController>.I.GoLoadingPanel();
        // The flag is set before either branch, whether the game scene must be loaded or
        // GameSelection already exists.
        GameSelection.PressHomeworkButton = true;
        if (Singleton<GameSelection>.NoInstance())
            Singleton<Session>.I.LoadGameScene();
        else
            Singleton<GameSelection>.I.GoHomework(true);
    }

    public void OnStartGame(GameType gameType, IGame game, INumpadInput numpadInput, Action<GameStat> returnAction = null)
    {
        if (Singleton<UIPrimeController>.I.tutorialPanel.tutorialShown)
        {
            Singleton<UIPrimeController>.I.tutorialPanel.Continue();
        }
        currentGameType = gameType;
        // A null game or numpad throws before any panel changes.
        currentGame = game ?? throw new NullReferenceException("Injection is Null");
        currentNumpadInput = numpadInput ?? throw new NullReferenceException("Injection is Null");
        Singleton<DisplayController>.I.GoNumericGame();
        this.returnAction = returnAction;
        Singleton<UIPrimeController>.I.GoLoadingPanel();
        if (gameSettings == null)
            gameSettings = Singleton<DisplayController>.I.gameSettings;
        gameCountProgress = gameSettings.GamesToPlay;
        NextGame();
    }
    public void NextGame()
    {
        // A quest supplies its own sequence; otherwise the session builds one from the themes,
        // actions, capacity and operation settings.
        if (gameSettings.IsQuestActive)
            HomeworkApi.GetQuestSequence(QuestSequenceCallback);
        else
            Singleton<Session>.I.RequestSorobanSequence(
            gameSettings.ThemeIds.ToArray(),
            currentGameType,
            SorobanUtility.actionsArray[gameSettings.ActionsId],
            gameSettings.Capacity,
            gameSettings.OptypeStr,
            gameSettings.OpnumStr,
            gameSettings.RandomNumbers,
            SequenceCallback);
    }
    /// <summary>
    /// Workflow-Quit
    /// </summary>
    public void FeedbackToggle()
    {
        Singleton<UIPrimeController>.I.FeedbackToggle();
    }

    /// <summary>
    /// Quit and show statistics
    /// </summary>
    public void GoStatPanel()
    {
        Singleton<UIPrimeController>.I.GoSorobanStatPanel();
    }

    /// <summary>
    /// Quit and show achievements
    /// </summary>
    public void GoAchievementsPanel()
    {
        Singleton<UIPrimeController>.I.ShowAchievementsPanel();
    }

    public void OnStartInternal()
    {
        // Always just shows a popup.
        Singleton<PopupController>.I.Show("Internal generation is not supported", 1.5f);
    }

    public void OnQuit()
    {
        // OneString is reset on quit, so the next game starts without it.
        gameSettings.OneString = false;
        Singleton<GameSelection>.I.GoStandardGames();
        Singleton<GameTypeIndicator>.I.ResetIndicator();
        if (Singleton<UIPrimeController>.I.tutorialPanel.tutorialShown)
        {
            Singleton<UIPrimeController>.I.tutorialPanel.Continue();
        }
    }

    public void RegisterResult(int correctAnswer, int inputAnswer, ICallback callbackObj, System.Object host = null)
    {
        // Kept so that RegisteredResult can report the outcome to this object; each call replaces
        // the previous target.
        this.callbackObj = callbackObj;
        Singleton<Session>.I.RequestWriteResult(
                    RegisteredResult,
                    gameSettings.ThemeIds.ToArray(),
                    currentGameType,
                    gameSettings.SpeedValue,
                    gameSettings.CalculateId,
                    (int)gameSettings.Capacity,
                    correctAnswer,
                    inputAnswer,
                    gameSettings.OneString,
                    gameSettings.OptypeStr,
                    gameSettings.OpnumStr,
                    SorobanUtility.actionsArray[gameSettings.ActionsId],
                    host);
    }

    #region callback methods
    /// <summary>
    /// Get sequence response from server
    /// </summary>
    /// <param name="response"> Wrapper of sequence string from db</param>
    private void SequenceCallback(SequenceResponse response)
    {
        Singleton<UIPrimeController>.I.GoLoadingPanel(false);
        // A null sequence only hides the loading panel and nothing is started.
        if (response.sequence == null)
            return;
        int[] array = SorobanUtility.ParseSequenceStr(response.sequence);
        Singleton<UIPrimeController>.I.GoSorobanGamePanel();
        sorobanGamePanel.Preset(
            currentGame,
            currentNumpadInput,
            array,
            currentGameType,
            gameSettings.SpeedValue,
            gameSettings.IsRepeat,
            gameSettings.OneString,
            true,
            gameCountProgress,
            gameSettings.HWDateStr,
            gameSettings.CalculateId,
            returnAction,
            response.questSequence);
    }

    private void QuestSequenceCallback(GameSequence sequence)
    {
        // Wraps the quest's sequence strings so that quest and regular games share
        // SequenceCallback.
        var tempSeq = new SequenceResponse()
        {
            sequence = sequence.GetSequenceStrings().ToArray(),
            questSequence = sequence,
        };
        SequenceCallback(tempSeq);
    }

    /// <summary>
    /// Sequence writing result callback
    /// </summary>
    /// <param name="isOk">Did it succeed</param>
    private void RegisteredResult(bool isOk)
    {
        callbackObj.Notify(isOk, CallbackAction.DataSave);
    }
    #endregion
}
