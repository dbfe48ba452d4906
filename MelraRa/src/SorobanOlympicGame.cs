/*
 * Runs an olympiad round as an IGame with no base class. Init pulls its parts from a positional
 * argument array. ConfirmAnswer scores the typed answer, adds its answer time, shows the typed and
 * the correct number, saves the result through Session and queues a reaction animation.
 * RestConfirmAnswer counts rounds down and tells the host either to start the next game or to
 * finish with the accumulated stats.
 */
using Api;
using Utils;
using Object = UnityEngine.Object;

public class SorobanOlympicGame : IGame
{
    public GameType GameType => gameType;

    protected object host;

    protected GameSettings gameSettings;

    protected int[] sequence;

    protected GameType gameType;

    protected BoardController boardCtrl;

    private TMPro.TMP_InputField answerInput;

    protected ActiveCallbacks activeCallbacks;

    public void Init(params object[] args)
    {
        // Argument positions: 0 is the host, 1 the settings, 2 the sequence, 3 the game type, 8
        // the callbacks, 9 the board and 13 the answer field.
        host = args[0];
        gameSettings = (GameSettings)args[1];
        sequence = (int[])args[2];
        gameType = (GameType)args[3];
        activeCallbacks = (ActiveCallbacks)args[8];
        boardCtrl = (BoardController)args[9];

        answerInput = (TMPro.TMP_InputField)args[13];
    }

    public void OnInterrupt()
    {
        Session.I.PlayingStopped();
        UIPrimeController.I.GoTimerPanel(isActive: false);
        DisplayController.I.GoSettings();
        SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);
        ((IReusable)DisplayController.I.ManualStarter.Starter).Reuse();
    }

    protected int inputAnswerInt = -1;
    public GameStat gameStat = GameStat.empty;

    public void ConfirmAnswer(params object[] args)
    {
        if (Session.ShowAnimation)
        {
            SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);
        }

        inputAnswerInt = -1;
        bool conversion = int.TryParse(answerInput.text, out inputAnswerInt); 
        // args[0] is the correct answer, and args[1] is the start time in realtimeSinceStartup
        // seconds.
        int correctAnswer = (int)args[0];
        bool correct = conversion && (correctAnswer == inputAnswerInt);
        gameStat.correctAnswers += (correct) ? 1 : 0;

        DebugEx.Log(StringEx.AddColorTag($"Correct answer: {gameStat.correctAnswers}", Colors.DarkBlue, true), "", false, null);

        // For example, a question asked at 100.0 and answered at 104.5 adds 4.5 s to playTime.
        float answerTime = UnityEngine.Time.realtimeSinceStartup - (float)args[1];
        gameStat.playTime += answerTime;

        boardCtrl.SetNumberString(inputAnswerInt.ToString());
        if (correct)
        {
            boardCtrl.SetColor(UnityEngine.Color.green);
        }
        else
        {
            boardCtrl.SetColor(UnityEngine.Color.red);
        }
        // The typed number is shown first for the colour feedback, then replaced by the correct
        // one.
        boardCtrl.SetNumberString(correctAnswer.ToString());

        // Each callback kind is added before its request starts, so the host expects both a save
        // and an animation notification.
        activeCallbacks.Add(CallbackAction.DataSave);
        Session.I.RequestWriteOlympicSingleResult((ICallback)host, correct);

        activeCallbacks.Add(CallbackAction.Animation);
        
        if (correct)
        {
            if (!Session.I.IsWinStreakBonus)
            {
                SorobanAnimator.I.Happy((ICallback)host);
                School.CatBehaviorManager.I.FeedCat();
            }
            else
            {
                SorobanAnimator.I.Dance(0, (ICallback)host);
            }
        }
        else
        {
            SorobanAnimator.I.Angry((ICallback)host);
        }
    }

    public bool RestConfirmAnswer(ref int gameCount)
    {
        Session.I.PlayingStopped();
        // gameCount is passed by reference. At 1, it drops to 0 and the stats are finished; above
        // that, the next game starts.
        gameCount--;
        UIPrimeController.I.sorobanPanel.GamePlayed();

        boardCtrl.numberText.gameObject.SetActive(false);
        boardCtrl.inputField.gameObject.SetActive(false);

        if (gameCount > 0)
        {
            ((IReusable)host).NextGame();
            return false;
        }

        ((IReusable)host).Finish(gameStat);

        return true;
    }
}
