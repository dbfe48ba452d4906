/*
 * A clickable game tile in the selection menu that launches its configured GameType. Clicked
 * filters focus events down to this tile and blocks unavailable tiles with a localized popup.
 * Otherwise it runs SelectGame, which resets game settings, records the type on the NewDataStat
 * component, switches the UI and raises GameChosenEvent with the starter, game class and input
 * panel. The static SelectGame helpers start a game by type without a click.
 */
using DG.Tweening;
using UnityEngine;

public class GameSelectionItem : Clickable
{
	[SerializeField] private GameType type;
	[SerializeField] private MonoBehaviour gameManager;
	private GameSettings gameSettings;

	private Vector3 defaultPosition;
	private Quaternion defaultRotation;

	public NewDataStat _newStat;
    
	public static event System.Action	<IGameStarter, GameType, System.Type, INumpadInput> GameChosenEvent;   
    public static event System.Action clickedCallback;

    private bool available = true;

    public void SetAvailability(bool available)
    {
	    this.available = available;
    }

    protected override void Clicked(Component[] components)
	{
		// The tile reacts only when its own transform is the first focused component.
		if (components == null || components[0] != transform)
			return;

		if (!available)
		{
			// Olympic tiles use a separate localization key for the popup.
			var isOlympicType = type == GameType.Olympic;

			Singleton<PopupController>.I.Show(Session.GetLanguageString(isOlympicType ?  "olympic_unavailable" : "game_unavailable"));
			return;
		}

		Singleton<SorobanAnimator>.I.ResetQueue();
		
		SelectGame();
		Singleton<GameTypeIndicator>.I.PlaceIndicator(type);

		SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);
		Singleton<Session>.I.UpdateMaxTopicIds();
        clickedCallback?.Invoke();
	}

	protected override void OnDisable()
    {
        base.OnDisable();

        // Passing true completes the transform's running DOTween tweens before killing them, so
        // the tile is left at their end values.
        transform.DOKill(true);
    }

    private void Start()
    {
	    gameSettings = Singleton<DisplayController>.I.gameSettings;
	    defaultPosition = transform.position;
	    defaultRotation = transform.rotation;
	    
	    // SelectGame uses _newStat, so an object tagged NewStat with a NewDataStat component must
	    // exist before a game is chosen.
	    var statGo = GameObject.FindGameObjectWithTag("NewStat");
	    _newStat = statGo?.GetComponent<NewDataStat>();
	    _newStat?.SetSaveKey(1);

	    if (Session.IS_SCHOOL_APP)
		    Session.OnSchoolSceneLoadedCallback += () => clickedCallback = null;
    }

    void SelectGame()
	{
		gameSettings.PresetGame(null);

		gameSettings.GameType = type;
		// The enum's underlying integer is what gets stored.
		_newStat.GameType = System.Convert.ToInt32(type);
		_newStat._loadData.LoadOnlyDayInfo();

		var ui = Singleton<UIPrimeController>.I;
		var callerPanel = ui.numpadPanel;

		// Types without a case do nothing beyond the settings reset above.
		switch (type)
		{
			case GameType.Map:
				Singleton<UIPublicPanel>.I.ToggleSocialButton(false);
				// Map loads a separate scene, and OnLoaded finishes the UI switch once loading
				// completes.
				GameHelper.SceneLoad("Map", OnLoaded);
				break;

			case GameType.PlusMinus:
			case GameType.Plus:
			case GameType.Minus:
				Singleton<UIPublicPanel>.I.ToggleSocialButton(false);

				Singleton<DisplayController>.I.GoSettings();

				ui.GoSoroban();
				Singleton<DisplayController>.I.abacus.ToggleControllable(false);

				GameChosenEvent?.Invoke(ui.sorobanPanel, type, typeof(SorobanStandardGame), callerPanel);
				break;

			case GameType.Multiply:
				Singleton<UIPublicPanel>.I.ToggleSocialButton(false);

				Singleton<DisplayController>.I.GoSettings();

				ui.GoSorobanMultiply();
				Singleton<DisplayController>.I.abacus.ToggleControllable(false);

				GameChosenEvent?.Invoke(ui.sorobanMultiplyPanel, type, typeof(MultiplyStandardGame), callerPanel);
				break;

			case GameType.GuessNumber:
				Singleton<UIPublicPanel>.I.ToggleSocialButton(false);

				Singleton<GuessNumber>.I.Init();
				Singleton<DisplayController>.I.abacus.ToggleControllable(false);

				GameChosenEvent?.Invoke(Singleton<GuessNumber>.I, type, typeof(GuessNumberStandardGame), callerPanel);
				break;

			case GameType.Olympic:
				ui.olympicGenericPanel.ResetHints();
				((IReusable) gameManager).Preset(Singleton<DisplayController>.I.gameSettings);
					
				// Olympic games receive the olympic input panel instead of the numpad.
				GameChosenEvent?.Invoke((IGameStarter) gameManager, type, typeof(SorobanOlympicGame), ui.olympicInputPanel);
				break;
		}
	}
	
	internal static void SelectGame(GameType gameType)
	{
		// FindObjectsOfType returns only active objects, so a hidden tile is not found and nothing
		// happens.
		var item = System.Array.Find(FindObjectsOfType<GameSelectionItem>(), other => other.type == gameType);

		if (item != null)
		{
			// Only the four arithmetic types are started. Unlike Clicked, no availability check,
			// indicator, camera move or clickedCallback follows.
			if (gameType == GameType.PlusMinus || gameType == GameType.Plus || gameType == GameType.Minus || gameType == GameType.Multiply)
			{
				// Start is called directly so the cached settings, pose and stat component are set
				// before SelectGame uses them.
				item.Start();
				item.SelectGame();
			}
		}
	}
	
	internal static void SelectGameAll(GameType gameType)
	{
		var item = System.Array.Find(FindObjectsOfType<GameSelectionItem>(), other => other.type == gameType);

		if (item != null)
		{
			item.Start();
			item.SelectGame();
		}
	}

	private void OnLoaded(AsyncOperation param)
	{
		GameHelper.ResetTextLanguage();
		Singleton<UIPrimeController>.I.GoMap();
	}
}
