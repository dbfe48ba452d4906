/*
 * Lists a group's students from the user API and marks rows as connected when a name is reported
 * through the static studentAdd hook. Rows exist only between a GetStudents call and the next
 * Close, because both Awake and Close clear the content holder.
 */
using System;
using System.Collections.Generic;
using Lean.Gui;
using Utils;
using TeacherPro.Pages;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TeacherPro
{
    public class StudentsPanel : Panel
    {
        public static string groupName;

        [NonSerialized]
        public List<Student> students = null;

        [SerializeField]
        private LeanButton backButton;
        [SerializeField]
        private UIStudent studPref;
        [SerializeField]
        private Transform content;

        /// <summary>
        /// Static hook, so connection code can report a student by full name without a panel
        /// reference. It is subscribed in Awake and removed in OnDestroy.
        /// </summary>
        public static Action<string> studentAdd;

        void Awake()
        {
            studentAdd += SetConnectedUsers;

            backButton.OnClick.AddListener(() =>
            {
                Singleton<TProUIManager>.I
                .OpenPanel<GroupsPanel>(true);
            });

            // Removes any rows already under the content holder before the first list is built.
            DeleteChildrens();
        }

        void OnDestroy()
        {
            studentAdd -= SetConnectedUsers;
        }

        void Update()
        {

        }

        public void GetStudents(int idGroup)
        {
            // The rows are built in the API callback, not here, so they appear only once the
            // response arrives.
            Api.UserApi.GetStudents(idGroup, CreatePrefabs);
        }

        void CreatePrefabs(List<Student> students)
        {
            this.students = new List<Student>();

            // The full list is kept, including students whose rows are hidden below.
            this.students = students;

            int index = 1;

            foreach (var student in students)
            {
                // Only students with status 0 get a row, and index counts only those, so the
                // numbers run 1, 2, 3 without gaps where students are skipped.
                if (student.status == 0)
                {
                    UIStudent uIStudent = Instantiate(studPref, content);
                    uIStudent.SetStudent(student, index);
                    index++;
                }
            }

            GameHelper.UpdateTextLanguage(content.gameObject);
        }

        public override void Close()
        {
            // Rows are destroyed on close, so reopening needs another GetStudents call to show the
            // list again.
            DeleteChildrens();
            base.Close();
        }

        private void DeleteChildrens()
        {
            foreach (Transform child in content)
            {
                Destroy(child.gameObject);
            }
        }

        public void SetConnectedUsers(string name)
        {
            var studentsUI = content.GetComponentsInChildren<UIStudent>();
            foreach (var uiStud in studentsUI)
            {
                // The reported name must equal the first and last name joined by one space. Only
                // the first matching row is marked before the search stops.
                if (uiStud.student.first_name + " " + uiStud.student.last_name == name)
                {
                    uiStud.SetConnectedStatus(true);
                    return;
                }
            }
        }
    }
}
