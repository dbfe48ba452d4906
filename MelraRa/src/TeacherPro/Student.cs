/*
 * Holds a student record that is filled from serialized server data and also stored in a local
 * SQLite table. Locally added guests are told apart by the isGuest flag and identified by their
 * database key.
 */
using System;
using System.Collections.Generic;
using SQLite;
using TeacherPro;
using Utils;

namespace TeacherPro
{
[Serializable]
public class Student
{
    public string email;
    public string percent;
    public DaysStat days_stat;
    public int status;
    public List<StatusHistory> status_history;

    public int key;
    
    public int id { get; set; }
    
    /// <summary>
    /// The SQLite table assigns this key, and the attribute on the backing field keeps it out of
    /// serialized data.
    /// </summary>
    [field: NonSerialized]
    [PrimaryKey, AutoIncrement]
    public int dbId { get; set; }
        
    public string first_name { get; set; }
    public string last_name { get; set; }

    // local student flag
    public bool isGuest { get; set; }
    
    public int groupId { get; set; }    
    
    // used instead of id at local students
    public int UserId => isGuest ? -dbId : id;

    internal bool IsInClass;

    // for some reason course_id is returned instead of group_id so we need to map it
    private int courseId;
    public int course_id
    {
        get => courseId;
        set
        {
            // Only positive values are copied into groupId; zero or a negative value is stored but
            // leaves the group unchanged.
            if (value > 0)
                groupId = value;

            courseId = value;
        }
    }

    public string Mac { get; set; }
    
    /// <summary>
    /// Students built here are always guests, so UserId for them is the negated database key, for
    /// example -7 for dbId 7.
    /// </summary>
    public Student(Group group, string name)
    {
        groupId = group.GroupId;
        first_name = name;
        isGuest = true;
    }

    public Student()
    {
        
    }
    
    public string GetName()
    {
        // A null or empty last name gives just the first name, with no trailing space.
        return string.IsNullOrEmpty(last_name) ? first_name : first_name + " " + last_name;
    }
}

[Serializable]
public class DaysStat
{
    public string value;
}

[Serializable]
public class StatusHistory
{
    public DateTime date;
    public int status;
}
}
