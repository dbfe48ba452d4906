/*
 * Shows one statistics record as a list row: localized labels first, then the record's values in
 * fixed text and image fields.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIStatSingleDateItem : MonoBehaviour
{	
	public TextMeshProUGUI dateTime;
	public TextMeshProUGUI capacity;
	public TextMeshProUGUI gameName;
	public TextMeshProUGUI speed;
	public TextMeshProUGUI theme;
	public TextMeshProUGUI actions;
	
	public Image calculate;
	public Image result;

	/// <summary>
	/// Child texts whose object name has a non-empty language string take that string; the fields
	/// set afterwards overwrite their own texts. theme must be an integer string, or int.Parse
	/// throws.
	/// </summary>
	public UIStatSingleDateItem Init(string dateStr, int capacity, string gameNameStr, float speed, string theme, int actions, Sprite calculate, Sprite result)
	{
		foreach (var text in GetComponentsInChildren<TextMeshProUGUI>())
		{
			string str = Session.GetLanguageString(text.gameObject.name);
			if (!str.Equals(string.Empty))
			{
				text.text = str;
			}
		}


		this.dateTime.text = dateStr;
		this.capacity.text = capacity.ToString();
		this.gameName.text = gameNameStr;
		this.speed.text = speed.ToString();
		this.theme.text = SorobanUtility.ThemeToString(int.Parse(theme));
		this.actions.text = actions.ToString();
		this.calculate.sprite = calculate;
		this.result.sprite = result;
		return this;
	}
}
