/*
 * Fills one leaderboard row from OlympicRowData, with separate highlights for the leader and the
 * current user.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UILadderItem : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI playerNumber = null;
    [SerializeField] private TextMeshProUGUI playerName = null;
    [SerializeField] private TextMeshProUGUI correctAnswers = null;
    [SerializeField] private TextMeshProUGUI playTime = null;
    [SerializeField] private Image leaderBackground = null;
    [SerializeField] private Image currentUserBackground = null;

    public void Init(OlympicRowData rowData, bool isLeader)
    {
        leaderBackground.gameObject.SetActive(isLeader);
        currentUserBackground.gameObject.SetActive(rowData.user.current_user);
        if (!isLeader)
        {
            // For non-leaders, the first child Image of the position text is hidden; the leader's
            // row shows no position number.
            playerNumber.GetComponentInChildren<Image>().gameObject.SetActive(false);
        }

        playerNumber.text = isLeader ? string.Empty : rowData.position.ToString();

        playerName.text = rowData.user.name;
        correctAnswers.text = rowData.answer_correct;
        // Parsed with the invariant culture, so "3.14159" reads as a decimal, then rounded to two
        // places and printed as 3.14 in the current culture; a non-numeric string makes
        // float.Parse throw.
        playTime.text = System.Math.Round(float.Parse(rowData.answer_avg_time, CultureInfo.InvariantCulture), 2).ToString();
    }
}
