/*
 * Drives the homework flow for both the new and the old server API. It loads the homework assigned
 * to the player, picks which one is current, shows it on the manual or auto panel, and starts the
 * matching soroban game when the player submits. Loading is asynchronous and callback-driven: Init
 * or InitManual starts a request chain, and the callbacks fill homeworks, old_homeworks or
 * autoHomeworkMap and set doneLoading, which OnSubmit checks before starting anything.
 * currentHomework indexes whichever array the active API uses, and cancelLoad lets QuitHomework
 * make a callback still in flight do nothing.
 */
using Api;
using DG.Tweening;
using JetBrains.Annotations;
using School;
using Saves;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Random = UnityEngine.Random;

public class HomeworkController : Singleton<HomeworkController>
{
	public YesNoChoice AnotherHWStatus { get; set; }
	public bool IsCurrentHomeworkMandatory { get; private set; }
	public Button submitButton;

	[SerializeField] private UIHomework manualHomeworkPanel;
	[SerializeField] public UIAutoHomework autoHomeworkPanel;
	[SerializeField] private Sprite[] calculateTypes;
	[NonSerialized] public GameSettings gameSettings;

	private AutoHomeworkMap autoHomeworkMap;
	private AutoHomeworkResponse autoHomework;
	/// <summary>
	/// Set id of the map entry chosen in AutoHomeworkMapLoaded; AutoHomeworkLoaded later records it
	/// in the session as the homework id for the loaded game type.
	/// </summary>
	private string setId = string.Empty;
	/// <summary>
	/// True when the auto homework was requested fresh by WaitNextHomeworkSubmit, which makes
	/// AutoHomeworkLoaded show the loaded popup; continuing with a held map in InitAuto clears it.
	/// </summary>
	private bool isNewHomework = true;
	private ICallback callbackObj;

	private Api.Types.Homework[] homeworks;
	
	/// <summary>
	/// Number of old-API manual requests answered so far; CheckManualHomeworkLoad treats four as
	/// complete, one for each request sent in InitManual.
	/// </summary>
	private int loadingCounter;
	private bool noHomework;
	/// <summary>
	/// Index into homeworks on the new API, or into old_homeworks on the old API.
	/// </summary>
	private int currentHomework;
	/// <summary>
	/// Gates OnSubmit: submitting does nothing until loading has finished or a homework is already
	/// set in the session.
	/// </summary>
	private bool doneLoading;
	/// <summary>
	/// Old-API manual homework, first held in five slots indexed by the integer of each response's
	/// game type, then compacted by CheckManualHomeworkLoad to those sharing the earliest date.
	/// </summary>
	private ManualHomeworkResponse[] old_homeworks;
	private Api.CycleInfo _currentCyclesInfo;
	/// <summary>
	/// Set by QuitHomework so a pending OnHomeworkLoaded returns without touching the UI; cleared
	/// again when UpdateNewHomework starts a new load.
	/// </summary>
	private bool cancelLoad;

	public Sprite[] CalculateTypesSprites
	{
		get { return calculateTypes;  }
	}

	public int LastCyclesCount { get; set; }

	/// <summary>
	/// With init false nothing is requested on the new API, while on the old API the held data is
	/// shown again instead of requested. Graduates never load homework here, and teachers skip it
	/// on the new API.
	/// </summary>
	public void Init(bool init)
	{
		gameSettings = DisplayController.I.gameSettings;
		submitButton.enabled = true;
		
		if (Session.IsNewApi)
		{
			if (init==true && !Session.I.IsTeacher && !Session.I.IsGraduate)
			{
				UpdateNewHomework();
			}
		}
		
		else if (!Session.I.IsGraduate)
		{
			if (Session.I.HomeworkType == HomeworkType.Manual)
			{
				InitManual(init);
			}
			else if (Session.I.HomeworkType == HomeworkType.Auto)
			{
				InitAuto(init);
			}
		}
	}

	void UpdateNewHomework()
	{
		// Cleared before requesting so an earlier QuitHomework does not discard this load; cycle
		// info is fetched and stored first, and only then is the homework list requested.
		cancelLoad = false;
		Api.HomeworkApi.GetCycleInfo(info =>
		{
			_currentCyclesInfo = info;
			Api.HomeworkApi.Get(CheckSaved);
		});
		
	}

	/// <summary>
	/// Merges the locally saved homework into the server list before passing it on. If the saved id
	/// is in the list, that entry gets order -1 so the sort in OnHomeworkLoaded places it ahead of
	/// higher orders. If not, the server is asked whether the id still exists; only then is the
	/// cached JSON added with order -1, along with the saved day timer. An empty or null list skips
	/// the merge.
	/// </summary>
	private void CheckSaved([CanBeNull] List<Api.Types.Homework> response)
	{
		SaveManager.InitSaveFile();
		var last_homework_id = (int) SaveManager.currentSave?.last_homework_id;
		if (last_homework_id > 0 && SaveManager.currentSave?.last_homework_json != null)
		{
			if (response?.Count > 0)
			{
				Api.Types.Homework found = response.FirstOrDefault(x => x.id == SaveManager.currentSave!.last_homework_id);
				if (found == null)
				{
					DebugEx.Log(string.Format("Check saved homework {0}", last_homework_id));
					Api.HomeworkApi.CheckHomeworkExits(last_homework_id, result =>
					{
						Api.Types.Homework cacheHomework = null;
						// A cache that fails to deserialize is logged and leaves cacheHomework
						// null, so the not-found branch runs.
						try
						{
							cacheHomework =
								SaveManager.currentSave!.last_homework_json.ToObject<Api.Types.Homework>();
							cacheHomework._json = SaveManager.currentSave!.last_homework_json;
						}
						catch (Exception e)
						{
							DebugEx.LogException(e);
						}

						if (result != null && result.id == last_homework_id && cacheHomework != null)
						{
							DebugEx.Log(string.Format("Saved homework found: {0}", last_homework_id));
							cacheHomework.order = -1;
							// Adds to the list captured from the outer call, so OnHomeworkLoaded
							// sees the server entries plus the cached one.
							response.Add(cacheHomework);
							OnHomeworkLoaded(response, SaveManager.currentSave.last_homework_all_timer);
						}
						else
						{
							DebugEx.Log(string.Format("Saved homework not found: {0}", last_homework_id));
							OnHomeworkLoaded(response);
						}
					});
				}
				else
				{
					DebugEx.Log(string.Format("Found saved homework: {0}", last_homework_id));
					found.order = -1;
					OnHomeworkLoaded(response);
				}
			}
			else
			{
				DebugEx.Log("No saved homework:");
				OnHomeworkLoaded(response);
			}
		}
		else
		{
			DebugEx.Log("No saved homework:");
			OnHomeworkLoaded(response);
		}
	}
	
	[Obsolete]
	private void OnHomeworkLoaded(List<Api.Types.Homework> response, float day_playtime = 0)
	{
		// !this is true once the Unity object is destroyed, so a late callback after the scene
		// changed does nothing.
		if (!this || cancelLoad)
			return;

		if (Api.HomeworkApi.NoTutorial)
		{
			Singleton<PopupController>.I.Show(Session.GetLanguageString("NoTutorial"), 5);
			Api.HomeworkApi.NoTutorial = false;
		}

		var finishedMessage = autoHomeworkPanel.finishedMessage;
		// When the server reports all homework or the whole day done, the finished message is
		// shown instead of a homework. The flags are reset so the message appears once per report.
		if (Api.HomeworkApi.CompletedAllHomework || Api.HomeworkApi.CompleteDay)
		{
			Singleton<UIPrimeController>.I.GoHomeworkPanel();
			finishedMessage.gameObject.SetActive(true);
			finishedMessage.text = Api.HomeworkApi.CompletedAllHomework ? Session.GetLanguageString("cycles_done_this_day") : Session.GetLanguageString("auto_homework_done");
			autoHomeworkPanel.cyclesTxt.text = "";
			Api.HomeworkApi.CompletedAllHomework = false;
			Api.HomeworkApi.CompleteDay = false;
			response = null;
			autoHomeworkPanel.gameObject.SetActive(true);
			manualHomeworkPanel.gameObject.SetActive(true);
			SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameSelection);
			ShowChestWarning();
			return;
		}
		else
		{
			finishedMessage.gameObject.SetActive(false);
		}


		doneLoading = true;
		// Assigned before the count check, so an empty list leaves an empty array and null leaves
		// null; OnSubmit on the new API treats both as nothing to do and quits.
		homeworks = response?.ToArray();
		if (response?.Count > 0)
		{
			// Sorted ascending by order, so an entry set to -1 in CheckSaved becomes homeworks[0]
			// and thus the current homework.
			homeworks = response.OrderBy(homework => homework.order).ToArray();
			Api.HomeworkApi.currentHomework = homeworks[0];

			// A zero day_playtime means no saved timer came in, so the day's total is rebuilt.
			// Index 0 is skipped, and each later homework with the same date string as the current
			// one adds its playtime. For example, a current homework dated D with others of D
			// (30), D (45) and E (20) gives 75.
			if (day_playtime == 0f)
			{
				// collecting homework playtime of the same day
				Api.HomeworkApi.AllHomeworkPlaytime = 0;
				for (var i = 1; i < homeworks.Length; i++)
				{
					var homework = homeworks[i];
					if (Api.HomeworkApi.currentHomework.GetDateString() == homework.GetDateString())
						Api.HomeworkApi.AllHomeworkPlaytime += homework.playtime;
				}
			}
			else
			{
				// The cast truncates the saved timer toward zero, so 12.9 becomes 12.
				Api.HomeworkApi.AllHomeworkPlaytime = (int) day_playtime;
			}

			Session.I.HomeworkType = HomeworkType.Manual;
			Session.I.IsHomeworkSet = true;
            SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameSelection);
			autoHomeworkPanel.gameObject.SetActive(true);
			manualHomeworkPanel.gameObject.SetActive(true);
            manualHomeworkPanel.UpdateNewHomework(false, Api.HomeworkApi.currentHomework);
		}
		else
		{
			// With nothing to do, arriving from the homework button shows the empty panel; any
			// other arrival quits homework entirely.
			if (GameSelection.PressHomeworkButton)
			{
				GameSelection.PressHomeworkButton = false;
				manualHomeworkPanel.UpdateNewHomework(true);
			}
			else
			{
				QuitHomework();
			}
		
			Session.I.IsHomeworkSet = false;
			Session.I.HomeworkType = HomeworkType.None;
		}
	}
	
	public static void ShowChestWarning()
	{
		// Buttons and actions pair by position. The first takes the player to building
		// construction, leaving the standard-games or homework panel first if one is open; the
		// second only closes the popup.
		Singleton<PopupController>.I.Show(Session.GetLanguageString("ChestWarning"), 10f
		, PopupType.Buttons, null
		, new[]
		{
			Session.GetLanguageString("TakeButtonText")
			, Session.GetLanguageString("LaterButtonText")
		}, new Action[]
		{
			() =>
			{
				Singleton<PopupController>.I.SkipMessage();
				if (Singleton<GameSelection>.I.IsStandardGamesPanelOrHWPanelActive)
				{
					Singleton<UIPrimeController>.I.gameTypePanel.OnQuit();
					Singleton<GameSelection>.I.GoStandardGames();
				}

				Singleton<UIPrimeController>.I.GoBuildingConstructPanel();
			}
			, () =>
			{
				Singleton<PopupController>.I.SkipMessage();
			}
		});
	}

	/// <summary>
	/// Setting cancelLoad first makes any homework load still in flight return without effect when
	/// it arrives.
	/// </summary>
	public void QuitHomework()
	{
		cancelLoad = true;
		Session.I.ClearAutoHomework();
		Session.I.ClearHomeworkIds();
		ResetHomework();
		Singleton<GameSelection>.I.HidePanels();
	}

	public void OnSubmit()
	{
		if (this == null) // something wrong with older versions, example when player submit on homework then press home button during task channeling
			return;

		if (Session.IsNewApi)
		{
			// something wrong with older versions, example when player submit on homework then press home button during task channeling
			if (homeworks == null || homeworks.Length == 0)
			{
				QuitHomework();
				return;
			}
		}

		if (!doneLoading && !Session.I.IsHomeworkSet)
			return;

		// On the old API, a finished message other than the cycles-done-for-the-day text ends
		// homework and opens the homework statistics panel instead of starting a game.
		var input = Singleton<UIPrimeController>.I.keyboardPanel;
		if (autoHomeworkPanel.finishedMessage.gameObject.activeSelf && Session.IsOldApi
			&& autoHomeworkPanel.finishedMessage.text !=
			Session.GetLanguageString("cycles_done_this_day"))
		{
			QuitHomework();
			Singleton<UIPrimeController>.I.GoSorobanNewStatPanel(true, Mode.Homework);
			autoHomeworkPanel.finishedMessage.gameObject.SetActive(false);
			return;
		}

		if (Session.I.HomeworkType == HomeworkType.Manual)
		{
			OnManualSubmit(input);
		}
		else if (Session.I.HomeworkType == HomeworkType.Auto)
		{
			OnAutoSubmit(input);
		}
	}

	public void FinishAutoHomework()
	{
		SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameSelection);
		submitButton.enabled = true;
		autoHomeworkPanel.FinishHomework();
	}

	/// <summary>
	/// Time and factor are forwarded only when the held auto homework has game_type 4. For anything
	/// else, including no auto homework loaded, the call relies on the defaults for those
	/// arguments.
	/// </summary>
	public void RegisterResult(GameType gameType, ICallback callbackObj, int correctAnswer, int inputAnswer, int time = 0, int factor = 0)
	{
		if (autoHomework != null && autoHomework.game_type == 4)
			Session.I.RequestWriteAutoHWResult(gameType, callbackObj, correctAnswer, inputAnswer, time, factor);
		else
			Session.I.RequestWriteAutoHWResult(gameType, callbackObj, correctAnswer, inputAnswer); 
	}

	/// <summary>
	/// When the current old-API homework has am above 1, the next set of the same game type is
	/// requested and replaces the current slot in NextManualHomeworkSet. Otherwise the index
	/// advances, and past the last entry all manual homework is requested again through
	/// InitManual(true).
	/// </summary>
	public void ContinueManualHomework()
	{
		if (old_homeworks[currentHomework].am > 1)
		{
			Singleton<UIPrimeController>.I.GoLoadingPanel(true);
			Session.I.RequestManualHomework(NextManualHomeworkSet, gameSettings.GameType);
		}
		else
		{
			currentHomework++;
			if (currentHomework >= old_homeworks.Length)
				InitManual(true);

			Singleton<GameSelection>.I.GoHomework(false);
		}
	}

	private void ResetHomework()
	{
		autoHomeworkMap = null;
	}

	/// <summary>
	/// A held map sets AnotherHWStatus to Background, which keeps WaitNextHomeworkSubmit idle until
	/// other code changes that status. Without a map the status is No, and the coroutine requests a
	/// fresh map at once. With init false, the held map is replayed through AutoHomeworkMapLoaded
	/// and the panel continues.
	/// </summary>
	private void InitAuto(bool init)
	{
		doneLoading = false;

		manualHomeworkPanel.gameObject.SetActive(false);
		autoHomeworkPanel.gameObject.SetActive(true);

		bool wasNewHomework = autoHomeworkMap != null;
		AnotherHWStatus = wasNewHomework ? YesNoChoice.Background : YesNoChoice.No;
		Singleton<UIPrimeController>.I.GoHomeworkPanel();
		if (init)
			autoHomeworkPanel.Init(wasNewHomework);
		else
		{
			isNewHomework = false;
			AutoHomeworkMapLoaded(autoHomeworkMap);
			autoHomeworkPanel.ContinueHomework();
		}

		StartCoroutine(WaitNextHomeworkSubmit());
	}

	private void InitManual(bool init)
	{
		// A fresh load is not done until its callbacks arrive, while showing held data again
		// counts as done at once.
		doneLoading = !init;
		autoHomeworkPanel.gameObject.SetActive(false);
		manualHomeworkPanel.gameObject.SetActive(true);

		if (init)
		{

			if (Session.IsNewApi)
			{
				manualHomeworkPanel.Init();
				loadingCounter = 0;
				currentHomework = 0;
				Singleton<UIPrimeController>.I.GoLoadingPanel(true);
				UpdateNewHomework();

			}
			else
			{
				// Four requests fill five slots indexed by the integer of each response's game
				// type, and each callback bumps loadingCounter. The counter must be zeroed before
				// the requests go out.
				old_homeworks = new ManualHomeworkResponse[5];
				loadingCounter = 0;
				currentHomework = 0;
				Singleton<UIPrimeController>.I.GoLoadingPanel(true);
				TableManager.I.Clear();
				Session.I.RequestManualHomework(ManualHomeworkLoaded, GameType.Multiply);
				Session.I.RequestManualHomework(ManualHomeworkLoaded, GameType.PlusMinus);
				Session.I.RequestManualHomework(ManualHomeworkLoaded, GameType.Plus);
				Session.I.RequestManualHomework(ManualHomeworkLoaded, GameType.Minus);
			}

		}
		else
		{
			if (Session.IsNewApi)
			{
				// Past the end of the list the panel shows its no-homework state.
				if (currentHomework >= homeworks.Length)
				{
					noHomework = true;
					manualHomeworkPanel.UpdateNewHomework(true);
				}
				else
				{
					manualHomeworkPanel.UpdateNewHomework(false, homeworks[currentHomework]);
				}
			}
			else
			{
				if (currentHomework >= old_homeworks.Length)
				{
					noHomework = true;
					manualHomeworkPanel.UpdateHomework(true);
				}
				else
				{
					manualHomeworkPanel.UpdateHomework(false, old_homeworks[currentHomework]);
				}
			}
		}
	}

	private void OnManualSubmit(INumpadInput input)
	{
		if (input == null)
			return;

		// On the new API the game is not started here: popups and overlays are cleared, and
		// NewRoomController takes over in Homework mode.
		if (Session.IsNewApi)
		{
			Singleton<PopupController>.I.SkipAll();
			Singleton<UIPrimeController>.I.profilePanel.DisableUserNameDisplay();
			Singleton<UIPrimeController>.I.gameTypePanel?.gameObject.SetActive(false);
			
			NewRoomController.mode = Mode.Homework;
			Singleton<NewRoomController>.I.Init();

			// The submit button stays disabled until Init or FinishAutoHomework enables it again.
			submitButton.enabled = false;

			
			return;

		}

		else
		{
			submitButton.enabled = false;

			if (noHomework)
			{
				Session.I.ClearHomeworkIds();
				Singleton<GameSelection>.I.HidePanels();
				return;
			}

			var homework = old_homeworks[currentHomework];

			// The settings are preset from the homework before OnStartGame so the game starts with
			// the homework's parameters.
			gameSettings.GameType = homework.gameType;
			Singleton<GameTypeIndicator>.I.PlaceIndicator(homework.gameType);

			var ui = Singleton<UIPrimeController>.I;
			switch (homework.gameType)
			{
				default: return;

				case GameType.Multiply:
					ui.GoSorobanMultiply(true);
					gameSettings.PresetGame(homework);
					ui.sorobanMultiplyPanel.OnStartGame(GameType.Multiply, new MultiplyManualHomeworkGame(), input);
					break;

				case GameType.PlusMinus:
				case GameType.Plus:
				case GameType.Minus:
				case GameType.Ded:
					ui.GoSoroban();
					gameSettings.PresetGame(homework);
					ui.sorobanPanel.OnStartGame(homework.gameType, new SorobanManualHomeworkGame(), input);
					break;
			}
		}
	}

	private void OnAutoSubmit(INumpadInput input)
	{
		submitButton.enabled = false;

		// The cast truncates, so any timer value below 1 counts as run out and the auto homework
		// is dropped.
		if ((int) Session.I.AutoHWTimer <= 0)
		{
			ResetHomework();
			Session.I.ClearAutoHomework();
			Singleton<GameSelection>.I.HidePanels();
			return;
		}

		if (autoHomework != null)
		{
			var gameType = (GameType) autoHomework.game_type;
			gameSettings.GameType = gameType;
			// The auto response is reshaped into a manual one so PresetGame can take it.
			var homework = CreateHomeworkResponse(autoHomework);

			Singleton<UIPrimeController>.I.profilePanel.DisableUserNameDisplay();
			var ui = Singleton<UIPrimeController>.I;
			ui.GoTimerPanel(true);
			Singleton<GameTypeIndicator>.I.PlaceIndicator(gameSettings.GameType);
			switch (gameType)
			{
				case GameType.PlusMinus:
				case GameType.Plus:
				case GameType.Minus:
					ui.GoSoroban();
					gameSettings.PresetGame(homework);
					ui.sorobanPanel.OnStartGame(gameType, new SorobanAutoHomeworkGame(), input);
					break;

				case GameType.Multiply:
					ui.GoSorobanMultiply(true);
					gameSettings.PresetGame(homework);
					
					var game = new MultiplyAutoHomeworkGame();
					ui.sorobanMultiplyPanel.OnStartGame(GameType.Multiply, game, input);
					break;
			}
		}
	}

	/// <summary>
	/// A null response still counts toward the four, so a failed request does not stall loading. A
	/// blocked response logs out and returns before counting.
	/// </summary>
	private void ManualHomeworkLoaded(ManualHomeworkResponse homework)
	{
		if (homework != null)
		{
			if (homework.blocked == 1)
			{
				Session.I.LogOut(null, true);
				return;
			}

			old_homeworks[(int) homework.gameType] = homework;
		}

		loadingCounter++;
		CheckManualHomeworkLoad();
	}

	private void CheckManualHomeworkLoad()
	{
		var complete = loadingCounter == 4;
		Singleton<UIPrimeController>.I.GoLoadingPanel(!complete);
		if (!complete) return;

		doneLoading = true;
		noHomework = false;

		// Only homework with the earliest date is offered. The first loop keeps the smallest date,
		// so dates of the 3rd, 1st and 2nd end on the 1st. The second loop keeps every homework on
		// that date, so ties all stay, in list order with Multiply first.
		var dateContentionList = new List<KeyValuePair<GameType, DateTime>>();

		if (old_homeworks[4] != null)
			dateContentionList.Add(new KeyValuePair<GameType, DateTime>(GameType.Multiply,
				DateTime.Parse(old_homeworks[(int) GameType.Multiply].date)));
		if (old_homeworks[0] != null)
			dateContentionList.Add(new KeyValuePair<GameType, DateTime>(GameType.PlusMinus,
				DateTime.Parse(old_homeworks[(int) GameType.PlusMinus].date)));
		if (old_homeworks[1] != null)
			dateContentionList.Add(new KeyValuePair<GameType, DateTime>(GameType.Plus,
				DateTime.Parse(old_homeworks[(int) GameType.Plus].date)));
		if (old_homeworks[2] != null)
			dateContentionList.Add(new KeyValuePair<GameType, DateTime>(GameType.Minus,
				DateTime.Parse(old_homeworks[(int) GameType.Minus].date)));

		if (dateContentionList.Count == 0)
		{
			noHomework = true;
			manualHomeworkPanel.UpdateHomework(this.noHomework);

			Session.I.IsHomeworkSet = false;
			IsCurrentHomeworkMandatory = false;
		}
		else
		{
			var suitableDate = DateTime.MinValue;
			for (var i = 0; i < dateContentionList.Count; i++)
			{
				if (suitableDate != DateTime.MinValue && dateContentionList[i].Value >= suitableDate)
					continue;
				suitableDate = dateContentionList[i].Value;
			}

			var suitableHomeworks = new List<ManualHomeworkResponse>();
			for (var i = 0; i < dateContentionList.Count; i++)
				if (dateContentionList[i].Value == suitableDate)
					suitableHomeworks.Add(old_homeworks[(int) dateContentionList[i].Key]);
			old_homeworks = suitableHomeworks.ToArray();

			// Each kept homework registers its id in the session under its game type.
			for (var i = 0; i < old_homeworks.Length; i++)
				Session.I.SetHomeworkId(old_homeworks[i].gameType, old_homeworks[i].id);
			Session.I.IsHomeworkSet = !noHomework;
			manualHomeworkPanel.UpdateHomework(noHomework, old_homeworks[currentHomework]);

			// Homework dated now or earlier is mandatory; a later date is not.
			IsCurrentHomeworkMandatory =
				DateTime.Parse(old_homeworks[currentHomework].date) <= DateTime.Now;
		}
	}

	/// <summary>
	/// Checks once per frame until AnotherHWStatus leaves Background, then requests the map as a
	/// new homework.
	/// </summary>
	private IEnumerator WaitNextHomeworkSubmit()
	{
		while (AnotherHWStatus == YesNoChoice.Background)
			yield return new WaitForEndOfFrame();

		isNewHomework = true;
		Session.I.RequestAutoHomeworkMap(AutoHomeworkMapLoaded);
	}

	/// <summary>
	/// Picks the first map entry whose inclusive min..max range holds the current timer truncated
	/// to int, and requests that set. With a timer of 125 and entries 0..60 and 61..180, the second
	/// is chosen. If no entry matches, nothing is requested and doneLoading stays as it was. A null
	/// map shows the alternative response, if any, and marks loading done.
	/// </summary>
	private void AutoHomeworkMapLoaded(AutoHomeworkMap homeworkMap, AutoHWMapAltResponse altResponse = null)
	{
		autoHomeworkMap = homeworkMap;
		if (autoHomeworkMap != null)
		{
			LastCyclesCount = homeworkMap.AllCyclesCount;

			autoHomeworkPanel.AutoHomeworkMapLoaded(true, autoHomeworkMap.cycles_done);
			if (autoHomeworkMap.blocked == 1)
			{
				Session.I.LogOut(null, true);
				return;
			}

			for (var i = 0; i < autoHomeworkMap.map.Length; i++)
			{
				var timer = (int) Session.I.AutoHWTimer;
				var min = autoHomeworkMap.map[i].min;
				var max = autoHomeworkMap.map[i].max;

				if (timer >= min && timer <= max)
				{
					setId = autoHomeworkMap.map[i].set_id;
					Session.I.RequestAutoHomework(AutoHomeworkLoaded, autoHomeworkMap.map[i].set_id,
						autoHomeworkMap.map[i].brief_index);
					return;
				}
			}
		}
		else
		{
			if (altResponse != null)
			{
				LastCyclesCount = altResponse.AllCyclesCount;
			}
			doneLoading = true;
			autoHomeworkPanel.AutoHomeworkMapLoaded(false, string.Empty, altResponse);
		}
	}

	/// <summary>
	/// doneLoading is set even when the response leads to logout.
	/// </summary>
	private void AutoHomeworkLoaded(AutoHomeworkResponse homework)
	{
		doneLoading = true;
		autoHomework = homework;
		if (autoHomework == null || autoHomework.blocked == 1)
		{
			Session.I.LogOut(null, true);
			return;
		}

		gameSettings.GameType = (GameType) autoHomework.game_type;
		Session.I.SetHomeworkId((GameType) autoHomework.game_type, setId);
		if (isNewHomework)
			Singleton<PopupController>.I.Show(Session.GetLanguageString("HomeworkLoadedText"), 1.5f);

		Session.I.IsHomeworkSet = true;
		autoHomeworkPanel.AutoHomeworkLoaded(autoHomework);
	}

	private void NextManualHomeworkSet(ManualHomeworkResponse homework)
	{
		Singleton<UIPrimeController>.I.GoLoadingPanel(false);

		if (homework == null)
		{
			Singleton<GameSelection>.I.HidePanels();
			return;
		}

		old_homeworks[currentHomework] = homework;
		Singleton<GameSelection>.I.GoHomework(false);
	}

	/// <summary>
	/// Fields the auto response lacks get fixed values: one game, am of 1, no repeat, and an empty
	/// date and id.
	/// </summary>
	private ManualHomeworkResponse CreateHomeworkResponse(AutoHomeworkResponse autoHomeworkResp)
	{
		ManualHomeworkResponse response = new ManualHomeworkResponse
		{
			actions = autoHomeworkResp.actions,
			am = 1,
			calculate = autoHomeworkResp.calculate,
			date = string.Empty,
			digits = autoHomeworkResp.digits,
			gameType = (GameType)autoHomeworkResp.game_type,
			game_count = 1,
			id = string.Empty,
			opnum = autoHomeworkResp.opnum,
			optype = autoHomeworkResp.optype,
			repeat = 0,
			game_time = autoHomeworkResp.game_time,
			show_time = autoHomeworkResp.show_time,
			speed = autoHomeworkResp.speed,
			topic = autoHomeworkResp.topic
		};
		return response;
	}

	public CycleInfo GetCurrentCycles()
	{
		return _currentCyclesInfo;
	}

	private void Awake()
	{
		SetInstance(this);
	}
}
