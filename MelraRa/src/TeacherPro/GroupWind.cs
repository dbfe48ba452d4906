/*
 * Form window that builds a new group record. It fills its dropdowns with localized entries, loads
 * the office list from the server and takes the start date from the interval calendar. Init sets
 * the mode and the date, and SetValues copies an existing group into the dropdown captions.
 * SaveChanges validates the input, turns the selected indices into group fields and hands them to
 * TProApp.AddGroup, whose callback reloads the groups and closes the window. Most dropdowns keep a
 * prompt entry at index 0, so their selected index is shifted down by one when saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Api;
using Api.Types;
using Components.Calendars;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.InputValidation;

namespace TeacherPro
{
    public class GroupWind : Window
    {
        [SerializeField] private InputField titleInp;
        [SerializeField] private InputField themeInp;
        [SerializeField] private TMP_Dropdown dayWeekDrop;
        [SerializeField] private TMP_Dropdown ageDrop;
        [SerializeField] private TMP_Dropdown hoursDrop;
        [SerializeField] private TMP_Dropdown minutesDrop;
        [SerializeField] private TMP_Dropdown timeDrop;
        [SerializeField] private TMP_Dropdown teachersDrop;
        [SerializeField] private InputField homeWorkInp;
        [SerializeField] private TMP_Dropdown digitsDrop;
        public IntervalCalendar intervalCalendar;
        public InputValidator inputValidator;


        public enum GroupWindMode
        {
            Create,
            Edit
        }

        public GroupWindMode mode;
        public GameObject[] createModeObjects;
        public GameObject[] editModeObjects;
        public TMP_Text startDateInputField;
        
        public TMP_Dropdown typeGroupDrop;
        public InputField nameInputField;
        public InputField priceInputField;
        public TMP_Dropdown officeDropdown;

        /// <summary>
        /// Every TMP_Dropdown under this window. It is gathered in Start and used by Reset to blank
        /// all captions.
        /// </summary>
        private TMP_Dropdown[] _dropdowns;

        /// <summary>
        /// Offices as last received, in the same order as the dropdown entries after the prompt.
        /// Dropdown index k maps to element k-1. It stays null until the first non-empty office
        /// list arrives.
        /// </summary>
        private List<Office> cachedOffices;

        /// <summary>
        /// Start date of the calendar selection. UpdateDate refreshes it, and it is sent as the
        /// course start date on save.
        /// </summary>
        private DateTime _currentDate;

        /// <summary>
        /// The office request is asynchronous, so UpdateOffices refills the office dropdown
        /// whenever the reply arrives, possibly after the rest of this method has run. The calendar
        /// is moved to the current moment, and UpdateDate then copies its first selected date into
        /// _currentDate and the label.
        /// </summary>
        public void Init(GroupWindMode mode)
        {
            UserApi.GetOffices(UpdateOffices);
            
            this.mode = mode;
            
            intervalCalendar.m_BigMonthView.SetDate(DateTime.Now);
            UpdateDate();
            UpdateDropdowns();
        }

        public void SetValues(Group group)
        {
            // Reset blanks every dropdown caption. It relies on _dropdowns, which is set only in
            // Start.
            Reset();
            
            titleInp.text = group.Title;
            themeInp.text = group.topic;
            // When GetDayOfWeek returns the fixed text compared here, the caption is cleared
            // instead. Here and below, only the displayed caption changes; the dropdown's selected
            // index is left as it was.
            dayWeekDrop.captionText.text = group.GetDayOfWeek() == "НЕ НАЗНАЧЕН" ? null : group.GetDayOfWeek();
            DebugEx.Log((float) dayWeekDrop.value);


            if (group.lesson_time != null)
            {
                // The time is split on ':' into hour and minute, so 14:30 shows 14 and 30.
                var splitDate = group.lesson_time.Split(':') ;
                hoursDrop.captionText.text = splitDate[0];
                minutesDrop.captionText.text = splitDate[1];
            }
            
            typeGroupDrop.captionText.text = group.GetCourseType();
            // A digit of "0" leaves the caption blank.
            digitsDrop.captionText.text = group.digit == "0" ? null : group.digit;
        }

        public void SaveChanges()
        {
            // Nothing is saved while any validated input fails.
            if (!inputValidator.Validate()) return;
            int geoId = 0;
            // Office index 0 is the prompt entry and gives geoId 0. Index 2, for example, reads
            // cachedOffices[1].
            if (officeDropdown.value > 0)
            {
                geoId = cachedOffices[officeDropdown.value - 1].geo_id;
            }
            
            // Indices are shifted past the prompt entries. Wednesday at index 3 becomes lesson_day
            // 2, and the first group type at index 1 becomes course_type 0. The time is the
            // selected hour and minute strings joined with a colon.
            TProApp.AddGroup(_currentDate, typeGroupDrop.value - 1, nameInputField.text, dayWeekDrop.value - 1,
                hoursDrop.SelectedString() + ":" + minutesDrop.SelectedString(),
                priceInputField.text, geoId, OnGroupSave);
            // The fields are reset without waiting for the save callback. All values have already
            // been passed to AddGroup as arguments.
            ResetFields();
            DebugEx.Log($"Save changes");
        }

        public void UpdateDate()
        {
            _currentDate = intervalCalendar.m_BigMonthView.FirstDateOfSelection;
            // Shown as a two-digit day, a two-digit month and a four-digit year, separated by
            // dots.
            startDateInputField.text = _currentDate.ToString("dd.MM.yyyy");
        }

        private void ResetFields()
        {
            // Index 1 is the first real group type, not the prompt. Minutes index 0 is "10", the
            // first entry added in Start.
            typeGroupDrop.value = 1;
            nameInputField.text = string.Empty;
            priceInputField.text = "";
            hoursDrop.value = 0;
            minutesDrop.value = 0;
            dayWeekDrop.value = 0;
            ageDrop.value = 0;
            officeDropdown.value = 0;
        }

        /// <summary>
        /// The bool result is ignored. The group list is reloaded through AuthPage.GetGroups before
        /// the window closes.
        /// </summary>
        private void OnGroupSave(bool obj)
        {
            AuthPage.GetGroups();
            Close();
        }

        private void UpdateOffices(List<Office> offices)
        {
            // The prompt entry is re-added first, so N offices give N+1 options. With a null or
            // empty reply, the previously cached list is cleared in place and only the prompt
            // remains.
            officeDropdown.ClearOptions();
            cachedOffices?.Clear();
            officeDropdown.AddOptions(new List<string>{Session.GetLanguageString("OfficeText")});
            if(offices?.Count > 0)
            {
                officeDropdown.AddOptions(offices.ConvertAll(x => x.GetGeoTitle()));
                cachedOffices = offices;
            }
        }
        
        private void UpdateDropdowns()
        {
            // Each list built here starts with a prompt entry at index 0. SaveChanges subtracts
            // one from the day and group-type indices to skip it. The age dropdown is only reset,
            // never read on save.
            dayWeekDrop.ClearOptions();
            dayWeekDrop.AddOptions(new List<string>
            {
                Session.GetLanguageString("DayOfWeekText"),
                Session.GetLanguageString("MondayText"),
                Session.GetLanguageString("TuesdayText"),
                Session.GetLanguageString("WednesdayText"),
                Session.GetLanguageString("ThursdayText"),
                Session.GetLanguageString("FridayText"),
                Session.GetLanguageString("SaturdayText"),
                Session.GetLanguageString("SundayText")
            });
            
            typeGroupDrop.ClearOptions();
            typeGroupDrop.AddOptions(new List<string>
            {
                Session.GetLanguageString("SelectStatusText"),
                Session.GetLanguageString("ActiveGroupText"),
                Session.GetLanguageString("CandidateText"),
                Session.GetLanguageString("PromoText"),
                Session.GetLanguageString("IntensiveText"), 
                Session.GetLanguageString("BingoText"), 
                Session.GetLanguageString("CubeText"),
                Session.GetLanguageString("OnlineText")
            });

            ageDrop.ClearOptions();
            ageDrop.AddOptions(new List<string>
            {
                Session.GetLanguageString("GroupAgeText"),
                Session.GetLanguageString("OlderText"),
                Session.GetLanguageString("YoungerText"),
                "55+"
            });
        }

        private void Start()
        {
            // This must be filled before Reset can run.
            _dropdowns = GetComponentsInChildren<TMP_Dropdown>();
            // Hours 0 to 23 are formatted as two-digit strings, 00 to 23.
            hoursDrop.AddOptions(Enumerable.Range(0, 24).Select(x => x.ToString("D2")).ToList());
            minutesDrop.AddOptions(new List<string>
            {
                "10",
                "20",
                "30",
                "40",
                "50",
                "00",
            });
            
            timeDrop.AddOptions(new List<string>() {"35м", "45м", "70м", "100m"});
            digitsDrop.AddOptions(new List<string>(){"1","2","3","4","5"});

            // UpdateDropdowns clears its dropdowns before adding entries, so calling it here and
            // again in Init does not duplicate options.
            UpdateDropdowns();
            Init();
        }

        private void Reset()
        {
            foreach (var d in _dropdowns)
            {
                d.captionText.text = null;
            }
        }
    }
}
