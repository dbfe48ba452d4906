// Stands in for Unity UI's Selectable, Button, Toggle, ToggleGroup and Slider: values and events, no drawing.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor, pressedColor;
    }

    public class Selectable : MonoBehaviour
    {
        Image _image;

        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, pressedColor = new Color(0.784f, 0.784f, 0.784f) };
        /// <summary>
        /// Unity's image is only the target graphic cast to Image, so it is null when there is
        /// none; this stub adds an Image to the object instead.
        /// </summary>
        public Image image { get => _image ? _image : _image = GetComponent<Image>() ?? gameObject.AddComponent<Image>(); set => _image = value; }

        public bool IsInteractable()
        {
            // A CanvasGroup above with interactable off makes it not interactable, as in Unity.
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g && g.enabled && !g.interactable) return false;
            }
            return interactable;
        }

        /// <summary>
        /// Unity returns without doing anything when there is no current EventSystem; here
        /// EventSystem.current is used without that check.
        /// </summary>
        public virtual void Select() => EventSystem.current.SetSelectedGameObject(gameObject);
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        ToggleGroup _group;
        bool _on;

        public UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();
        public bool isOn { get => _on; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        public ToggleGroup group
        {
            get => _group;
            set
            {
                _group?.toggles.Remove(this);
                _group = value;
                value?.toggles.Add(this);
                if (_on && value) value.NotifyToggleOn(this, true);
            }
        }

        void Set(bool value, bool notify)
        {
            if (_on == value) return;
            _on = value;
            // In a group, turning one on turns the others off; the last one stays on unless the group allows none.
            if (_group && _group.isActiveAndEnabled && isActiveAndEnabled && (_on || !_group.AnyTogglesOn() && !_group.allowSwitchOff))
            {
                _on = true;
                _group.NotifyToggleOn(this, notify);
            }
            if (notify) onValueChanged.Invoke(_on);
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }
        public bool AnyTogglesOn() => toggles.Any(t => t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => toggles.Where(t => t.isOn);

        internal void NotifyToggleOn(Toggle toggle, bool notify)
        {
            foreach (var t in toggles.ToArray())
                if (t != toggle) Off(t, notify);
        }

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool keep = allowSwitchOff;
            allowSwitchOff = true;
            foreach (var t in toggles.ToArray()) Off(t, sendCallback);
            allowSwitchOff = keep;
        }

        static void Off(Toggle t, bool notify)
        {
            if (notify) t.isOn = false;
            else t.SetIsOnWithoutNotify(false);
        }
    }

    public class Slider : Selectable
    {
        float _value;

        public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();
        /// <summary>
        /// Unity's Slider clamps the current value again when minValue or maxValue changes; here
        /// value keeps its old number until it is next set.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public float value { get => _value; set => Set(value, true); }
        public void SetValueWithoutNotify(float value) => Set(value, false);

        void Set(float v, bool notify)
        {
            v = Mathf.Clamp(v, minValue, maxValue);
            if (_value == v) return;
            _value = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }
}
