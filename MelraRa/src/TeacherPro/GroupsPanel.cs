/*
 * Lists groups as UI items, ordered by how soon their weekly lesson day comes and then by lesson
 * time. Open refreshes the student counts of the items already built, and GetById looks groups up
 * in the last loaded list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace TeacherPro
{
    public class GroupsPanel : Panel
    {
        [SerializeField] private UIGroup prefUIgroup;
        [SerializeField] private Transform parent;

        [NonSerialized] public List<Group> groups;

        public override void Open()
        {
            base.Open();
            UpdateView();
        }

        /// <summary>
        /// Removes the previous items before building one per sorted group. The local sorted list
        /// shadows the parameter, and the field keeps its own copy.
        /// </summary>
        public void OnGroupsLoaded([CanBeNull] List<Group> groups)
        {
            TransformEx.DestroyAllChildren(parent);

            groups = SortByDay(TProApp.GetWithGroups(groups));
            this.groups = new List<Group>(groups);

            foreach (var group in groups)
                Instantiate(prefUIgroup, parent).SetGroup(group);

            GameHelper.UpdateTextLanguage(parent.gameObject);
        }

        public void AddGroup()
        {
            Singleton<TProUIManager>.I.OpenWindow<GroupWind>().Init(GroupWind.GroupWindMode.Create);
        }

        private void UpdateView()
        {
            foreach (var uiGroup in parent.GetComponentsInChildren<UIGroup>(true))
                uiGroup.UpdateStudentsCount();
        }
        
        private List<Group> SortByDay(List<Group> groups)
        {
            // Converts DayOfWeek, where Sunday is 0, to Monday 0 through Sunday 6. Each group's
            // offset is the days until its lesson day, e.g. today Wednesday (2) and lesson Monday
            // (0) give 5. Negative days sort last, as do unparseable times within a day.
            var today = ((int)DateTime.Now.DayOfWeek + 6) % 7;

            return groups
                .OrderBy(g => (g.lesson_day >= 0) ? (g.lesson_day - today + 7) % 7 : int.MaxValue)
                .ThenBy(g => DateTime.TryParse(g.lesson_time, out var t) ? t.TimeOfDay : TimeSpan.MaxValue)
                .ToList();
        }

        /// <summary>
        /// Returns null before any load or when no group has the id.
        /// </summary>
        [CanBeNull] public Group GetById(int groupId)
        {
            return groups?.Find(x => x.GroupId == groupId);
        }
    }
}
