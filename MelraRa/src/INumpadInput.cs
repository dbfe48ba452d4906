using TMPro;
using UnityEngine;

/// <summary>
/// Answer input of a game: the on-screen numpad, the keyboard or the olympic input.
/// </summary>
public interface INumpadInput
{
    GameObject MyObject { get; }

    bool IsInteractable { get; set; }

    TMP_InputField InputObj { get; }

    void Init(TMP_InputField inputObj, ISubmitAcceptor submitObj);

    void OnSubmit();

    void SetCorrectAnswer(int answer);
}
