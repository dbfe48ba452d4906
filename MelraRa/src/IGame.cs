/// <summary>
/// One exercise run by a game panel. Arguments are passed by position, as each game reads them.
/// </summary>
public interface IGame
{
    GameType GameType { get; }

    void Init(params object[] args);

    void OnInterrupt();

    void ConfirmAnswer(params object[] args);

    bool RestConfirmAnswer(ref int gameCount);
}
