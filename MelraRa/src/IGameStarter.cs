/*
 * Starts a game with its numpad input; the optional returnAction takes a GameStat.
 */
using System;

public interface IGameStarter
{
    void OnStartGame(GameType gameType, IGame game, INumpadInput numpadInput, Action<GameStat> returnAction = null);
}
