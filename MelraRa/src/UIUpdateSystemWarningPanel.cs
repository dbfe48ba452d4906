/*
 * Singleton panel whose SetText replaces the serialized warning label's text.
 */
using TMPro;
using UnityEngine;
public class UIUpdateSystemWarningPanel : Singleton<UIUpdateSystemWarningPanel>
{
	[SerializeField]
	private TMP_Text warningText;

	public void SetText(string text)
	{
		warningText.text = text;
	}
}
