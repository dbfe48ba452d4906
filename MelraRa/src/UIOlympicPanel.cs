/*
 * Olympiad game panel that reaches the numpad and ladder through the UIPrimeController singleton.
 * It turns the social button on each time it is enabled, shows the game count, and resets hints.
 */
using UnityEngine;
using VirtualList;
using TMPro;

public class UIOlympicPanel : MonoBehaviour
{
	public INumpadInput Numpad => Singleton<UIPrimeController>.I.olympicInputPanel;

	public UIHint[] olympicHints;
	[SerializeField]
	private TextMeshProUGUI inGameCountText;

	private UIOlympicLadder ladder => Singleton<UIPrimeController>.I.olympicLadder;

	private void OnEnable()
	{
		Singleton<UIPublicPanel>.I.ToggleSocialButton(true);
	}

	public void OlympicStats()
	{
		ladder.Init();
	}

	public void FeedbackToggle()
	{
		Singleton<UIPrimeController>.I.FeedbackToggle(true);
	}

	public void ShowGameCount(int n)
	{
		inGameCountText.text = n.ToString();
	}

	public void ResetHints()
	{
		foreach (var hint in olympicHints)
		{
			hint.ResetShowing();
		}
	}

	public void OnQuit()
	{
		// Switches to standard game selection first, then resets the game type indicator.
		Singleton<GameSelection>.I.GoStandardGames();
		Singleton<GameTypeIndicator>.I.ResetIndicator();
	}
}
