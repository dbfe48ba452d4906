/*
 * Runs an olympiad as a chain of stages taken from the settings entry chosen by OlympicId. Preset
 * sums the game counts of all stages and builds the first stage's settings. OnStartGame hands the
 * game to the soroban panel with ReturnFromSet as the callback. Each return either writes the
 * final stat and restarts through Reuse, or, after a 2 s delay, starts the next stage. levelCount
 * is the index of the next stage to build and is advanced only by GenerateThemeSettings.
 */
using System.Collections;
using Utils;
using UnityEngine;

public class OlympicManager : MonoBehaviour, IGameStarter, IReusable
{
    #region Fields and Properties

    [SerializeField] OlympicSettings[] settings;
    object[] reusableArgs;

    GameSettings gameSettings;

    public int OlympicId { get; private set; }

    int levelCount;
    int gameCounter;

    IGame game;
    INumpadInput numpadInput;

    #endregion

    #region Initialization
    
    public void Preset(params object[] args)
    {
        DisplayController.I.ShowManualStarter();

        reusableArgs = args;
        OlympicId = GameHelper.CalculateOlympicId(Session.MaxTopicId);

        gameCounter = 0;
        // Total games left across all stages, for example stages of 5 and 10 games give 15.
        for (var i = 0; i < settings[OlympicId].games.Length; i++) gameCounter += settings[OlympicId].games[i].gameCount;

        gameSettings = (GameSettings) args[0];

        levelCount = 0;

        // game stays null until OnStartGame has run, so the stat reset happens only on restarts.
        if(game is SorobanOlympicGame soroban) 
        {
            soroban.gameStat.correctAnswers = 0;
            soroban.gameStat.playTime = 0;
        }

        DebugEx.Log($"levelCount: {levelCount}".AddColorTag(Colors.DarkBlue));
        PrepareSettings(true);
        GameTypeIndicator.I.ToggleTrigger(true);
    }
    
    public void Reuse()
    {
        Preset(reusableArgs);
    }
    #endregion

    #region Actions
    public void OnStartGame(GameType gameType, IGame game, INumpadInput numpadInput, System.Action<GameStat> returnAction)
    {
        this.game = game;
        this.numpadInput = numpadInput;
        // The panel gets the configured gameType and ReturnFromSet, so every finished stage comes
        // back here.
        UIPrimeController.I.sorobanPanel.OnStartGame(settings[OlympicId].gameType, game, numpadInput, ReturnFromSet);
    }

    public void NextGame()
    {
        PrepareSettings(false);
        StartCoroutine(StartNextSet());
    }

    public void Finish(GameStat gameStat)
    {
        DebugEx.Log($"Olympics done: {gameStat}".AddColorTag(Colors.DarkBlue));
        var correct = (int)gameStat.correctAnswers;
        var playtime = gameStat.playTime;
        Api.OlympiadApi.WriteStat(OlympicId, correct, playtime);
        // Reuse replays Preset with the saved args, so the olympiad starts again from its first
        // stage.
        Reuse();
    }
    
    void ReturnFromSet(GameStat gameStat)
    {
        // GenerateThemeSettings has already advanced levelCount past the stage just played, so
        // reaching games.Length means the last stage has finished.
        if(levelCount >= settings[OlympicId].games.Length)
        {
            Finish(gameStat);
        }
        else
        {
            // levelCount - 1 is the stage just played. With stages of 5 and 10, after the first
            // stage levelCount is 1 and the counter drops from 15 to 10.
            gameCounter -= settings[OlympicId].games[levelCount - 1].gameCount;
            NextGame();
        }
    }
    #endregion
    
    #region Process
    ManualHomeworkResponse GenerateThemeSettings(int settingsId)
    {
        // Flags the stage's theme and each of its improved topics with 1 in an array sized for the
        // game type. A repeated id is simply set again.
        var topic = new int[SorobanUtility.TOPIC_SIZE[(int)settings[settingsId].gameType]];
        topic[settings[settingsId].games[levelCount].themeId] = 1;
        
        for (var i = 0; i < settings[settingsId].games[levelCount].improvedIds.Length; i++)
        {
            topic[settings[settingsId].games[levelCount].improvedIds[i]] = 1;
        }
        ManualHomeworkResponse manualResponse = new ManualHomeworkResponse
        {
            actions = settings[settingsId].actions,
            am = 1,
            calculate = 1,
            date = string.Empty,
            digits = settings[settingsId].capacity,
            gameType = settings[settingsId].gameType,
            game_count = settings[settingsId].games[levelCount].gameCount,
            id = string.Empty,
            opnum = string.Empty,
            optype = string.Empty
        };

        manualResponse.repeat = settings[settingsId].repeat ? 1 : 0;
        manualResponse.game_time = 0;
        manualResponse.show_time = 0;
        manualResponse.speed = settings[settingsId].speed;
        manualResponse.topic = topic;
        manualResponse.oneString = settings[settingsId].oneString;
        
        levelCount++;
        DebugEx.Log($"levelCount: {levelCount}".AddColorTag(Colors.DarkBlue));
        return manualResponse;
    }
    
    void PrepareSettings(bool editable)
    {
        if (SceneCamera.Instance.CurrentCameraPlace != SceneCameraPlace.PreGame)
        {
            SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);
        }
        var manualResponse = GenerateThemeSettings(OlympicId);
        gameSettings.GameType = GameType.Olympic;
        gameSettings.Init(editable);
        gameSettings.PresetGame(manualResponse);
        
        // Only the first stage is editable and shows the total game count.
        if(editable) UIPrimeController.I.GoOlympic().ShowGameCount(gameCounter);
    }
    
    IEnumerator StartNextSet()
    {
        yield return new WaitForSeconds(2f);
        UIPrimeController.I.sorobanPanel.OnStartGame(settings[OlympicId].gameType, game, numpadInput, ReturnFromSet);
    }
#endregion
}
