/// <summary>
/// Host of a game that can be set up, run again and finished.
/// </summary>
public interface IReusable
{
    void Preset(params object[] args);

    void Reuse();

    void NextGame();

    void Finish(GameStat gameStat);
}
