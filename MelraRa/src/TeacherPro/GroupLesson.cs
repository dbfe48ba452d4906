/*
 * Collects per-student ResultStore entries for the current example. SaveCurrentExample moves that
 * list into the lesson history unless the example was canceled. MergeStats groups entries by
 * user_id and reduces each group to one entry. It serves three cases: one student's result for the
 * current example, the merged current example, and the whole lesson. Each added entry also
 * refreshes StatGamePanel. The expected call order is Start, then AddToCurrentExample or
 * SaveStatForExample for each answer, CancelExample if needed, and SaveCurrentExample when the
 * example ends.
 */
using System.Collections.Generic;
using System.Linq;

namespace TeacherPro
{
    public class GroupLesson
    {
        #region For test

        /// <summary>
        /// timer, all_time and isActive are public state. Within this class, only Start sets
        /// isActive.
        /// </summary>
        public float timer;
        public float all_time;

        public bool isActive;

        // Статистика одного примера
        private List<Panels.ResultStore> _currentExampleStat;

        // Статистика урока
        public List<List<Panels.ResultStore>> _lessonsStat;

        // Вызвали Cancel (эскейп)
        private bool canceled;
        /// <summary>
        /// The panel is looked up on every access, so each refresh goes to the current
        /// StatGamePanel instance.
        /// </summary>
        private StatGamePanel statPanel => Singleton<TProUIManager>.I.GetPanel<StatGamePanel>();

        #endregion

        public readonly Group group;

        public GroupLesson(Group group)
        {
            this.group = group;
        }

        public void Start()
        {
            isActive = true;
            // Only the lesson list and the canceled flag are cleared; a pending example list stays
            // as it was.
            _lessonsStat?.Clear();
            canceled = false;
        }

        internal Panels.ResultStore SaveStatForExample(Panels.ResultStore stat)
        {
            AddToCurrentExample(stat);
            // Returns this user's merged entry over the whole current example, including the entry
            // just added.
            return MergeStats(_currentExampleStat).Find(x => x.user_id == stat.user_id);
        }

        internal void AddToCurrentExample(Panels.ResultStore stat)
        {
            _currentExampleStat ??= new List<Panels.ResultStore>();
            _currentExampleStat.Add(stat);
            statPanel.UpdateView();
        }

        public List<Panels.ResultStore> GetCurrentExampleStat()
        {
            // Returns the live list and creates it if needed, so entries added through the
            // returned list count toward the example.
            return _currentExampleStat ??= new List<Panels.ResultStore>();
        }

        internal void SaveCurrentExample()
        {
            // A canceled example is not stored; canceled is reset afterwards for the next example.
            if (!canceled && _currentExampleStat != null)
            {
                AddStat(_currentExampleStat);
            }
            // Clearing the field ensures the list already handed to AddStat is not extended by
            // later examples.
            _currentExampleStat = null;
            canceled = false;
        }

        internal List<Panels.ResultStore> GetMergedStatForExample()
        {
            // Always returns a new list, which is empty when the current example has no entries.
            if (_currentExampleStat?.Count > 0)
            {
                return MergeStats(new List<List<Panels.ResultStore>>() {_currentExampleStat});
            }
            return new List<Panels.ResultStore>();
        }

        public void AddStat(List<Panels.ResultStore> statList)
        {
            _lessonsStat ??= new List<List<Panels.ResultStore>>();
            // The list is stored as it is, not copied.
            _lessonsStat.Add(statList);
            Utils.DebugEx.LogObject(new { lessonStats = GetLessonStats() });
        }
        
        public List<Panels.ResultStore> GetLessonStats()
        {
            return MergeStats(_lessonsStat);
        }

        List<Panels.ResultStore> MergeStats(List<Panels.ResultStore> stats)
        {
            return MergeStats(new List<List<Panels.ResultStore>>() { stats });
        }

        List<Panels.ResultStore> MergeStats(List<List<Panels.ResultStore>> statsList)
        {
            // A null lesson history yields an empty list.
            if(statsList == null)
                return new List<Panels.ResultStore>();

            var result = new List<Panels.ResultStore>();
   
            // Null example lists are skipped. GroupBy keeps first-seen order, so within a group
            // First is the earliest entry and Last is the latest.
            var allStatsByUser = statsList
                .Where(x=>x != null)
                .SelectMany(list=>list)
                .ToList()
                .GroupBy(stat => new {stat.user_id})
                .Select(grouping => grouping.ToList())
                .ToList();

            foreach (var userStats in allStatsByUser)
            {
                var stat = userStats.First();
                var lastStat = userStats.Last();
                stat ??= userStats[0];

                if (userStats.Count == 1)
                {
                    // A lone entry is returned as the same object, not a copy.
                    result.Add(userStats[0]);
                }
                else
                {
                    // Only groups whose first entry is Filled get merged; any other type adds the
                    // last entry to the result.
                    Panels.ResultStore resultExample = null;
                    if (stat.type == StatType.Filled)
                    {
                        var stud = stat.student;
                        var soroban = stat.soroban;
                        resultExample = new Panels.ResultStore()
                        {
                            soroban = soroban,
                            student = stud,
                            actions = userStats.Sum(x => x.actions),
                            isCorrect = userStats.TrueForAll(x => x.isCorrect),
                            speed = userStats.Average(x => x.speed),
                            answer = lastStat.answer,
                            mistakes = userStats.Sum(x => x.mistakes),
                            isOnline = userStats.Exists(x => x.isOnline)
                        };
                        // Example: actions 3 and 4 with mistakes 1 and 0 give actions 7, mistakes
                        // 1, correctNum 6; an online entry adds its right answers instead. Speed is
                        // the plain mean, answer comes from the last entry, and isCorrect needs
                        // every entry correct.
                        resultExample.correctNum = userStats.Sum(x => x.isOnline ? x.correctNum : x.actions - x.mistakes);

                        // Non-empty mistakesText values are joined in order with a comma and a
                        // space, so "a" and "b" give "a, b".
                        var resultList = userStats.Where(x => !string.IsNullOrEmpty(x.mistakesText));
                        if (resultList.Any())
                        {
                            resultExample.mistakesText = resultList.Select(x => x.mistakesText)
                                .Aggregate((s, s1) => s + ", " + s1);
                        }
                    }

                    result.Add(resultExample ?? lastStat);
                }
            }

            return result;
        }

        internal void CancelExample()
        {
            // Flags the current example so that SaveCurrentExample drops it instead of adding it
            // to the lesson.
            canceled = true;
        }
    }
}
