/*
 * Acts as a clickable 3D ATM key. On mouse down, keys of type Number, Entry, Clear, TransferMoney
 * or Paste forward their type and value to BankUIManager.I and play a short beep when an
 * AudioController instance is available. Other key types ignore clicks.
 */
using NaughtyAttributes;
using UnityEngine;

public class ButtonATM : MonoBehaviour
{
    [SerializeField] private TypeButton typeButton;
    /// <summary>
    /// Shown in the Inspector only for Number keys, yet sent for every forwarded type, where it
    /// keeps its serialized value (0 by default).
    /// </summary>
    [SerializeField, ShowIf("typeButton", TypeButton.Number)] private int valueButton;

    private Vector3 _startPos;
    private Vector3 _startScale;

    private Vector3 pressDelta = new Vector3(0, -0.00251f, 0.00086f);
    Vector3 pressDeltaNumber = new Vector3(0, 0f, 0.003f);

    private void Awake()
    {
        _startPos = transform.localPosition;
        _startScale = transform.localScale;
    }

    public enum TypeButton
    {
        Number,
        Entry,
        Clear,
        TransferMoney,
        WithdrawCash,
        DepositCash,
        Shop,
        Paste
    }

    public void OnMouseDown()
    {
        switch (typeButton)
        {
            case TypeButton.Number:
            case TypeButton.Entry:
            case TypeButton.Clear:
            case TypeButton.TransferMoney:
            case TypeButton.Paste:
                BankUIManager.I.SetButtonValue(this.typeButton, valueButton);
                if (AudioController.CheckInstance(true))
                    AudioController.I.PlayShortBeep();
                break;
        }
    }
}
