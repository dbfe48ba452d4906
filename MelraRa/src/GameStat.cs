/*
 * Holds one game's result as a correct-answer count and a play time. The constructor logs both,
 * and empty is a shared zero result.
 */
using System.Runtime.InteropServices;
using Utils;

[StructLayout(LayoutKind.Auto)]
public struct GameStat
{
    public float correctAnswers;
    public float playTime;

    internal static GameStat empty => emptyStat;

    public GameStat(int correctAnswers, float gameTime)
    {
        this.correctAnswers = correctAnswers;
        DebugEx.Log(StringEx.AddColorTag("GameStat: " + correctAnswers + ", " + gameTime, Colors.DarkBlue, true));

        this.playTime = gameTime;
    }

    static readonly GameStat emptyStat = new GameStat(0, 0f);
}
