/*
 * Central switchboard for the app's UI panels, kept as a singleton that survives scene loads. Most
 * Go methods first call UpdateActiveAll(false) to hide every panel, then re-show the profile panel
 * and the target panel and initialize it. The loading, bank, stat, timer, confirm and lesson
 * methods instead toggle single panels and leave the rest as they are. Language changes set the
 * session language, notify active building panels, then refresh texts and logo sprites.
 */
using AR.Utils;
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using static AR.Utils.MonoBehaviorEx;

public class UIPrimeController : Singleton<UIPrimeController>
{
	public UIGreetings greetingsPanel;
	public UIUserTypePanel userTypePanel;
	public UIAuthorizationPanel authorizationPanel;
	public UIGameTypePanel gameTypePanel;
	public RectTransform homeworkPanel;
	public UIMapPanel mapPanel;
	public UISchoolPanel schoolPanel;
	public UIGuessNumberPanel guessNumberPanel;
	public UIBuildingConstructPanel buildingConstructPanel;
	public UIBuildingInteriorPanel buildingInteriorPanel;
	public UIChatPanel chatPanel;
	public UITutorialPanel tutorialPanel;
	public UILoadingPanel loadingPanel;
	public UISorobanPanel sorobanPanel;
	public UISorobanGamePanel sorobanGamePanel;
	public UISorobanMultiplyPanel sorobanMultiplyPanel;
	public UIOlympicPanel olympicGenericPanel;
	public UIStatPanel sorobanSchoolStatPanel;
	public UIStatPanel sorobanStatPanel;
	public UINewStatPanel sorobanNewStatPanel;
	public UIOlympicLadder olympicLadder;
	public UINumpadInput numpadPanel;
	public UIOlympicInput olympicInputPanel;
	public UIKeyboardInput keyboardPanel;
	public UITimerPanel timerPanel;
	/// <summary>
	/// While true, UpdateActiveAll leaves the confirm panel untouched, so an open dialog stays up
	/// across screen switches.
	/// </summary>
	public static bool needConfirmPanel = false;

	/// <summary>
	/// Read from its own singleton on every access rather than serialized here, which lets the
	/// static GoConfirmPanel use it.
	/// </summary>
	public static UIConfirmPanel confirmPanel => Singleton<UIConfirmPanel>.I;
	public UIProfilePanel profilePanel;
	public RectTransform arCallPanel;
	public UIFeedbackPanel feedbackPanel;
	public UIOfflinePanel offlinePanel;
	public UIUpdateSystemWarningPanel updateSystemWarningPanel;
	public UILessonPanel lessonPanel;
	public RectTransform emptyPanel;
	public UIAchievementsPanel achievementsPanel;

	private void Awake()
	{
		// Keeps this controller and its panel references alive across scene loads.
		DontDestroyOnLoad(this);
	}

	public override void Start()
	{
		// The timer panel starts hidden; GoTimerPanel tolerates an unassigned timerPanel.
		GoTimerPanel(false);
	}

	public void QuitApp()
	{
		// Only guest sessions are ended here; for any other user the call does nothing.
		if (Session.I.IsGuest)
		{
			Session.I.Quit();
		}
	}

	public void ResetLanguage()
	{
		GameHelper.ResetTextLanguage();
		// Loads a logo from a language-named folder under Resources, then assigns it to every
		// Image named LogoImage, inactive ones included.
		var sprite = Resources.Load<Sprite>($"2D/{Session.Language}/logo");
		foreach (var image in gameObject.GetComponentsInChildren<Image>(true))
		{
			if (image.name.Equals("LogoImage"))
			{
				image.sprite = sprite;
			}
		}
	}

	public void ChangeLanguage(int lang)
	{
		// lang is cast directly, so it must be a numeric SystemLanguage value.
		Session.ChangeLanguage((SystemLanguage)lang);

		if (buildingConstructPanel.isActiveAndEnabled)
		{
			buildingConstructPanel.OnLanguageChange();
		}
		// The skin selection component sits on the same GameObject as buildingConstructPanel and
		// is checked separately, because either can be active.
		if (buildingConstructPanel.gameObject.GetComponent<UISkinSelectionPanel>().isActiveAndEnabled)
		{
			buildingConstructPanel.gameObject.GetComponent<UISkinSelectionPanel>().OnLanguageChange();
		}
		if (buildingInteriorPanel.isActiveAndEnabled)
		{
			buildingInteriorPanel.OnLanguageChange();
		}

		// Runs after the panels are notified, refreshing shared texts and logos.
		ResetLanguage();
	}

	public void GoGreetings()
	{
		UpdateActiveAll(false);
		greetingsPanel.gameObject.SetActive(true);
	}

	public void GoEmpty()
	{
		UpdateActiveAll(false);
		emptyPanel.gameObject.SetActive(true);
	}

	public void GoLoadingPanel(bool isLoading = true)
	{
		// Toggles only the loading overlay, without hiding other panels.
		loadingPanel.gameObject.SetActive(isLoading);
	}

	public void GoUserTypePanel()
	{
		UpdateActiveAll(false);
		userTypePanel.gameObject.SetActive(true);
	}

	public void GoAuthorizationPanel(bool isActive = true)
	{
		UpdateActiveAll(false);
		authorizationPanel.gameObject.SetActive(isActive);
		// Init runs even when isActive is false.
		authorizationPanel.Init();
	}

	public void GoGameTypePanel(bool activateSelectionPanel = true)
	{
		UpdateActiveAll(false);
		// The profile panel is shown again because UpdateActiveAll just hid it.
		ShowProfilePanel(true);
		Session.I.UpdateMaxTopicIds();
		SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameSelection);
		gameTypePanel.gameObject.SetActive(true);
		gameTypePanel.activitySelectionPanel.SetActive(activateSelectionPanel);
		// The same flag drives both the activity selection and the shop button.
		profilePanel.MakeShopButtonVisible(activateSelectionPanel);
		Singleton<UIPublicPanel>.I.SetVisibleSettingsButton(true);
		Singleton<UIPublicPanel>.I.ToggleSocialButton(true);
	}

	/// <summary>
	/// Does not hide other panels. It keeps the profile panel active with its own elements hidden
	/// and hides game selection; CloseBank restores these.
	/// </summary>
	public void GoBankPanel()
	{
		profilePanel.gameObject.SetActive(true);
		profilePanel.SetUIElementsActive(false);
		gameTypePanel.gameObject.SetActive(false);
		Singleton<UIPublicPanel>.I.SetVisibleSettingsButton(false);
		Singleton<UIPublicPanel>.I.ChangeSocialButtonVisibility(false);
	}

	public void CloseBank()
	{
		profilePanel.gameObject.SetActive(true);
		profilePanel.SetUIElementsActive(true);
		gameTypePanel.gameObject.SetActive(true);
		Singleton<UIPublicPanel>.I.SetVisibleSettingsButton(true);
		Singleton<UIPublicPanel>.I.ToggleSocialButton(true);
	}

	public void GoHomeworkPanel()
	{
		UpdateActiveAll(false);
		ShowProfilePanel(true);
		SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameSelection);
		// The homework submit button is re-enabled on every entry.
		Singleton<HomeworkController>.I.submitButton.enabled = true;
		homeworkPanel.gameObject.SetActive(true);
		// The homework panel is shown on top of the game type panel, so both stay active.
		gameTypePanel.gameObject.SetActive(true);
		Singleton<UIPublicPanel>.I.SetVisibleSettingsButton(false);
		Singleton<UIPublicPanel>.I.ToggleSocialButton(false);
	}

	public void GoMap(AsyncOperation param = null)
	{
		UpdateActiveAll(false);
		ShowProfilePanel(true);
		mapPanel.gameObject.SetActive(true);
	}

	public void GoSchool()
	{
		UpdateActiveAll(false);
		// Without a school panel the call only hides everything.
		if (schoolPanel != null)
		{
			schoolPanel.gameObject.SetActive(true);
			schoolPanel.Init();
		}
	}

	public void GoGuessNumber()
	{
		UpdateActiveAll(false);
		ShowProfilePanel(true);
		// False shows the name on the ES button instead of the main label.
		profilePanel.ToggleUserNameDisplay(false);
		guessNumberPanel.gameObject.SetActive(true);
		guessNumberPanel.Init(numpadPanel);
	}

	public void GoSoroban(bool reset = false)
	{
		UpdateActiveAll(false);
		ShowProfilePanel(true);
		profilePanel.ToggleUserNameDisplay(false);
		sorobanPanel.gameObject.SetActive(true);
		if (reset)
		{
			sorobanPanel.OnReset();
		}
		sorobanPanel.Init();
	}

	public void GoBuildingConstructPanel()
	{
		UpdateActiveAll(false);
		buildingConstructPanel.gameObject.SetActive(true);
	}

	public void GoBuildingInteriorPanel()
	{
		UpdateActiveAll(false);
		buildingInteriorPanel.gameObject.SetActive(true);
	}

	public void GoSorobanGamePanel()
	{
		UpdateActiveAll(false);
		ShowProfilePanel(true);
		// Hides both name labels.
		profilePanel.DisableUserNameDisplay();
		sorobanGamePanel.gameObject.SetActive(true);
	}

	public void GoSorobanMultiply(bool init = true)
	{
		UpdateActiveAll(false);
		ShowProfilePanel(true);
		profilePanel.ToggleUserNameDisplay(false);
		sorobanMultiplyPanel.gameObject.SetActive(true);
		// With init false, the multiply panel is shown without re-initializing it.
		if (init)
		{
			sorobanMultiplyPanel.Init(numpadPanel);
		}
	}

	public UIOlympicPanel GoOlympic()
	{
		UpdateActiveAll(false);
		ShowProfilePanel(true);
		profilePanel.ToggleUserNameDisplay(false);
		olympicGenericPanel.gameObject.SetActive(true);
		return olympicGenericPanel;
	}

	public void GoSorobanStatPanel(bool isActive = true)
	{
		// if sorobansimulator scene is active
		if (SceneManager.GetActiveScene().name == "Soroban")
		{
			sorobanStatPanel.gameObject.SetActive(isActive);
			if (isActive)
			{
				// The olympiad and AR buttons are shown only to students.
				if (Session.I.IsStudent)
				{
					sorobanStatPanel.olympicsBtn.SetActive(true);
					sorobanStatPanel.arBtn.SetActive(true);
				}
				else
				{
					sorobanStatPanel.olympicsBtn.SetActive(false);
					sorobanStatPanel.arBtn.SetActive(false);
				}

				// Init runs only when the panel is being shown.
				sorobanStatPanel.Init();
			}
		}
		else
		{
			GoSorobanShoolStatPanel(isActive);
		}
	}

	private void GoSorobanShoolStatPanel(bool isActive)
	{
		if (lessonPanel != null)
		{
			// The lesson panel is hidden while stats are shown and restored when they close.
			lessonPanel.gameObject.SetActive(!isActive);
		}
		if (isActive)
		{
			sorobanSchoolStatPanel.gameObject.SetActive(isActive);
			sorobanSchoolStatPanel.leanAnimZoomIn.BeginTransitions();
			// Init is deferred by 0.1 seconds, after the zoom-in transition has begun.
			this.Invoke(() =>
			{
				sorobanSchoolStatPanel.Init();
			}, 0.1f);
		}
		else
		{
			// On close only the zoom-out transition starts; this method does not deactivate the
			// GameObject.
			sorobanSchoolStatPanel.leanAnimZoomOut.BeginTransitions();
		}
	}

	public void GoSorobanNewStatPanel(bool isActive, School.Mode mode = School.Mode.Default, System.Collections.Generic.List<StatItem> byDates = null)
	{
		sorobanNewStatPanel.gameObject.SetActive(isActive);
		if (Session.I.IsStudent)
		{
			sorobanNewStatPanel.olympicsBtn.SetActive(true);
			sorobanNewStatPanel.arBtn.SetActive(true);
		}
		else
		{
			sorobanNewStatPanel.olympicsBtn.SetActive(false);
			sorobanNewStatPanel.arBtn.SetActive(false);
		}
		// Init runs whether the panel is being shown or hidden.
		sorobanNewStatPanel.Init(mode, byDates);
	}

	public void GoSorobanNewStatPanel(bool isActive, DateTime day, System.Collections.Generic.List<Api.Types.Statistic> simulatorStat, System.Collections.Generic.List<Api.Types.Statistic> homeworkStat)
	{
		sorobanNewStatPanel.gameObject.SetActive(isActive);
		if (Session.I.IsStudent)
		{
			sorobanNewStatPanel.olympicsBtn.SetActive(true);
			sorobanNewStatPanel.arBtn.SetActive(true);
		}
		else
		{
			sorobanNewStatPanel.olympicsBtn.SetActive(false);
			sorobanNewStatPanel.arBtn.SetActive(false);
		}
		// This overload always uses Default mode and passes a single day with separate simulator
		// and homework statistics.
		sorobanNewStatPanel.Init(School.Mode.Default, day, simulatorStat, homeworkStat);
	}

	public void GoTimerPanel(bool isActive)
	{
		if (timerPanel != null)
		{
			timerPanel.gameObject.SetActive(isActive);
			if (isActive)
			{
				// The flag given to Init comes from Session.HomeworkType == Auto under the old
				// API, and from NewRoomController.mode == Homework otherwise.
				if (Session.IsOldApi)
				{
					timerPanel.Init(Session.I.HomeworkType == HomeworkType.Auto);
				}
				else
				{
					timerPanel.Init(School.NewRoomController.mode == School.Mode.Homework);
				}
			}
		}
	}

	public static void GoConfirmPanel(Action yes, Action no, string text = "", string yesButtonText = "")
	{
		// Returns silently when no confirm panel exists. The text arguments default to empty.
		if (confirmPanel == null)
			return;
		confirmPanel.SetActive(true);
		confirmPanel.Init(yes, no, text, yesButtonText);
	}

	public void GoOfflinePanel(bool isActive)
	{
		offlinePanel.GoOfflinePanel(isActive);
	}

	public void GoUpdateSystemWarningPanel(bool isActive)
	{
		updateSystemWarningPanel.gameObject.SetActive(isActive);
	}
	
	public void GoLessonPanel()
	{
		DebugEx.Log(nameof(GoLessonPanel));
		lessonPanel.gameObject.SetActive(true);
		// Also registers lessonPanel as the UILessonPanel singleton instance.
		Singleton<UILessonPanel>.SetInstance(lessonPanel);
	}

	public void FeedbackToggle(bool isActive = true)
	{
		feedbackPanel.gameObject.SetActive(isActive);
		// Init runs even when hiding.
		feedbackPanel.Init();
	}

	public void ShowARPanel(bool isActive)
	{
		// Shown only when requested, for a non-guest, with AR city enabled and on the new API; for
		// example, UpdateActiveAll(true) for a guest keeps it hidden.
		var show = isActive && !Session.I.IsGuest && Session.I.ArCityEnable && Session.IsNewApi;
		if (arCallPanel != null)
		{
			arCallPanel.gameObject.SetActive(show);
		}
	}

	public void ShowAchievementsPanel(bool isActive = true)
	{
		if (isActive)
		{
			// Activation goes through Show, while deactivation only disables the GameObject.
			achievementsPanel.Show();
		}
		else
		{
			achievementsPanel.gameObject.SetActive(isActive);
		}
	}

	public void ShowProfilePanel(bool isActive)
	{
		profilePanel.gameObject.SetActive(isActive);
	}

	public void ShowTutorialPanel(bool isActive)
	{
		tutorialPanel.gameObject.SetActive(isActive);
	}

	public void ShowChatPanel(bool isActive)
	{
		chatPanel.gameObject.SetActive(isActive);
	}

	public void UpdateActiveAll(bool isActive)
	{
		// The greetings, user type, authorization, empty and profile panels are not null-checked
		// and must be assigned; all others may be missing.
		greetingsPanel.gameObject.SetActive(isActive);
		userTypePanel.gameObject.SetActive(isActive);
		authorizationPanel.gameObject.SetActive(isActive);
		if (gameTypePanel != null)
		{
			gameTypePanel.gameObject.SetActive(isActive);
		}
		if (homeworkPanel != null)
		{
			homeworkPanel.gameObject.SetActive(isActive);
		}
		if (mapPanel != null)
		{
			mapPanel.gameObject.SetActive(isActive);
		}
		if (schoolPanel != null)
		{
			schoolPanel.gameObject.SetActive(isActive);
		}
		if (guessNumberPanel != null)
		{
			guessNumberPanel.gameObject.SetActive(isActive);
		}
		if (loadingPanel != null)
		{
			// The loading overlay is included, so every Go method that hides all panels also
			// clears it.
			loadingPanel.gameObject.SetActive(isActive);
		}
		if (sorobanPanel != null)
		{
			sorobanPanel.gameObject.SetActive(isActive);
		}
		if (sorobanGamePanel != null)
		{
			sorobanGamePanel.gameObject.SetActive(isActive);
		}
		if (sorobanMultiplyPanel != null)
		{
			sorobanMultiplyPanel.gameObject.SetActive(isActive);
		}
		if (olympicGenericPanel != null)
		{
			olympicGenericPanel.gameObject.SetActive(isActive);
		}
		if (buildingConstructPanel != null)
		{
			buildingConstructPanel.gameObject.SetActive(isActive);
		}
		if (buildingInteriorPanel != null)
		{
			buildingInteriorPanel.gameObject.SetActive(isActive);
		}
		if (sorobanStatPanel != null)
		{
			sorobanStatPanel.gameObject.SetActive(isActive);
		}
		if (sorobanSchoolStatPanel != null)
		{
			sorobanSchoolStatPanel.gameObject.SetActive(isActive);
		}
		if (sorobanNewStatPanel != null)
		{
			sorobanNewStatPanel.gameObject.SetActive(isActive);
		}
		if (olympicLadder != null)
		{
			olympicLadder.gameObject.SetActive(isActive);
		}
		if(feedbackPanel != null)
		{
			feedbackPanel.gameObject.SetActive(isActive);
		}
		if (numpadPanel != null)
		{
			numpadPanel.gameObject.SetActive(isActive);
		}
		if (olympicInputPanel != null)
		{
			olympicInputPanel.gameObject.SetActive(isActive);
		}
		if (keyboardPanel != null)
		{
			keyboardPanel.gameObject.SetActive(isActive);
		}
		if (offlinePanel != null)
		{
			offlinePanel.gameObject.SetActive(isActive);
		}

		// The lesson panel is toggled only while CanActivePanel is true.
		if (lessonPanel != null && lessonPanel.CanActivePanel)
		{
			lessonPanel.gameObject.SetActive(isActive);
		}
		
		// Once the tutorial has been shown, its panel is left as it is.
		if (tutorialPanel != null && !tutorialPanel.tutorialShown)
		{
			tutorialPanel.gameObject.SetActive(isActive);
		}
		if (chatPanel != null)
		{
			chatPanel.gameObject.SetActive(isActive);
		}
		if (!needConfirmPanel && confirmPanel != null)
		{
			confirmPanel.gameObject.SetActive(isActive);
		}
		emptyPanel.gameObject.SetActive(isActive);
		// The empty panel's Image is disabled on every call, so GoEmpty shows it without that
		// background.
		emptyPanel.GetComponent<Image>().enabled = false;
		ShowAchievementsPanel(isActive);

		ShowARPanel(isActive);
		// The profile panel is set last, so Go methods must show it again afterwards.
		ShowProfilePanel(isActive);
	}
}
