/// <summary>
/// Answers a replay offer by accepting or denying it; IsReplay gives the state.
/// </summary>
public interface IReplay
{
    bool IsReplay { get; }

    void OnAcceptReplay();

    void OnDenyReplay();
}
