/*
 * Data shapes for a study group, both as received from JSON and as stored in SQLite, plus helpers
 * that turn its codes into display text. Group holds the shared fields. Its two subclasses differ
 * only in whether the title arrives as a plain string or as a per-language object, and Title picks
 * between them unless a stored dbName is present. GetDayOfWeek and GetCourseType map codes to
 * localized strings through Session.
 */
using System;
using JetBrains.Annotations;
using Newtonsoft.Json;
using SQLite;
using UnityEngine;

namespace TeacherPro
{
    [Serializable]
    public class Group
    {
        public DateTime created;
        public DateTime updated;
        public string digit;
        public int teacher_id;
        public string gather;
        public string lesson_time_add;
        public int geo_id;
        public object note;
        public string age;
        public string topic;
        public GeoNames geo_names;
        public int geo_city_id;
        public int key;
        public string topic_group;
        public int numbers_student;
        public ulong course_start_date;
        public float lessonMinutes;
        public string course_type;

        [JsonProperty]
        public int id { get; set; }
        /// <summary>
        /// A row counts as local once SQLite has given it a positive dbId.
        /// </summary>
        internal bool IsLocal => dbId > 0;
        [PrimaryKey, AutoIncrement]
        public int dbId { get; set; }
        public int school_id { get; set; }
        public int lesson_day { get; set; }
        public string lesson_time { get; set; }
        public float price { get; set; }
        public DateTime dbCourse_start_date { get; set; }
        public string dbName { get; set; }
        public int dbTeacherId { get; set; }
        /// <summary>
        /// Local rows report the negated dbId, e.g. dbId 7 gives -7; rows with dbId 0 report the
        /// server id.
        /// </summary>
        public int GroupId => IsLocal || dbId > 0 ? -dbId : id;

        public string Title
        {
            get
            {
                // A non-empty dbName always wins; otherwise the runtime type decides which title
                // field is read.
                return string.IsNullOrEmpty(dbName)
                    ? (GetType() == typeof(GroupStrTitle) ? ((GroupStrTitle)this).title : ((GroupObjTitle)this).GetTitle()
                      )
                    : dbName;
            }
        }

        public string GetDayOfWeekText()
        {
            // Codes run from Monday = 0 to Sunday = 6, and anything else, negatives included,
            // gives the not-assigned key. Unlike GetDayOfWeek, this returns the language key
            // without looking it up.
            switch (lesson_day)
            {
                case 0:
                    return "MondayText";
                case 1:
                    return "TuesdayText";
                case 2:
                    return "WednesdayText";
                case 3:
                    return "ThursdayText";
                case 4:
                    return "FridayText";
                case 5:
                    return "SaturdayText";
                case 6:
                    return "SundayText";
                default:
                    return "NotAssignedText";
            }
        }

        public string GetDayOfWeek()
        {
            switch (lesson_day)
            {
                case 0:
                    return Session.GetLanguageString("MondayText");
                case 1:
                    return Session.GetLanguageString("TuesdayText");
                case 2:
                    return Session.GetLanguageString("WednesdayText");
                case 3:
                    return Session.GetLanguageString("ThursdayText");
                case 4:
                    return Session.GetLanguageString("FridayText");
                case 5:
                    return Session.GetLanguageString("SaturdayText");
                case 6:
                    return Session.GetLanguageString("SundayText");
                default:
                    return Session.GetLanguageString("NotAssignedText");
            }
        }

        [CanBeNull]
        public string GetCourseType()
        {
            // course_type is a string code from "0" to "3"; any other value, null included, yields
            // null, as CanBeNull warns.
            switch (course_type)
            {
                case "0":
                    return Session.GetLanguageString("ActiveGroupText");
                case "1":
                    return Session.GetLanguageString("CandidateText");
                case "2":
                    return Session.GetLanguageString("PromoText");
                case "3":
                    return Session.GetLanguageString("IntensiveText");
                default:
                    return null;
            }
        }
    }

    [Serializable]
    public class GroupStrTitle : Group
    {
        public string title;
    }

    [Serializable]
    public class GroupObjTitle : Group
    {
        public Title title;

        public string GetTitle()
        {
            // The first non-null language in the fixed order ru, ua, en, it, pl, by, md is used,
            // with a fixed placeholder when all are null. Empty strings are not skipped.
            return title.ru ?? title.ua ?? title.en ?? title.it ?? title.pl ?? title.by ?? title.md ?? "НЕТ ИМЕНИ";
        }
    }

    [Serializable]
    public class GeoNames
    {
        public string ru;
        public string en;
        public string ua;
    }

    [Serializable]
    public class Title
    {
        public string ru;
        public string ua;
        public string en;
        public string it;
        public string pl;
        public string by;
        public string md;
    }
}
