/*
 * Stores a quest's game parameters as private fields serialized for the inspector; the class has
 * no methods of its own.
 */
using UnityEngine;

public class QuestGameSettings : MonoBehaviour
{
    [SerializeField] private GameType gameType;
    /// <summary>
    /// The inspector keeps this between 0 and 18; actionsId below is kept between 0 and 16.
    /// </summary>
    [SerializeField, Range(0,18)] private int speedId;
    [SerializeField, Range(0,16)] private int actionsId;
    [SerializeField] private bool isRepeat;
    [SerializeField] private Capacity capacity;
    [SerializeField] private int calculateId;
    [SerializeField] private float showTime;
    [SerializeField] private bool randomNumbers;
    [SerializeField] private bool oneString;
    [SerializeField] private bool showGlyphs;
    [SerializeField] private string optypeStr;
    [SerializeField] private string opnumStr;
    [SerializeField] private int[] multipliersIds;
}
