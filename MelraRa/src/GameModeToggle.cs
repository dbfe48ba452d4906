/*
 * Serializable pairing of a game type with its UI Toggle.
 */
using UnityEngine.UI;
using System;

[Serializable]
public class GameModeToggle
{
    public GameType gameType;
    public Toggle toggle;
}
