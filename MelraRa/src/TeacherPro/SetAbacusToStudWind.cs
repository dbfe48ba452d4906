/*
 * Open fills the dropdown from _macs, and the buttons read that list by the dropdown index, so the
 * two must stay in step. SetCurrentUIStudent needs to run before Open, which reads the student's
 * name and MAC.
 */
using System.Collections.Generic;
using System.Linq;
using Lean.Gui;
using MelraRa;
using TeacherPro.DB;
using TMPro;
using UnityEngine;

namespace TeacherPro
{
    /// <summary>
    /// Pairs the chosen student row with one of the connected abacuses, or releases its abacus.
    /// </summary>
    public class SetAbacusToStudWind : Window
    {
        [SerializeField] private TextMeshProUGUI studentNameText;
        [SerializeField] private TMP_Dropdown abacusDrop;
        [SerializeField] private LeanButton assignBtn;
        [SerializeField] private LeanButton unassignBtn;

        private UIStudent _uiStudent;
        /// <summary>
        /// The MACs shown in the dropdown, in option order: option i is _macs[i].
        /// </summary>
        private List<string> _macs = new List<string>();

        public void SetCurrentUIStudent(UIStudent uiStudent)
        {
            _uiStudent = uiStudent;
        }

        public override void Open()
        {
            base.Open();
            studentNameText.text = _uiStudent.student.GetName();

            // Connected devices that no other row holds, listed by sticker; the student's current one
            // is preselected.
            var taken = Singleton<TProUIManager>.I.GetPanel<PreGamePanel>().GetAllStudents()
                .Where(x => x != _uiStudent).Select(x => x.MAC);
            _macs = ESManager.I.GetConnectedAllMacs().Except(taken).ToList();
            abacusDrop.ClearOptions();
            abacusDrop.AddOptions(_macs.ConvertAll(TorleLixsDB.GetSticker));
            // IndexOf gives -1 when the student's abacus is not listed, so the first option is
            // shown instead.
            abacusDrop.value = Mathf.Max(0, _macs.IndexOf(_uiStudent.MAC));
        }

        private void Start()
        {
            assignBtn.OnClick.AddListener(() =>
            {
                // With no free device the dropdown is empty, and indexing _macs would fail.
                if (_macs.Count == 0)
                    return;

                _uiStudent.MAC = _macs[abacusDrop.value];
                _uiStudent.CheckAndActiveBatteryAndWiFi();
                Close();
            });
            unassignBtn.OnClick.AddListener(() =>
            {
                // A cleared MAC is no longer taken, so the next Open for another row offers this
                // device again.
                _uiStudent.MAC = null;
                _uiStudent.SetActiveBatteryAndWiFI(false);
                Close();
            });
        }
    }
}
