// Stands in for TextMeshPro's TMP_InputField; text, events and focus come from InputFieldBase.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : InputFieldBase
    {
        public enum ContentType { Standard, Password = 7 }

        TMP_Text _textComponent;
        Graphic _placeholder;

        public ContentType contentType { get; set; }
        public Color caretColor { get; set; }
        public int stringPosition { get; set; }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }
        public TMP_Text textComponent { get => _textComponent ? _textComponent : _textComponent = UIChild.Make<TextMeshProUGUI>(this, "Text"); set => _textComponent = value; }
        public Graphic placeholder { get => _placeholder ? _placeholder : _placeholder = UIChild.Make<TextMeshProUGUI>(this, "Placeholder"); set => _placeholder = value; }

        /// <summary>
        /// Both flags are ignored and only stringPosition moves, always to the end of the whole
        /// text; the selection stays put.
        /// </summary>
        public void MoveToEndOfLine(bool shift, bool ctrl) => stringPosition = text.Length;
    }
}
