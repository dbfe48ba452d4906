/// <summary>
/// Kind of exercise. The numbers are fixed by the callers:
/// PlusMinus, Plus, Minus and Multiply are 0, 1, 2 and 4, since SorobanUtility.TOPIC_SIZE
/// {25, 13, 13, 0, 10} and HomeworkController's five homework slots ("index 4 is Multiply")
/// index by them; Map is 3, since MapItem draws Range(0, 5) and turns Map
/// into Multiply, and GameSelectionItem keeps Map, GuessNumber and Olympic apart, so GuessNumber
/// and Olympic follow at 5 and 6.
/// Ded, Flash, FlashMinus and Mult are the homework names of PlusMinus, Plus, Minus and Multiply
/// (SorobanGameSettings maps one to the other and sends the names), so they get numbers of their own.
/// Zero, Add and Sub are second names: UIStatPanel lists Zero where it means PlusMinus, and the
/// teacher panel treats Add and Sub as Flash and FlashMinus (their topic ids, GetGameInt and the
/// PlusMinus/Plus/Minus topic sizes after GetOldHomeworkType). Each second name follows its first
/// one, so ToString gives the first name.
/// </summary>
public enum GameType
{
    PlusMinus = 0,
    Zero = PlusMinus,
    Plus = 1,
    Minus = 2,
    Map = 3,
    Multiply = 4,
    GuessNumber = 5,
    Olympic = 6,
    Ded = 7,
    Flash = 8,
    Add = Flash,
    FlashMinus = 9,
    Sub = FlashMinus,
    Mult = 10,
    Master = 11,
    Sensei = 12,
    Auto = 13,
    Excercise = 14
}
