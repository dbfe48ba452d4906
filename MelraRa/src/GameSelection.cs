/*
 * Controls the lobby menu that switches between standard games and homework. It also decides which
 * standard game items are shown, which are usable and where they sit. HidePanels, GoStandardGames
 * and GoHomework each set onHomework and the panel flag, toggle the homework controller and the
 * item row, then move the UI to the matching panel. ToggleStandard computes each item's
 * availability from the Session singleton, then CheckOlympicAccess and Sort adjust visibility and
 * layout.
 */
using System;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;
using Object = UnityEngine.Object;

public class GameSelection : Singleton<GameSelection>
{
	public bool IsStandardGamesPanelOrHWPanelActive;
	public GameSelectionItem[] standardGames;
	public HomeworkController homeworkController;
	public float horizontalItemOffset = 1f;
	public float zOffset = -6.5f;
	private bool onHomework;
	public bool OnHomework => onHomework;

	public static bool PressHomeworkButton;

	public void OnQuit()
	{
		Singleton<Session>.I.LogOut();
	}

	public void HidePanels()
	{
		onHomework = false;
		Singleton<Session>.I.IsHomeworkSet = false;
		// Leaving homework re-registers this scene's HomeworkController as the singleton instance.
		Singleton<HomeworkController>.SetInstance(homeworkController);

		homeworkController.gameObject.SetActive(false);
		ToggleStandard(false);

		IsStandardGamesPanelOrHWPanelActive = false;

		Singleton<UIPrimeController>.I.GoGameTypePanel();
		Singleton<UIPrimeController>.I.profilePanel.ToggleUserNameDisplay(true);
	}

	[Button]
	public void GoStandardGames()
	{
		onHomework = false;
		Singleton<Session>.I.IsHomeworkSet = false;
		Singleton<HomeworkController>.SetInstance(homeworkController);

		homeworkController.gameObject.SetActive(false);

		ToggleStandard(true);

		IsStandardGamesPanelOrHWPanelActive = true;

		Singleton<UIPrimeController>.I.GoGameTypePanel(false);
		Singleton<DisplayController>.I.HideAll();
	}

	public void GoHomework(bool init = true)
	{
		Singleton<UIPrimeController>.I.profilePanel.ToggleUserNameDisplay(false);
		onHomework = true;

		homeworkController.gameObject.SetActive(true);
		ToggleStandard(false);

		IsStandardGamesPanelOrHWPanelActive = true;

		homeworkController.Init(init);

		// Graduates skip the homework panel: HidePanels runs right after Init, which resets
		// onHomework and hides the homework controller again.
		if (!Singleton<Session>.I.IsGraduate)
			Singleton<UIPrimeController>.I.GoHomeworkPanel();
		else
			HidePanels();
	}

	/// <summary>
	/// Items are indexed by position, and index 5 is the slot tied to the olympic flags.
	/// Unavailable items are still shown according to toggle; availability only changes how a click
	/// is handled.
	/// </summary>
	public void ToggleStandard(bool toggle)
	{
		for (int i = 0; i < standardGames.Length; i++)
		{
			if (standardGames[i])
			{
				var available = true;
				if (Singleton<Session>.I.IsTeacher)
				{
					available = i != 5;
				}
				else if (Singleton<Session>.I.IsGraduate || Singleton<Session>.I.IsGuest)
				{
					if ((Session.IsOldApi || Singleton<Session>.I.IsGuest) && i == 5)
						available = false;
					else
						available = true;
				}
				else
				{
					switch (i)
					{
						case 0:
							available = Session.MaxTopicId >= 0;
							break;
						case 1:
							// For example, MaxHomeworkId 2 with MaxTopicId 15 falls through to the
							// topic test and unlocks items 1 and 2. MaxHomeworkId 5 keeps them
							// locked until it reaches 12.
							if (Singleton<Session>.I.MaxHomeworkId > 2)
								available = Singleton<Session>.I.MaxHomeworkId >= 12;
							else
								available = Session.MaxTopicId >= 12;

							break;
						case 2:
							if (Singleton<Session>.I.MaxHomeworkId > 2)
								available = Singleton<Session>.I.MaxHomeworkId >= 12;
							else
								available = Session.MaxTopicId >= 12;

							break;
						case 3:
							available = Session.MaxTopicId >= 53;
							break;
						// Indices without a case, such as 4, stay available.
						case 5:
							available = Singleton<Session>.I.IsOlympicAvailable;
							break;
					}
				}

				standardGames[i].gameObject.SetActive(toggle);
				standardGames[i].SetAvailability(available);
			}
		}

		// This runs after the loop, so its visibility for index 5 overrides toggle. It assumes
		// standardGames has at least six entries.
		if (toggle)
			CheckOlympicAccess();

		Sort();
	}

	internal void ToggleStandard()
	{
		// Reapplies the current state: items show only while the panel is active and homework is
		// not.
		ToggleStandard(IsStandardGamesPanelOrHWPanelActive && !onHomework);
	}

	private void Sort()
	{
		var activeGames = standardGames.Where(item => item.gameObject.activeSelf).ToList();
		// With unit spacing, items are centred on x = 0. Three items give xBase -1 and positions
		// -1, 0 and 1.
		float xBase = activeGames.Count / -2f + 0.5f;

		for (var i = 0; i < activeGames.Count; i++)
		{
			var standardGame = activeGames[i];
			float xPositionBy = xBase + i * horizontalItemOffset;

			standardGame.transform.localPosition = new Vector3(xPositionBy, 0f, zOffset);
		}
	}

	private void CheckOlympicAccess()
	{
		// Without a Session instance, index 5 keeps whatever the loop set.
		if (Session.NoInstance()) return;

		var available = !Singleton<Session>.I.IsTeacher && (Session.IsNewApi || Singleton<Session>.I.IsGuest);
		standardGames[5].gameObject.SetActive(available);
	}
}
