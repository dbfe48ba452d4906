/*
 * An editable asset that describes one olympiad: its ordered stages and the exercise options
 * shared by all of them, which OlympicManager reads.
 */
using UnityEngine;

[CreateAssetMenu]
[System.Serializable]
public class OlympicSettings : ScriptableObject
{
    [System.Serializable]
    public struct ThemedGame
    {
        public int gameCount;    
        public int themeId;
        public int[] improvedIds;  
    }


    public ThemedGame[] games;
    public int actions;
    public int capacity;
    public float speed;
    public GameType gameType;
    public bool oneString;
    public bool repeat;
    public bool acceptWrongAnswer;
}
