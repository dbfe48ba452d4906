/*
 * Starts a random practice exercise when the map object is clicked. The drawn game type is kept in
 * a field while the Soroban scene loads asynchronously. OnLoaded then opens the multiply panel or
 * the plus-minus panel with a standard game. When solving ends, the Map scene is loaded again and
 * the map view restored.
 */
using UnityEngine;
using System;
using Utils;

public class MapItem : MonoBehaviour
{
    private GameType gameType;

    internal void OnMouseDown()
    {
        GenerateRandomExercise();
    }

    private void GenerateRandomExercise()
    {
        // Range with int bounds excludes the upper bound, so this draws one of the first five enum
        // values, and Map is remapped to Multiply.
        gameType = (GameType)UnityEngine.Random.Range(0, 5);
        if (gameType == GameType.Map)
        {
            gameType = GameType.Multiply;
        }

        // A drawn type not listed here loads no scene, so that click does nothing.
        switch (gameType)
        {
            case GameType.Add:
            case GameType.Sub:
            case GameType.Excercise:
            case GameType.Multiply:
                GameHelper.SceneLoad("Soroban", OnLoaded);
                break;
        }
    }

    private void OnLoaded(AsyncOperation asyncOp)
    {
        var hw = GenerateExercise();
        Singleton<GameTypeIndicator>.I.PlaceIndicator(gameType);

        UIPrimeController uiPrime = Singleton<UIPrimeController>.I;
        if (gameType == GameType.Multiply)
        {
            uiPrime.GoSorobanMultiply(true);
            MultiplyGame multiplGame = new MultiplyStandardGame();
            uiPrime.sorobanMultiplyPanel.OnStartGame(GameType.Multiply,
                multiplGame,
                uiPrime.numpadPanel,
                OnEndSolving);
        }
        else
        {
            uiPrime.GoSoroban(false);
            PlusMinusGame game = new SorobanStandardGame();
            uiPrime.sorobanPanel.OnStartGame(gameType, game, uiPrime.numpadPanel, OnEndSolving);
        }
    }

    private void OnEndSolving(GameStat gameStat)
    {
        GameHelper.SceneLoad("Map", Singleton<UIPrimeController>.I.GoMap);
    }

    private ManualHomeworkResponse GenerateExercise()
    {
        // The topic length depends on the game type, and each entry is randomly 0 or 1.
        int[] topic = new int[SorobanUtility.TOPIC_SIZE[(int)gameType]];
        for (int i = 0; i < topic.Length; i++)
        {
            topic[i] = UnityEngine.Random.Range(0, 2);
        }

        // Upper bounds are exclusive: the actions index is 0 to 3, calculate is 0 or 1, digits are
        // 1 to 4 and the speed index is 0 to 6.
        var hw = new ManualHomeworkResponse()
        {
            actions = SorobanUtility.actionsArray[UnityEngine.Random.Range(0, 4)],
            am = 1,
            calculate = UnityEngine.Random.Range(0, 2),
            date = string.Empty,
            digits = UnityEngine.Random.Range(1, 5),
            gameType = gameType,
            game_count = 1,
            id = string.Empty,
            opnum = string.Empty,
            optype = string.Empty,
            repeat = 0,
            speed = SorobanUtility.speedArray[UnityEngine.Random.Range(0, 7)],
            topic = topic
        };

        return hw;
    }
}
