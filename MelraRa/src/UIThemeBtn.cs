/*
 * A theme button that reports its id on click and sorts by id ascending.
 */
using System;
using UnityEngine;

public class UIThemeBtn : MonoBehaviour, IComparable<UIThemeBtn>
{
	public ThemeType themeType;
	public int id;

	public void OnClick()
	{
		Singleton<UIThemesManager>.I.OnThemeChoosen(id);
	}

	public int CompareTo(UIThemeBtn other)
	{
		if (id > other.id)
		{
			return 1;
		}

		if (id < other.id)
		{
			return -1;
		}

		return 0;
	}
}
