/*
 * Checks one form field for a value and shows a warning image when it is empty. It looks at the
 * first control that is assigned: a dropdown, then a TMP input field, then a legacy input field.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Utils.InputValidation
{
    public class InputChecker : MonoBehaviour
    {
        public TMP_Dropdown tmpDropdown;
        public TMP_InputField tmpInputField;
        public InputField inputField;
        public GameObject warningImage;

        public void Init()
        {

        }

        public void Reset()
        {
            warningImage.SetActive(false);
        }

        public bool Validate()
        {
            var result = false;
            if (tmpDropdown != null)
            {
                // Index 0 counts as "nothing chosen", so only a later option passes.
                result = tmpDropdown.value > 0;
            }
            else if (tmpInputField != null)
            {
                result = tmpInputField.text.Length > 0;
            }
            else if (inputField != null)
            {
                result = inputField.text.Length > 0;
            }
            // If no control is assigned, the result stays false and the warning is shown.
            warningImage.SetActive(!result);
            return result;
        }
    }
}
