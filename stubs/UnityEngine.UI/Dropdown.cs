// Stands in for Unity UI's Dropdown, and for the options and value that TMP_Dropdown shares with it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    // Not a Unity type: the part of Dropdown and TMP_Dropdown that is the same in both.
    public class DropdownBase : Selectable
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text, Sprite image = null) { this.text = text; this.image = image; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }

        int _value;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public UnityEvent<int> onValueChanged { get; set; } = new UnityEvent<int>();
        public int value { get => _value; set => Set(value, true); }
        public void SetValueWithoutNotify(int value) => Set(value, false);

        void Set(int v, bool notify)
        {
            if (v == _value || options.Count == 0) return;
            _value = Mathf.Clamp(v, 0, options.Count - 1);
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(_value);
        }

        public void AddOptions(List<string> options) => AddOptions(options.Select(t => new OptionData(t)).ToList());

        public void AddOptions(List<OptionData> options)
        {
            this.options.AddRange(options);
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
            RefreshShownValue();
        }

        public virtual void RefreshShownValue() { }
    }

    public class Dropdown : DropdownBase { }
}
