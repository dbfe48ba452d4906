// Stands in for Unity UI's InputField, and for the text, events and focus that TMP_InputField shares with it.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Not a Unity type: the part of InputField and TMP_InputField that is the same in both.
    public class InputFieldBase : Selectable
    {
        string _text = "";

        public UnityEvent<string> onValueChanged { get; set; } = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit { get; set; } = new UnityEvent<string>();
        public UnityEvent<string> onSubmit { get; set; } = new UnityEvent<string>();
        public int characterLimit { get; set; }
        public bool readOnly { get; set; }
        public bool isFocused { get; private set; }
        public string text { get => _text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string value) => SetText(value, false);

        void SetText(string value, bool notify)
        {
            value ??= "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (_text == value) return;
            _text = value;
            if (notify) onValueChanged.Invoke(value);
        }

        public void ActivateInputField()
        {
            if (isActiveAndEnabled && IsInteractable()) isFocused = true;
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(_text);
        }

        public override void OnSelect(BaseEventData eventData) => ActivateInputField();
        public override void OnDeselect(BaseEventData eventData) => DeactivateInputField();

        // Enter (typed as `key Return`) in a focused field submits and ends the edit.
        void Update()
        {
            if (!isFocused || !(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))) return;
            onSubmit.Invoke(_text);
            DeactivateInputField();
        }
    }

    public class InputField : InputFieldBase { }
}
