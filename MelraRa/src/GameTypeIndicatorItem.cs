/*
 * On a click aimed at this object, turns off one-string mode, then either leaves homework mode or
 * returns to standard games, and finally hides the indicators.
 */
using School;
using UnityEngine;

public class GameTypeIndicatorItem : Clickable
{
	protected override void Clicked(Component[] components)
	{
		if (components == null || components[0] != transform) return;
		
		DisplayController.I.gameSettings.OneString = false;
		if (Session.I.IsHomeworkSet)
		{
			Session.I.IsHomeworkSet = false;
			NewRoomController.I.OnExit(true);
		}
		else
		{
			GameSelection.I.GoStandardGames();
		}
		GameTypeIndicator.I.ResetIndicator();
		gameObject.SetActive(false);
	}
}
