/*
 * Holds one lesson's data. Two lessons are equal when their name and path match, whatever their
 * theme, version, state or finished flag.
 */
using System;
using UnityEngine;

[Serializable]
public class Lesson : IEquatable<Lesson>
{
    public string name;
    public string lessonTheme;
    public int currState;
    public float version;

    public bool isOver;

    /// <summary>
    /// A lesson built without a path keeps "lesson" as its path.
    /// </summary>
    public string path = "lesson";

    public Lesson(string name, string path)
    {
        this.name = name;
        this.path = path;
    }

    public Lesson() { }

    public bool Equals(Lesson other)
    {
        if (other == null)
        {
            return false;
        }

        return (this.name == other.name) && (this.path == other.path);
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as Lesson);
    }
}
