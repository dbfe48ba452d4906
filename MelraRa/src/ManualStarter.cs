/*
 * Holds the game picked in the selection UI and starts it on demand. Awake caches the display's
 * game settings and subscribes to GameSelectionItem.GameChosenEvent, whose handler stores the
 * starter, game type, game class and numpad input. OnStartBtn then creates the game and hands it
 * to that starter. InitQuestGameSettings separately fills the shared settings for quest mode from
 * a homework entry.
 */
using System;
using Api;
using Api.Types;
using UnityEngine;

public class ManualStarter : MonoBehaviour
{
    public IGameStarter Starter { get; private set; }
    
    private GameType gameType;
    [NonSerialized]
    public Type game;
    private INumpadInput numpadInput;


    private GameSettings gameSettings;
    public void OnStartBtn()
    {
        // this.game must be set by OnGameChosen first and must name a type implementing IGame with
        // a public parameterless constructor. A new instance is made on every press.
        IGame game = (IGame)Activator.CreateInstance(this.game);
        Starter.OnStartGame(gameType, game, numpadInput);
        Singleton<UIPublicPanel>.I.ToggleMessage(false);
        Singleton<UIPublicPanel>.I.ToggleSettings(false);
    }

    public void OnStartInternalBtn()
    {
        // Multiply and GuessNumber have no internal start; every other type goes to the soroban
        // panel.
        if (gameSettings.GameType == GameType.Multiply || gameSettings.GameType == GameType.GuessNumber)
            return;

        Singleton<UIPrimeController>.I.sorobanPanel.OnStartInternal();
    }

    void Awake()
    {
        gameSettings = Singleton<DisplayController>.I.gameSettings;
        GameSelectionItem.GameChosenEvent += OnGameChosen;
    }

    public void OnGameChosen(IGameStarter starter, GameType gameType, Type game, INumpadInput numpadInput)
    {
        this.Starter = starter;
        this.gameType = gameType;
        this.game = game;
        this.numpadInput = numpadInput;
    }

    public void InitQuestGameSettings()
    {
        Singleton<DisplayController>.I.gameSettings.IsQuestActive = true;

        // Use LastMindHomework if available, otherwise use default
        var homework = HomeworkApi.LastMindHomework ?? HomeworkApi.GetDefaultQuestHomework();

        Singleton<DisplayController>.I.gameSettings.GameType = homework.GetOldHomeworkType();
        Singleton<DisplayController>.I.gameSettings.SpeedId = 6;
        Singleton<DisplayController>.I.gameSettings.ActionsId = 1;
        Singleton<DisplayController>.I.gameSettings.IsRepeat = true;
        Singleton<DisplayController>.I.gameSettings.Capacity = Capacity.One;
        Singleton<DisplayController>.I.gameSettings.ShowTime = 0;
        Singleton<DisplayController>.I.gameSettings.RandomNumbers = false;
        Singleton<DisplayController>.I.gameSettings.ShowGlyphs = false;
        Singleton<DisplayController>.I.gameSettings.OptypeStr = String.Empty;
        Singleton<DisplayController>.I.gameSettings.OpnumStr = String.Empty;
        // CalculateId is 0 when homework.eabacus is true and 1 otherwise, and OneString copies the
        // homework's inline flag.
        Singleton<DisplayController>.I.gameSettings.CalculateId = homework.eabacus ? 0 : 1;
        Singleton<DisplayController>.I.gameSettings.OneString = homework.inline;
    }
}
