/*
 * Stores two exercise settings in SecurePlayerPrefs, with defaults of 1 and 2, and checks whether
 * an operand pair fits them.
 */
using UnityEngine;

public class SchoolSettings
{
    public static int PlusAndMinus
    {
        get { return SecurePlayerPrefs.GetInt("AR_PlusAndMinus", 1); }
        set { SecurePlayerPrefs.SetInt("AR_PlusAndMinus", value); }
    }

    public static int Multiply
    {
        get { return SecurePlayerPrefs.GetInt("AR_Multiple", 2); }
        set { SecurePlayerPrefs.SetInt("AR_Multiple", value); }
    }

    /// <summary>
    /// For multiplication only the right operand is checked, against Multiply. Otherwise, both
    /// operands must be at most PlusAndMinus characters long and at least one exactly that long.
    /// With a setting of 2, 12 and 7 pass, 7 and 5 fail, and 123 and 5 fail. A minus sign counts as
    /// a character.
    /// </summary>
    public static bool CheckSetting(int leftNumber, int rightNumber, GameType gameType)
    {
        if (gameType == GameType.Multiply)
        {
            return rightNumber == Multiply;
        }

        return ((leftNumber.ToString().Length == PlusAndMinus || rightNumber.ToString().Length == PlusAndMinus) 
                && (leftNumber.ToString().Length <= PlusAndMinus && rightNumber.ToString().Length <= PlusAndMinus));
    }
}
