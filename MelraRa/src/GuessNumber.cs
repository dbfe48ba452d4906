/*
 * Runs a timed round in which a random number, built from the digits chosen in the settings, is
 * shown on the abacus and the player types it back. Init must run first, because it sets
 * gameSettings and abacusCtrl. OnStartGame stores the callback and calls Preset, which keeps its
 * arguments for Reuse and sets up the IGame. PrepareGame then resets the counters, starts the
 * Update timer and shows the first number. Each answer is scored against the shown value and is
 * followed by a new number, until the timer ends the round in GameEnd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuessNumber : Singleton<GuessNumber>, IGameStarter, IReusable, ICallback
{
    /// <summary>
    /// Arguments of the last Preset call, passed again by Reuse to start another round with the
    /// same game and numpad.
    /// </summary>
    private object[] reusableArgs;

    private IGame game;
    private float gameTime;
    private float showTime;
    /// <summary>
    /// timer flag
    /// </summary>
    private bool gameRunning;

    /// <summary>
    /// Seconds elapsed in the round, advanced by Update while gameRunning is set and clamped to
    /// gameTime.
    /// </summary>
    private float timer;
    /// <summary>
    /// Value currently on the abacus; answers are compared with it, and GenerateSequense avoids
    /// repeating it.
    /// </summary>
    private int abacus;

    private AbacusController abacusCtrl;
    private GameSettings gameSettings;
    private Action<GameStat> returnAction;

    private int correctAnswers;
    private int incorrectAnswers;
    
    /// <summary>
    /// Handle of the running hide timer, stopped on an answer or a quit so that an old timer cannot
    /// hide the next number early.
    /// </summary>
    private Coroutine showNumberCrt;

    public void OnStartGame(GameType gameType, IGame game, INumpadInput numpadInput, Action<GameStat> returnAction)
    {
        this.returnAction = returnAction;
        Preset(game, numpadInput);
    }

    public void Preset(params object[] args)
    {
        reusableArgs = args;
        // Expects args[0] to be an IGame and args[1] an INumpadInput; gameSettings is expected to
        // have been set by Init before this.
        game = (IGame)args[0];
        game.Init(this, gameSettings);

        PrepareGame((INumpadInput)args[1]);
    }

    public void Reuse()
    {
        Preset(reusableArgs);
    }

    public void NextGame()
    {
        GenerateSequense();
    }

    public void Finish(GameStat gameStat)
    {
    }

    public void Notify(bool isOk, CallbackAction callbackAction)
    {
        if (!isOk)
        {
            // Only a failed callback is reported; a successful one needs no action here.
            Utils.LogHelper.ReportWarning($"Received {isOk} on {callbackAction} callback action!");
            return;
        }
    }

    public void Init()
    {
        if (Session.ShowAnimation)
        {
            Singleton<SorobanAnimator>.I.Hello();
        }

        Singleton<DisplayController>.I.GoSettings();

        // Settings are fetched from the display controller only when not yet set; later calls keep
        // the same object.
        if (!gameSettings)
        {
            gameSettings = Singleton<DisplayController>.I.gameSettings;
        }

        Singleton<UIPrimeController>.I.GoGuessNumber();

        gameSettings.ResetGuessNumber();

        abacusCtrl = Singleton<DisplayController>.I.abacus;
        abacusCtrl.ToggleKnuckles(true);
    }

    public void OnGameQuit()
    {
        game.OnInterrupt();

        gameSettings.CalculateId = 2;
        abacusCtrl.ToggleKnuckles(true);
        // Clearing the flag stops Update from ticking, so GameEnd is not reached for a quit round.
        gameRunning = false;
        if (showNumberCrt != null)
        {
            StopCoroutine(showNumberCrt);
        }
        SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);
        Singleton<DisplayController>.I.GoSettings();
        Singleton<GameTypeIndicator>.I.ToggleTrigger(true);
    }

    public void OnSubmitAnswer(string answer)
    {
        // The game rules receive every answer first, including text that does not parse as an
        // integer.
        game.ConfirmAnswer(answer);

        if (showNumberCrt != null)
        {
            StopCoroutine(showNumberCrt);
        }

        int ans;
        // Text that does not parse counts as wrong, like a mismatching number; leading zeros parse
        // away, so "07" matches 7.
        if (int.TryParse(answer, out ans))
        {
            if (ans == abacus)
            {
                correctAnswers++;
                Singleton<UIPrimeController>.I.guessNumberPanel.ShowRightAnswer();
                Singleton<AudioController>.I.PlayCorrectAnswer();

                // Beads are stored offline only for guest sessions, each under a fresh GUID key.
                if (Singleton<Session>.I.IsGuest)
                {
                    var earnedBeads = CalculateEarnedBeads();
                    Api.Village.OfflineStore.AddOrIncreaseBeadsForChest(Guid.NewGuid().ToString(), earnedBeads);
                }
            }
            else
            {
                incorrectAnswers++;
                Singleton<UIPrimeController>.I.guessNumberPanel.ShowWrongAnswer();
                Singleton<AudioController>.I.PlayWrongAnswer();
            }
        }
        else
        {
            incorrectAnswers++;
            Singleton<UIPrimeController>.I.guessNumberPanel.ShowWrongAnswer();
            Singleton<AudioController>.I.PlayWrongAnswer();
        }
        
        // A new number follows every answer, right or wrong, and a new hide timer starts with it.
        GenerateSequense();
    }

    public virtual int CalculateEarnedBeads()
    {
        // Digit count plus a fixed bonus; for example, Capacity 3 gives 3 plus BonusAmount.
        return (int)gameSettings.Capacity + CorrectAnswerBonus.BonusAmount;
    }

    void Update()
    {
        if (!gameRunning)
        {
            return;
        }

        //Tick
        timer += Time.deltaTime;

        //Game is over
        if (timer >= gameTime)
        {
            // Clamping makes the SetTimer call below draw exactly 1 (a full bar), and clearing the
            // flag makes GameEnd run once.
            timer = gameTime;
            gameRunning = false;
            GameEnd();
        }

        // Passes the elapsed fraction from 0 to 1; for example, 15 s of a 60 s round gives 0.25.
        Singleton<UIPrimeController>.I.guessNumberPanel.SetTimer(timer / gameTime);
    }

    private void PrepareGame(INumpadInput numpadInput)
    {
        Singleton<GameTypeIndicator>.I.ToggleTrigger(false);

        correctAnswers = 0;
        incorrectAnswers = 0;

        SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameActionGuessNumber);
        showTime = gameSettings.ShowTime;
        gameTime = gameSettings.GameTime;

        Singleton<DisplayController>.I.GoAbacusGame();
        Singleton<UIPrimeController>.I.guessNumberPanel.OnGameStart(numpadInput);

        timer = 0;
        gameRunning = true;

        // Draws an empty bar (0) before the first number appears.
        Singleton<UIPrimeController>.I.guessNumberPanel.SetTimer(timer / gameTime);

        GenerateSequense();
    }

    private void GameEnd()
    {
        if (Session.ShowAnimation)
        {
            SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);
        }
       
        Singleton<DisplayController>.I.GoSettings();
        Singleton<UIPrimeController>.I.guessNumberPanel.OnGameQuit();
        Singleton<GameTypeIndicator>.I.ToggleTrigger(true);

        // Angry when wrong answers are at least as many as right ones. Dance when right answers
        // are at least twice the wrong ones and the total reaches gameTime / Capacity / 2: with 60
        // s and 3 digits, 8 right and 2 wrong make 10, which passes. Happy otherwise.
        if (incorrectAnswers >= correctAnswers)
        {
            Singleton<SorobanAnimator>.I.Angry();
        }
        else if (correctAnswers >= (incorrectAnswers * 2) && correctAnswers + incorrectAnswers >= (gameTime / (int)gameSettings.Capacity / 2))
        {
            Singleton<SorobanAnimator>.I.Dance();
        }
        else
        {
            Singleton<SorobanAnimator>.I.Happy();
        }

        string message = Session.GetLanguageString("correct_message") + ": {0}\n" + Session.GetLanguageString("incorrect_message") + ": {1}";

        Singleton<PopupController>.I.Show(string.Format(message, correctAnswers, incorrectAnswers), 10f);

        // Digits are joined with no separator, so 1, 4 and 7 become "147".
        string themeIds = string.Empty;

        for (int i = 0; i < gameSettings.ThemeIds.Count; i++)
        {
            themeIds += gameSettings.ThemeIds[i];
        }

        Singleton<DBManager>.I.InsertGuessNumberScore(themeIds, (int)gameSettings.Capacity, correctAnswers, incorrectAnswers, gameTime, showTime);

        // The callback is cleared after one call, so a later end without a new OnStartGame reports
        // nothing.
        if (returnAction != null)
        {
            returnAction(new GameStat(correctAnswers, gameTime));
            returnAction = null;
        }
    }

    private void GenerateSequense()
    {
        Singleton<UIPrimeController>.I.GoLoadingPanel(false);
        // The knuckles are shown again, since the previous hide timer may have hidden them.
        abacusCtrl.ToggleKnuckles(true);

        // create a random soroban number until its different from the previous one
        var abacus = this.abacus;
        bool canDiffer = false;
        // Set only when at least two different digits are chosen; with a single digit 5 and
        // Capacity 3, every try gives 555.
        for (int i = 1; i < gameSettings.ThemeIds.Count; i++)
        {
            if (!gameSettings.ThemeIds[i].Equals(gameSettings.ThemeIds[0]))
            {
                canDiffer = true;
            }
        }
        // Loops until the value changes; an unparsable or overflowing string keeps the old value
        // and retries. When all chosen digits are the same, every try gives the same value, so
        // one try is kept.
        do
        {
            string tempText = string.Empty;

            for (int i = 0; i < (int)gameSettings.Capacity; i++)
            {
                // Range with int bounds excludes the maximum, so the index stays within the list.
                tempText += gameSettings.ThemeIds[UnityEngine.Random.Range(0, gameSettings.ThemeIds.Count)];
            }

            if (!int.TryParse(tempText, out abacus))
            {
                abacus = this.abacus;
            }
        } while (abacus == this.abacus && canDiffer);
        this.abacus = abacus;

        abacusCtrl.ClearFactor();
        abacusCtrl.AnimateNumber(abacus);

        // A show time of zero or less keeps the number visible until the next answer.
        if (showTime <= 0f)
        {
            return;
        }

        showNumberCrt = StartCoroutine(ShowNumberCrt());
    }

    IEnumerator ShowNumberCrt()
    {
        // After showTime seconds the knuckles are hidden and stay hidden until GenerateSequense
        // shows the next number.
        yield return new WaitForSeconds(showTime);
        abacusCtrl.ToggleKnuckles(false);
    }
}
