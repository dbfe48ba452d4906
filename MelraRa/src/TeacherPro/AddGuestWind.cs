using Lean.Gui;
using TMPro;
using UnityEngine;

namespace TeacherPro
{
    /// <summary>
    /// Adds a named guest to the group on screen; the guest is kept in the local database.
    /// </summary>
    public class AddGuestWind : Window
    {
        [SerializeField] private TMP_InputField nameInput;
        [SerializeField] private LeanButton addBtn;

        private Group _group;

        public void Init(Group group)
        {
            _group = group;
            nameInput.text = string.Empty;
        }

        private void Start()
        {
            addBtn.OnClick.AddListener(() =>
            {
                var guestName = nameInput.text.Trim();
                if (string.IsNullOrEmpty(guestName))
                    return;

                TProApp.AddGuest(_group, guestName);
                Singleton<TProUIManager>.I.GetPanel<PreGamePanel>().UpdateView();
                Close();
            });
        }
    }
}
