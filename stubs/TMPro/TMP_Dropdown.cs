// Stands in for TextMeshPro's TMP_Dropdown; options and value come from DropdownBase, the caption shows the chosen option.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : DropdownBase
    {
        TMP_Text _caption;
        GameObject _list;

        public TMP_Text captionText { get => _caption ? _caption : _caption = UIChild.Make<TextMeshProUGUI>(this, "Label"); set => _caption = value; }

        public override void RefreshShownValue() => captionText.text = options.Count > 0 ? options[Mathf.Clamp(value, 0, options.Count - 1)].text ?? "" : "";

        public void Show()
        {
            if (!_list && isActiveAndEnabled && IsInteractable()) _list = CreateDropdownList(null);
        }

        public void Hide()
        {
            if (_list) DestroyDropdownList(_list);
            _list = null;
        }

        /// <summary>
        /// The list here is an empty child with no option items, unlike TextMeshPro, which builds
        /// it from the template with one toggle per option.
        /// </summary>
        protected virtual GameObject CreateDropdownList(GameObject template)
        {
            var list = new GameObject("Dropdown List");
            list.transform.SetParent(transform, false);
            return list;
        }

        protected virtual void DestroyDropdownList(GameObject dropdownList) => Destroy(dropdownList);
    }
}
