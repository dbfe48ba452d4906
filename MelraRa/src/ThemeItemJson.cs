/*
 * Serializable theme record that holds a display name and an ordered lesson list.
 */
using System.Collections.Generic;

[System.Serializable]
public class ThemeItemJson
{
    public string name;
    public List<Lesson> lessons;

    public void SetName(string name)
    {
        this.name = name;
    }
}
