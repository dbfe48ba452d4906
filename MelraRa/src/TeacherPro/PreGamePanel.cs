/*
 * Shows one group's students as a list of rows before a lesson and lets the teacher mark who is in
 * class, pair students with connected devices, and start or rejoin a lesson. UpdateStudents sets
 * the group and builds rows through CreatePrefabs, either straight away for a local group or
 * inside the UserApi callback. Device events from ESManager and WebSocket events from
 * WSApiEventsHandler find rows by MAC or student Id and update them. OnGUI recomputes the
 * select-all toggle and the state of the start and end buttons on every GUI pass. ESManager
 * handlers live only between Open and Close, and the WebSocket handlers live from Start to
 * OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Api;
using DG.Tweening;
using MelraRa;
using MelraRa.WebSocketApi.Types;
using JetBrains.Annotations;
using Lean.Gui;
using NaughtyAttributes;
using Newtonsoft.Json;
using TeacherPro.UIPrefabs;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Utils;

namespace TeacherPro
{
    /// <summary>
    /// Filled by JsonConvert from the abacus status payload in SetAbacusStatus.
    /// </summary>
    [Serializable]
    public class AbacusInfoResponse {
        /// <summary>
        /// Matched against UIStudent.Id to pick the row that gets the status.
        /// </summary>
        public int StudentID;
        public MelraRa.WebSocketHelper.Types.MyState msgMyState;
    }
    public class PreGamePanel : Panel {

        public Text textGroupHeader;

        public Group group { get; private set; }

        //Корневой объект кнопки конца урока
        public GameObject endLessonButton;

        public LeanToggle allToggle;

        public LeanButton startGameBtn;

        private Text startGameBtnText;

        [SerializeField]
        private UIStudent studClassPref;

        [SerializeField]
        private Transform content;

        [SerializeField]
        private SetAbacusToStudWind setAbacusWind;

        /// <summary>
        /// The last list passed to CreatePrefabs, kept so UpdateView can rebuild the rows. It is
        /// null for a local group.
        /// </summary>
        private List<Student> _students;

        /// <summary>
        /// One entry per shown row, in display order. It is replaced on every CreatePrefabs call.
        /// </summary>
        private List<UIStudent> uiStudents = new List<UIStudent>();

        public override void Open()
        {
            base.Open();

            // Subscriptions are paired with the removals in Close, so opening the panel again does
            // not add the handlers twice.
            ESManager.I.OnConnectionChanged += ConnectionChanged;
            ESManager.I.OnGetBatteryAndWiFi += BatteryAndWiFiCallback;
            UpdateStartGameButtonView();
        }

        public override void Close()
        {
            base.Close();
            ESManager.I.OnConnectionChanged -= ConnectionChanged;
            ESManager.I.OnGetBatteryAndWiFi -= BatteryAndWiFiCallback;
        }

        #region Public

        public List<UIStudent> GetAllStudents()
        {
            return uiStudents;
        }

        public List<Student> GetActiveStudents()
        {
            // A student counts as active when marked in class or online, and this is the list a
            // lesson is started with.
            return uiStudents.Where(item => item.IsInClass || item.IsOnline).Select(item => item.student).ToList();
        }

        /// <summary>
        /// Create student prefabs for class
        /// </summary>
        /// <param name="group"></param>
        public void UpdateStudents(Group group)
        {
            textGroupHeader.text = group.Title + "\n" + group.GetDayOfWeek() + " " + group.lesson_time;
            this.group = group;
            Lessons.LessonManager.I.SetActiveGroup(group);

            // Clears the old rows at once, so the previous group's rows do not stay visible while
            // the student request is pending.
            DeleteAllChild();

            DebugEx.Log("Id group: " + group.GroupId);
            // A local group gets no server list, and CreatePrefabs then relies on GetWithGuests
            // alone.
            if(group.IsLocal)
                CreatePrefabs(null);
            else
                UserApi.GetStudents(group.GroupId, result => { 

                    CreatePrefabs(result); 
                });
        }

        public IEnumerable<Student> GetStudents()
        {
            // Reads uiStudents only when enumeration begins, so a rebuild before that point yields
            // the new rows.
            foreach (var item in uiStudents)
                yield return item.student;
        }

        #endregion Public

        #region ESDevice

        private void ConnectionChanged(TorleLix torlelix, bool flag)
        {
            // Rows with an empty MAC are skipped, so an event whose device has an empty MAC cannot
            // match an unpaired student.
            foreach (var uiStud in uiStudents)
                if (!string.IsNullOrEmpty(uiStud.MAC) && uiStud.MAC == torlelix.MAC)
                    uiStud.SetActiveBatteryAndWiFI(flag);
        }

        public void BatteryAndWiFiCallback(TorleLix torlelix, byte batteryLevel, sbyte wiFiLevel)
        {
            foreach (var uiStud in uiStudents)
                if (!string.IsNullOrEmpty(uiStud.MAC) && uiStud.MAC == torlelix.MAC)
                    uiStud.SetBatteryAndWiFiCallback(batteryLevel, wiFiLevel);
        }
        #endregion

        #region For Inspector

        [Button]
        public void UpdateView()
        {
            CreatePrefabs(_students);
        }

        public void AddGuest()
        {
            Singleton<TProUIManager>.I.OpenWindow<AddGuestWind>(true).Init(group);
        }
        #endregion

        #region Private functions

        public int SelectAllStudents()
        {
            // A null list from ESManager counts as zero connected devices.
            int countMac = ESManager.I.GetConnectedAllMacs()?.Count ?? 0;
            int countSelect = 0;
            // Marks the first min(devices, rows) rows as in class. For example, 3 devices and 5
            // rows mark rows 0 to 2 and return 3.
            for (int i = 0; i < countMac; i++)
            {
                if (i < uiStudents.Count)
                {
                    uiStudents[i].inClassToggle.On = true;
                    countSelect++;
                }
            }
            return countSelect;
        }

        public void AssignAll()
        {
            List<string> macs = ESManager.I.GetConnectedAllMacs();
            // A snapshot taken before the loop; later assignments are kept out of reuse by
            // removing them from macs, not by adding them here.
            List<string> studMacs = uiStudents.ConvertAll(x => x.MAC);
            foreach (var student in uiStudents)
            {
                // Only students marked in class who are not online and have no MAC get a device.
                // For example, with macs [A,B,C] and B already taken by some row, the first such
                // student gets A and the next gets C.
                if (student.IsInClass && !student.IsOnline)
                {
                    if(macs.Count <= 0) break;
                    if (string.IsNullOrEmpty(student.MAC))
                    {
                        // Find returns null when every connected MAC is already taken, and the
                        // student then stays unpaired.
                        student.MAC = macs.Find(x => !studMacs.Contains(x));
                        student.CheckAndActiveBatteryAndWiFi();
                        if(!string.IsNullOrEmpty(student.MAC))
                            macs.Remove(student.MAC);
                    }
                }
            }
        }

        public void ToggleAll()
        {
            var state = allToggle.On;

            foreach (var uiStudent in uiStudents)
                uiStudent.inClassToggle.On = state;
        }

        private void Start()
        {
            StatGamePanel panel = Singleton<TProUIManager>.I.GetPanel<StatGamePanel>();

            //Подписка на подключение студентов
            WSApiEventsHandler.connectStudentChanged += OnStudentOnlineChanged;

            WSApiEventsHandler.receivedStatusEACall += SetAbacusStatus;

            // These two handlers go straight to LessonManager and are removed in OnDestroy only
            // under a guard.
            WSApiEventsHandler.receivedResultCall += Lessons.LessonManager.I.SetResultData;

            WSApiEventsHandler.receivedStatTeacherCall += Lessons.LessonManager.I.SetStatTeacherData;

            startGameBtnText = startGameBtn.GetComponentInChildren<Text>(true);
            startGameBtn.OnClick.AddListener(() =>
            {
                bool isActive = Lessons.LessonManager.I.IsActive();
                // Null when there is no current lesson.
                int? lessonGroupId = Lessons.LessonManager.I.GetCurrentLesson()?.group.GroupId;
                // If this group's lesson is running, the button only reopens the game settings. If
                // another group's lesson is running, it asks to end that one first, and "yes"
                // starts this group's lesson. With no active lesson it starts one directly.
                if (lessonGroupId == group.GroupId && isActive)
                {
                    Singleton<TProUIManager>.I.OpenPanel<GameSettingsPanel>(true);
                    return;
                }
                else if (lessonGroupId != group.GroupId && isActive)
                {
                    UIPrimeController.GoConfirmPanel(
                        () => {
                            Lessons.LessonManager.I.StartLesson(group, GetActiveStudents());
                        }, () =>
                        {
                            return;
                        },
                        Session.GetLanguageString("EndOthersLessonConfirm"),
                        Session.GetLanguageString("YesButtonText"));
                    return;
                }
                Lessons.LessonManager.I.StartLesson(group, GetActiveStudents());
            });

        }

        private void OnDestroy()
        {
            StatGamePanel panel = Singleton<TProUIManager>.I.GetPanel<StatGamePanel>();

            WSApiEventsHandler.connectStudentChanged -= OnStudentOnlineChanged;

            WSApiEventsHandler.receivedStatusEACall -= SetAbacusStatus;

            //Если экран был уничтожен и его имя Stat, то отписаться от обработки
            if (panel != null && Lessons.LessonManager.CheckInstance(true))
            {
                WSApiEventsHandler.receivedResultCall -= Lessons.LessonManager.I.SetResultData;
                WSApiEventsHandler.receivedStatTeacherCall -= Lessons.LessonManager.I.SetStatTeacherData;
            }
        }

        /// <summary>
        /// Подключение студента присылает из сервера
        /// </summary>
        /// <param name="student_id"></param>
        /// <param name="flag"></param>
        private void OnStudentOnlineChanged(int student_id, bool flag)
        {
            // Ignores which student changed and refreshes the online state of every row.
            UpdateOnlineStatus();
        }
        private void OnGUI()
        {
            // Runs on each GUI event, so the toggle and button states follow device and online
            // changes without separate notifications.
            var availableStudents = uiStudents.Where(student => student.IsInClass || student.IsOnline).ToList();

            bool isLessonActive = Lessons.LessonManager.I.IsLessonActive(group);

            //Проверка на массовое назначение учеников в классе
            allToggle.On = uiStudents.Count > 0 && uiStudents.All(student => student.IsInClass);

            //Если групповое занятие не идет 
            //или нет учеников в классе (ни 1-ого онлайн или 1-ого с подключенным прибором)
            //то недоступна кнопка старта игры

            startGameBtn.interactable = 
                isLessonActive 
                || DevConfig.IsBuildTest
                || availableStudents.Count > 0
                && availableStudents.TrueForAll(student => student.IsTorleLixConnected || student.IsOnline);

            endLessonButton.SetActive(Lessons.LessonManager.I.IsLessonActive(group));

            UpdateStartGameButtonView();
        }

        private void UpdateStartGameButtonView()
        {
            //Устранение NullReferenceException
            if (startGameBtnText == null || group == null)
                return;

            string textTag = Lessons.LessonManager.I.IsLessonActive(group) ? "LesonTimeOverHint" : "StartLessonText";
            // Trailing question marks are removed from the localized text.
            startGameBtnText.text = Session.GetLanguageString(textTag).TrimEnd('?');
        }

        /// <summary>
        /// Создание префабов для класса
        /// </summary>
        /// <param name="students"></param>
        private void CreatePrefabs([CanBeNull] List<Student> students)
        {
            _students = students;
            DeleteAllChild();
            uiStudents = new List<UIStudent>();
            int n = 1;

            // The result may be null, which the code below handles by building no rows.
            List<Student> appendedStudents = TProApp.GetWithGuests(group, students);
            // Every in-class flag is reset first. Only students in the running lesson for this
            // group are marked in class again, so a rebuild reflects that lesson.
            appendedStudents?.ForEach(x => x.IsInClass = false);

            //Сделано обновление кнопки для того, чтобы корректно отображать статус урока
            if (Lessons.LessonManager.I.IsLessonActive(group) && appendedStudents != null)
            {
                // ToDictionary throws ArgumentException if the lesson holds two students with the
                // same UserId.
                var studs = Lessons.LessonManager.I.GetStudents().ToDictionary(x => x.UserId, x => x);
                foreach (var item in appendedStudents)
                {
                    if (studs.ContainsKey(item.UserId))
                    {
                        item.IsInClass = true;
                    }
                }
            }

            if (appendedStudents != null)
            {
                foreach (Student student in appendedStudents)
                {
                    student.groupId = group.GroupId;
                    // Only students with status 0 get a row. n numbers the rows from 1 and counts
                    // only those shown.
                    if(student.status == 0) {
                        UIStudent studentUI = Instantiate(studClassPref, content);
                        studentUI.SetStudent(student, n);
                        // Each row's button opens the shared SetAbacusToStudWind bound to that
                        // row.
                        studentUI.SetEventOnButton(() => {
                            setAbacusWind.SetCurrentUIStudent(studentUI);
                            setAbacusWind.Open();
                        });
                        uiStudents.Add(studentUI);
                        n++;
                    }
                }
                GameHelper.UpdateTextLanguage(content.gameObject);
            }
            
            UpdateOnlineStatus();
        }

        private void DeleteAllChild()
        {
            foreach (Transform child in content)
                Destroy(child.gameObject);

            uiStudents.Clear();
        }

        private void UpdateOnlineStatus()
        {
            if (uiStudents == null)
                return;

            foreach (var item in uiStudents)
                item.SetConnectedStatus(TProApp.CheckOnline(item.Id));
        }

        private void SetAbacusStatus(string data)
        {
            // Only the first row with a matching Id is updated; a StudentID with no row is
            // ignored.
            AbacusInfoResponse body = JsonConvert.DeserializeObject<AbacusInfoResponse>(data);
            foreach (var item in uiStudents)
            {
                if (item.Id == body.StudentID)
                {
                    item.SetAbacusInfo(body);
                    return;
                }
            }
        }
        #endregion Private functions
    }
}
