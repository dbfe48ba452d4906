using System;
using Lean.Gui;
using TMPro;
using UnityEngine;

namespace TeacherPro
{
    /// <summary>
    /// One profile of the signed-in account; its button signs in with that profile.
    /// </summary>
    public class UIUser : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private LeanButton selectBtn;

        public void SetValues(string userName, Action onSelect)
        {
            nameText.text = userName;
            selectBtn.OnClick.AddListener(() => onSelect());
        }
    }
}
