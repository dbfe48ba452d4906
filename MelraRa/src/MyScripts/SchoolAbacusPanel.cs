/*
 * Drives the abacus settings panel: a dropdown of abacuses, an on/off toggle and add/delete
 * buttons. The dropdown lists stored abacuses merged with the local scan manager's results. Show
 * and language changes rebuild the header and the dropdown, and each OnFound event merges fresh
 * scan results in again. Picking an entry stores it in ESConfig as the last abacus and, when
 * abacus use is on, forces a rescan. Picking the placeholder clears that config. The dropdownBlock
 * flag keeps the rebuild in SetAbacusDropdownMacs from being handled as a user's choice.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Lean.Gui;
using Utils;
using TMPro;
using MelraRa;
using ESLocalScanner = MelraRa.ESLocalScanner;

namespace MyScripts
{
    public class SchoolAbacusPanel : MonoBehaviour
    {
        public Animator refreshAnimator;

        public LeanWindow menuLeanWindow;

        public Sprite onlineIcon;

        [SerializeField]
        private LeaveLessonBanner leaveLessonBan;
        [SerializeField]
        private LeanButton abacusOnOff;
        [SerializeField]
        private LeanButton abacusDelete;
        [SerializeField]
        private LeanButton abacusAdd;
        [SerializeField]
        private LeanToggle abacusOnOffToggle;
        [SerializeField]
        private TMP_Dropdown dropdown;
        [SerializeField]
        private TMP_Text abacusHeaderText;
        public Image loadingImage;
        /// <summary>
        /// True while SetAbacusDropdownMacs changes the dropdown, so DropDownSelected ignores the
        /// value changes that causes.
        /// </summary>
        private bool dropdownBlock;


        /// <summary>
        /// Order matters here: the dropdown is first built from the stored list only, then merged
        /// with current scan results, then a new scan is started, and its OnFound events refresh
        /// the list again.
        /// </summary>
        internal void Show()
        {
            gameObject.SetActive(true);
            SetHeaderAbacusText();
            TurnAbacusToggle(ESConfig.TorleLixOn);
            SetAbacusDropdownMacs();

            UpdateView();
            ESLocalScanner.LocalScanManager.Scan();
        }

        private void Awake()
        {
            Session.OnLanguageChange += UpdateLanguage;

            abacusOnOff.OnClick.AddListener(AbacusOnOffToggle);
            abacusDelete.OnClick.AddListener(RemoveAbNumAndMac);
            abacusAdd.OnClick.AddListener(() =>
            {
                // During a lesson the panel hides itself and shows the leave-lesson banner
                // instead. Otherwise it turns abacus use on, opens WiFi setup and closes the menu
                // window.
                if (Singleton<LessonsController>.CheckInstance() && Singleton<LessonsController>.I.inLesson)
                {
                    gameObject.SetActive(false);
                    leaveLessonBan.gameObject.SetActive(true);
                    return;
                }

                ESConfig.TorleLixOn = true;
                WiFiSetup.ShowSetup();
                menuLeanWindow.TurnOff();
            });

            dropdown.onValueChanged.AddListener((int a) =>
            {
                DropDownSelected();
            });
        }


        private void UpdateLanguage()
        {
            // Clearing first makes the option count differ from the expected count, so
            // SetAbacusDropdownMacs always rebuilds the options with the newly localized
            // placeholder text.
            dropdown.ClearOptions();
            SetHeaderAbacusText();
            SetAbacusDropdownMacs();
            UpdateView();
        }


        /// <summary>
        /// Unsubscribes everything that Awake and Start subscribed, so events raised after
        /// destruction no longer reach this panel.
        /// </summary>
        private void OnDestroy()
        {
            Session.OnLanguageChange -= UpdateLanguage;
            ESLocalScanner.LocalScanManager.OnFound -= OnTorleLixFound;
            ESLocalScanner.LocalScanManager.OnScanChanged -= OnScanChanged;
        }


        void Start()
        {
            // Removing before adding keeps a handler from being registered twice. In C#, removing
            // a handler that was never added does nothing.
            ESLocalScanner.LocalScanManager.OnFound -= OnTorleLixFound;
            ESLocalScanner.LocalScanManager.OnScanChanged -= OnScanChanged;

            ESLocalScanner.LocalScanManager.OnFound += OnTorleLixFound;
            ESLocalScanner.LocalScanManager.OnScanChanged += OnScanChanged;
        }

        private void OnScanChanged(bool flag)
        {
            // The refresh animation runs only while the scan manager reports that a scan is in
            // progress.
            refreshAnimator.enabled = flag;
        }

        private void OnTorleLixFound(ScanResult result)
        {
            UpdateView();
        }

        private void UpdateView()
        {
            SetAbacusDropdownMacs(MelraRa.ESLocalScanner.LocalScanManager.GetAllMacStrings());
        }
        /// <summary>
        /// The toggle state is saved to config in every case. Forcing a scan or logging everything
        /// out only happens when a last MAC is stored.
        /// </summary>
        public void AbacusOnOffToggle()
        {
            ESConfig.TorleLixOn = abacusOnOffToggle.On;
            if (!string.IsNullOrEmpty(ESConfig.LastMAC))
            {
                if (abacusOnOffToggle.On)
                {
                    ESScanner.I.ForceScanAll();
                }
                else
                {
                    ESManager.I.LogoutAll();
                }
            }

        }

        private void RemoveAbNumAndMac()
        {
            DebugEx.Log("remove abNum and Mac", "");
            // The text of the currently selected option is read before any deletion. When it
            // contains one ':', the part after it is taken as the MAC; otherwise the whole text is
            // used.
            var splittedOption = dropdown.options[dropdown.value].text.Split(':');

            // With only the placeholder or a single option left, every stored abacus is deleted.
            // The code then carries on and deletes the chosen MAC as well.
            if (dropdown.options.Count <= 1)
            {
                TeacherPro.DB.TorleLixsDB.DeleteAllTorleLixs();
                SetAbacusDropdownMacs();
                SetHeaderAbacusText();
            }

            var mac = (splittedOption.Length == 2) ? splittedOption[1] : splittedOption[0];
            TeacherPro.DB.TorleLixsDB.DeleteTorleLix(mac);
            SetAbacusDropdownMacs();
            SetHeaderAbacusText();
            // The manager unassigns the MAC only after the stored list and the dropdown have been
            // refreshed.
            ESManager.I.UnAssignByMac(mac);
        }

        public void CloseAbacus()
        {
            // With no lesson running, the lesson menu panel is hidden and the menu window is
            // closed too.
            if (Session.NO_LESSON)
            {
                Singleton<UILessonPanel>.I.menuPanel.SetActive(false);
                menuLeanWindow.TurnOff();
            }

            gameObject.SetActive(false);
        }

        public void SetHeaderAbacusText()
        {
            // Only a null LastMAC shows the not-selected text. Otherwise the header reads, for
            // example, "<label>: 7 (<mac>)" when LastEANumber is 7.
            if (ESConfig.LastMAC == null)
            {
                abacusHeaderText.text = Session.GetLanguageString("AbacusText") + ": " + Session.GetLanguageString("NotSelected");
                return;
            }
            var abacusStatus = Session.GetLanguageString("AbacusText");
            abacusHeaderText.text = abacusStatus + ": " + ESConfig.LastEANumber + " (" + ESConfig.LastMAC + ")";
        }

        public void TurnAbacusToggle(bool value)
        {
            if (value)
            {
                abacusOnOffToggle.TurnOn();
            }
            else
            {
                abacusOnOffToggle.TurnOff();
            }
        }

        public void SetAbacusDropdownMacs(List<ScanResult> macs = null)
        {
            // Blocks DropDownSelected while the options and value change. Without this, landing on
            // index 0 would delete the last config and turn the abacus toggle off.
            dropdownBlock = true;
            var EAnumbers = TeacherPro.DB.TorleLixsDB.GetTorleLixs();

            List<ScanResult> results = new List<ScanResult>();

            for(int i = 0; i < EAnumbers.Count; i++)
            {
                results.Add(new ScanResult(EAnumbers[i]));
            }

            if (macs != null)
            {
                // Union puts the scan results first, then adds the stored entries that the
                // comparer does not consider duplicates, so each abacus appears once.
                results = macs.Union(results, new DefaultScanResultComparer()).ToList();
            }

            // Index 0 is the not-selected placeholder, so 3 abacuses expect 4 options. When the
            // count matches and the dropdown is interactable, the existing options are kept.
            if (dropdown.options.Count != results.Count + 1 || !dropdown.interactable)
            {
                dropdown.ClearOptions();
                dropdown.AddOptions(new List<string>() { Session.GetLanguageString("NotSelected") });
                // Entries that come from scanning show the online icon. Entries from config show
                // no image.
                dropdown.AddOptions(results.ConvertAll(x => new TMPro.TMP_Dropdown.OptionData(x.GetName(),
                    (x.FromConfig) ? null : onlineIcon)));
            }

            if (dropdown.options.Count > 0)
            {
                // Selects the option whose text equals LastMAC. FindIndex returns -1 when no
                // option text matches.
                dropdown.value = dropdown.options.FindIndex(option => option.text == ESConfig.LastMAC);
                dropdown.interactable = true;
            }
            else
            {
                dropdown.AddOptions(new List<string>() { Session.GetLanguageString("AbacusEmpty") });
                dropdown.interactable = false;
                SetHeaderAbacusText();
            }

            // When nothing is selected and exactly one abacus is listed besides the placeholder,
            // that abacus is selected automatically. The flag is lifted first so DropDownSelected
            // actually handles it.
            if(dropdown.value == 0 && dropdown.options.Count == 2)
            {
                dropdownBlock = false;
                dropdown.value = 1;
                DropDownSelected();
            }

            dropdown.Hide();
            dropdown.RefreshShownValue();

            dropdownBlock = false;
        }

        public void DropDownSelected()
        {
            if (dropdownBlock)
                return;
            var selected = dropdown.value;
            // The MAC is the trimmed text before the first ':'. Config changes only when this MAC
            // is non-empty and differs from LastMAC.
            string[] optionMac = dropdown.options[selected].text.Split(':');
            if (selected > 0)
            {
                var mac = optionMac != null && optionMac.Length > 0 ? optionMac[0].Trim() : "";
                if (ESConfig.LastMAC != mac && !string.IsNullOrEmpty(mac))
                {
                    ESConfig.UpdateLastConfig(mac);
                    SetHeaderAbacusText();
                    if (ESConfig.TorleLixOn)
                    {
                        ESScanner.I.ForceScanAll();
                    }
                }
            }
            else
            {
                // Choosing the placeholder clears the saved abacus, turns abacus use off and syncs
                // the toggle to match.
                ESConfig.DeleteLastConfig();
                ESConfig.TorleLixOn = false;
                TurnAbacusToggle(false);
            }
        }

        /// <summary>
        /// Resets the local scan manager before starting a new scan on it. OnScanChanged from this
        /// manager drives refreshAnimator.
        /// </summary>
        public void OnScan()
        {
            ESLocalScanner.LocalScanManager.Reset();
            ESLocalScanner.LocalScanManager.Scan();
        }

    }
}
