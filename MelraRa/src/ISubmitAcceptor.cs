/// <summary>
/// Receives OnSubmit; INumpadInput.Init takes one as its submit target.
/// </summary>
public interface ISubmitAcceptor
{
    void OnSubmit();
}
