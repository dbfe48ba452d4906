/*
 * Fills one row of text fields with a position number and the values of a TournamentResultStore.
 */
using TeacherPro.DB;
using TMPro;
using UnityEngine;

public class UITournamentResultStore : MonoBehaviour
{
    [SerializeField] TMP_Text numText;
    [SerializeField] TMP_Text gameType;
    [SerializeField] TMP_Text theme;
    [SerializeField] TMP_Text capacity;
    [SerializeField] TMP_Text actions;
    [SerializeField] TMP_Text speed;
    [SerializeField] TMP_Text correctAnswers;

    public void SetData(int num, TournamentResultStore result)
    {
        numText.text = num.ToString();
        gameType.text = result.gameType.ToString();
        theme.text = result.theme.ToString();
        capacity.text = result.capacity.ToString();
        actions.text = result.actions.ToString();
        // Numbers use the current culture's ToString, so a speed of 1.5 may show as 1,5.
        speed.text = result.speed.ToString();
        correctAnswers.text = result.correctAnswers.ToString();
    }
}
