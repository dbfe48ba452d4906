/// <summary>
/// Told when a step a game waits for is done; without an action it is a data save.
/// </summary>
public interface ICallback
{
    void Notify(bool isOk, CallbackAction callbackAction = CallbackAction.DataSave);
}
