/*
 * Standard rule set: Init stores the host and settings, answers and interrupts are ignored, and
 * RestConfirmAnswer ends the host's game.
 */
using UnityEngine;

/// <summary>
/// Hosts the rules of the standard GuessNumber game
/// </summary>
public class GuessNumberStandardGame : IGame
{
    protected object host;
    protected GameSettings gameSettings;

    public GameType GameType { get { return GameType.GuessNumber; } }

    public void Init(params object[] args)
    {
        host = args[0];
        gameSettings = (GameSettings)args[1];
    }

    public void OnInterrupt()
    {
    }

    public void ConfirmAnswer(params object[] args)
    {
    }

    /// <summary>
    /// Hands the host an empty GameStat through IReusable.Finish and always returns true.
    /// </summary>
    public bool RestConfirmAnswer(ref int arg)
    {
        ((IReusable)host).Finish(GameStat.empty);
        return true;
    }
}
