/*
 * Holds the player's chosen game parameters (themes, multipliers, capacity, speed, action count,
 * show and game time, game count and toggles) and mirrors each change into the serialized UI
 * texts, buttons and sprites. Most property setters route through private Update or Set methods
 * that clamp the value and refresh the display, so assigning the property is what keeps the UI in
 * step. Awake resets all three setting groups, and Init shows only the panels for the current
 * GameType, so GameType must be set before Init runs. PresetGame copies a homework response into
 * the same properties. The language event, subscribed in OnEnable and removed in OnDisable,
 * re-renders the capacity and topic name.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public class GameSettings : MonoBehaviour
{
	/// <summary>
	/// Order matters: UpdateThemes passes the first entry to UIThemesManager.
	/// </summary>
	public List<int> ThemeIds { get; } = new List<int>();

	/// <summary>
	/// UpdateMultGameCount keeps this in 1..9999, while PresetGame writes the homework's game_count
	/// as given.
	/// </summary>
	public int GamesToPlay { get; private set; } = 1;
	public string HWDateStr { get; private set; } = string.Empty;

	/// <summary>
	/// Values parsed from the labels of the selected multiplier buttons, rebuilt by
	/// UpdateMultipliers. These are label values, unlike multiplierIds, which are button indices.
	/// </summary>
	public List<int> Multipliers { get; } = new List<int>();


	[SerializeField] private Color activeColor = Color.black;
	[SerializeField] private TextMeshProUGUI actionsValueText;
	[SerializeField] private TextMeshProUGUI speedValueText;
	[SerializeField] private TextMeshProUGUI capacityText;
	[SerializeField] private UISpeedProgressController uiSpeedCtrl;
	[SerializeField] private RectTransform multnumbersPanel, guessNumbersPanel, showTimePanel, olympicPanel;
	[SerializeField] private Button[] multiplierButtons;
	[SerializeField] private TextMeshProUGUI multGameCountText;
	[SerializeField] private TextMeshProUGUI showTimeText;
	[SerializeField] private TextMeshProUGUI gameTimeText;
	[SerializeField] private TextMeshProUGUI topicNameText;
	[SerializeField] private SpriteRenderer[] calculateSprite;
	[SerializeField] private Sprite[] calculateTypes;
	[SerializeField] private GameObject themeSettingsTrigger;
	[SerializeField] private TextMeshProUGUI gameCountText;
	[SerializeField] private Toggle repeatToggle;
	[SerializeField] private GameObject startButton;
	
	private float _speedValue;
	private int[] topic;
	private int speedId;
	private int actionsId;
	private float showTime;
	private int gameTimeId;
	private Capacity capacity = Capacity.One;
 	private bool randomNumbers;
	private bool oneString;
	private bool showGlyphs;
	/// <summary>
	/// Indices into multiplierButtons. MultiplierChange never removes the last remaining one.
	/// </summary>
	private List<int> multiplierIds = new List<int>();
	/// <summary>
	/// Indexed by gameTimeId and shown divided by 60 to two decimals, e.g. 20 gives 0.33 and 120
	/// gives 2.
	/// </summary>
	private readonly float[] gameTimes = {20f, 40f, 60f, 120f, 180f, 240f, 300f};
	/// <summary>
	/// Index into calculateTypes for every calculate sprite. ResetMultiplication and
	/// MultiplierChange restore it to 2.
	/// </summary>
	private int calculateId = 2;
	private bool langChangeSubscribed = false;
	private bool isQuestActive = false;
	private bool brain;

	public NewDataStat _newStat;
	public Api.Types.Homework homework;

	public GameType GameType { get; set; }

	public int SpeedId
	{
		get => speedId;
		// UpdateSpeed(int) reads speedArray[value] without clamping, so value must be a valid
		// index.
		set => UpdateSpeed(value);
	}

	public float SpeedValue { get => _speedValue; set => _speedValue = value; }

	public int ActionsId
	{
		get => actionsId;
		// UpdateActions(int) clamps to 0..maxId, which depends on OneString and the guest game
		// type.
		set => UpdateActions(value);
	}

	public bool IsRepeat { get; set; } = false;
	public float AnswerTime { get; private set; }

	public Capacity Capacity
	{
		get => capacity;
		set
		{
			capacity = value;
			UpdateCapacityText();
		}
	}

	public int CalculateId
	{
		get => calculateId;
		set
		{
			calculateId = value;
			UpdateCalculate(value);
			// Only calculate id 1 turns the brain button on.
			UIThemesManager.I.UpdateBrainBtn(value == 1); 
		}
	}

	public float ShowTime
	{
		get => showTime;
		set => SetShowTime(value);
	}

	public float GameTime => gameTimes[gameTimeId];
	
	
	public bool RandomNumbers
	{
		get => randomNumbers;
		set => SetRandom(value);
	}

	
	public bool OneString
	{
		get => oneString;
		set => SetOneString(value);
	}
	
	public bool ShowGlyphs
	{
		get => showGlyphs;
		set => SetShowGlyphs(value);
	}
    
	public string OptypeStr { get; set; }
	public string OpnumStr { get; set; }
    
	public bool IsQuestActive
	{
		get => isQuestActive; 
		internal set
		{
			// Logs only on an actual change, but the value is always stored.
			if (isQuestActive != value) DebugEx.Log($"{nameof(IsQuestActive)} changed: {value}");
			isQuestActive = value;
		}
	}

	/// <summary>
	/// Pool that GenerateGlyphs draws two distinct characters from.
	/// </summary>
	public static readonly char[] glyphs = { '~', '^', '_' };

	void Awake()
	{
		// ResetPlusMinus fills ThemeIds through ResetThemes, then ResetGuessNumber replaces them,
		// so after Awake ThemeIds holds 0..9.
		ResetPlusMinus();
		ResetMultiplication();
		ResetGuessNumber();
	}

	void OnEnable()
	{
		// The tag lookup runs only when nothing was assigned in the inspector. If no tagged object
		// exists, obj?. leaves the field null.
		if (_newStat == null)
		{
			GameObject obj = GameObject.FindGameObjectWithTag("NewStat");
			_newStat = obj?.GetComponent<NewDataStat>();
		}
		// The flag stops a second OnEnable from adding the handler twice.
		if (!langChangeSubscribed)
		{
			Session.OnLanguageChange += UpdateLanguage;
			langChangeSubscribed = true;
		}
	}

	void OnDisable()
	{
		if (langChangeSubscribed)
		{
			Session.OnLanguageChange -= UpdateLanguage;
			langChangeSubscribed = false;
		}
	}

	/// <summary>
	/// Draws without repeats by removing each pick from a copy. E.g. Random.Range(0, 3) returns 1,
	/// giving '^' and leaving ['~', '_'], then Range(0, 2) picks from those two.
	/// </summary>
	public void GenerateGlyphs(out char[] gameGlyphs)
	{
		gameGlyphs = new char[2];
		List<char> glyphsCopy = new List<char>(glyphs);
		for (int i = 0; i < gameGlyphs.Length; i++)
		{
			int idToGet = Random.Range(0, glyphsCopy.Count);
			gameGlyphs[i] = glyphsCopy[idToGet];
			glyphsCopy.RemoveAt(idToGet);
		}
	}

	
	public void Init(bool editable = true)
	{
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}

		// Everything is hidden first, and each game-type branch re-enables only its own panels.
		speedValueText.transform.parent.parent.gameObject.SetActive(false);
		actionsValueText.transform.parent.parent.gameObject.SetActive(false);
		capacityText.transform.parent.parent.gameObject.SetActive(false);
		repeatToggle.transform.parent.parent.gameObject.SetActive(false);
		multnumbersPanel.gameObject.SetActive(false);
		showTimePanel.gameObject.SetActive(false);
		guessNumbersPanel.gameObject.SetActive(false);
		themeSettingsTrigger.SetActive(false);
		olympicPanel.gameObject.SetActive(false);
		startButton.SetActive(true);

		if (GameType == GameType.Multiply)
		{
			capacityText.transform.parent.parent.gameObject.SetActive(true);
			multnumbersPanel.gameObject.SetActive(true);
			showTimePanel.gameObject.SetActive(true);
			UpdateMultiplyNumbers();
		}
		else if (GameType == GameType.GuessNumber)
		{
			capacityText.transform.parent.parent.gameObject.SetActive(true);
			guessNumbersPanel.gameObject.SetActive(true);
			showTimePanel.gameObject.SetActive(true);
			if (Session.I.SettingsAvailable)
			{
				themeSettingsTrigger.SetActive(true);
			}
		}
		else if (GameType == GameType.Olympic)
		{
			IsQuestActive = false;
			olympicPanel.gameObject.SetActive(true);
			// The Olympic branch enables the actions text's direct parent, one level lower than
			// the grandparent hidden above. Start is offered only when editable.
			actionsValueText.transform.parent.gameObject.SetActive(true);
			startButton.SetActive(editable);
		}
		else
		{
			capacityText.transform.parent.parent.gameObject.SetActive(true);
			speedValueText.transform.parent.parent.gameObject.SetActive(true);
			actionsValueText.transform.parent.parent.gameObject.SetActive(true);
			repeatToggle.transform.parent.parent.gameObject.SetActive(true);
			if (Session.CheckInstance() && Session.I.SettingsAvailable)
			{
				themeSettingsTrigger.SetActive(true);
			}
		}
	}

	public void UpdateThemes(int[] preset)
	{
		ThemeIds.Clear();
		AddThemeRange(preset);
		// preset needs at least one element, because its first entry is passed on.
		UIThemesManager.I.UpdateThemes(preset[0]);
	}

	public void ResetMultiplication()
	{
		multiplierIds.Clear();
		// Multiplication starts with only the first button selected.
		multiplierIds.Add(0);
		UpdateMultipliers();
		Capacity = Capacity.One;
		showTime = 0;
		showTimeText.text = ((int) showTime).ToString();
		gameTimeId = 0;
		gameTimeText.text = (Math.Round(gameTimes[gameTimeId] / 60f, 2)).ToString();
		CalculateId = 2;
		IsQuestActive = false;
		UpdateGamesToPlay(1);
	}

	public void ResetPlusMinus() {
		OneString = false;
		// Random numbers start on only for users without settings access who are not guests. With
		// no Session instance the value is left as is.
		if (Session.CheckInstance()) RandomNumbers = !(Session.I.SettingsAvailable || Session.I.IsGuest);
		repeatToggle.isOn = false;
		ShowGlyphs = false;
		Capacity = Capacity.One;
		SpeedId = 0;
		ActionsId = 0;
		CalculateId = 0;
		IsRepeat = false;
		GamesToPlay = 1;
		IsQuestActive = false;
		ResetThemes();
	}
	
	public void ResetGuessNumber()
	{
		Capacity = Capacity.One;
		ThemeIds.Clear();
		IsQuestActive = false;
		for (int i = 0; i <= 9; i++)
		{
			AddTheme(i);
		}
	}

	public void PresetGame(ManualHomeworkResponse homework)
	{
		// A null response resets only the homework-derived values and keeps the other settings.
		if (homework == null)
		{
			HWDateStr = string.Empty;
			UpdateGamesToPlay(1);
			ShowTime = 0;
			AnswerTime = 0;
			return;
		}

		if (homework.gameType == GameType.Multiply)
		{
			SetMultipliers(homework.topic);
		}
		else
		{
			UpdateThemeIds(homework.gameType, homework.topic);
			UpdateTopicName(homework.topic, homework.gameType);
			// Linear search maps the homework's value back to its index. If no entry matches,
			// ActionsId keeps its current value (likewise SpeedId below).
			for (int i = 0; i < SorobanUtility.actionsArray.Length; i++)
			{
				if (SorobanUtility.actionsArray[i] == homework.actions)
				{
					ActionsId = i;
					break;
				}
			}
			for (int i = 0; i < SorobanUtility.speedArray.Length; i++)
			{
				if (SorobanUtility.speedArray[i] == homework.speed)
				{
					SpeedId = i;
					break;
				}
			}
		}

		topic = homework.topic;
		GameType = homework.gameType;
		// digits is cast straight to Capacity, bypassing the clamp in OnCapacityPress.
		Capacity = (Capacity) homework.digits;
		UpdateGamesToPlay(homework.game_count);
		CalculateId = homework.calculate;
		// An empty date leaves no label. Otherwise the label is the localized prefix, a newline,
		// then the date.
		HWDateStr = (homework.date.Equals(string.Empty))
			? string.Empty
			: Session.GetLanguageString("homework_for") + "\n" + homework.date;
		OptypeStr = homework.optype;
		OpnumStr = homework.opnum;
		IsRepeat = homework.repeat == 1;
		RandomNumbers = false;
		OneString = homework.oneString;
		ShowTime = homework.show_time;
		AnswerTime = homework.game_time;
	}

	internal void PresetNewGame(Api.Types.Homework homework)
	{
		this.homework = homework;
	}

	private void UpdateThemeIds(GameType gameType, int[] topic)
	{
		List<int> themesIds = new List<int>();
		// topic is a flag per index, scanned from the end. E.g. {1,0,1,1} gives {3,2,0}, so
		// themesIds[0] is the highest flagged index: MaxHomeworkId becomes 3 for PlusMinus and 15
		// for Plus/Minus. At least one flag must be 1.
		for (int i = topic.Length - 1; i >= 0; i--)
		{
			if (topic[i] == 1)
			{
				themesIds.Add(i);
			}
		}

		if (gameType == GameType.PlusMinus)
		{
			Session.I.MaxHomeworkId = themesIds[0];
		}
		else if (gameType == GameType.Plus || gameType == GameType.Minus)
		{
			Session.I.MaxHomeworkId = themesIds[0] + 12;
		}
		else
		{
			Session.I.MaxHomeworkId = 0;
		}

		UpdateThemes(themesIds.ToArray());
	}


	public void UpdateActions(bool increase) {
		ActionsId += increase ? 1 : -1;
		Session.I.SetHomeworkId(GameType);
	}

	public void OnCapacityPress(int increment)
	{
		// Writes the field directly, then clamps to [One, max]. E.g. a guest in Plus pressing +1
		// from One gets Two, which is clamped back to One.
		capacity = (Capacity) ((int) capacity + increment);
		Capacity max = Capacity.Four;
		Capacity min = Capacity.One;
		if (Session.I.IsGuest)
		{
			switch (GameType)
			{
				case GameType.PlusMinus:
				case GameType.Multiply:
					max = Capacity.Two;
					break;
				case GameType.Plus:
				case GameType.Minus:
					max = Capacity.One;
					break;
			}
		}

		if (capacity > max)
			capacity = max;
		if (capacity < min)
			capacity = min;
		UpdateCapacityText();
		DebugEx.Log("Ты изменил разряд");
		_newStat.SetDigits((int) Capacity);
	}

	public void OnSpeedChange(int id) {
		UpdateSpeed(id);
		Session.I.SetHomeworkId(GameType);
	}

	/// <summary>
	/// Inside the array range the speed snaps to speedArray values. Past the last index, the speed
	/// moves in 0.01 steps: with SpeedValue 0.15 at the last index, increase gives 0.14 (not below
	/// 0.1), and decrease moves speedId in range, sees 0.15 &lt; 0.3, gives 0.16 and pins speedId
	/// back to the last index.
	/// </summary>
	public void UpdateSpeed(bool increase) {
		speedId += increase ? 1 : -1;
		if (speedId > SorobanUtility.speedArray.Length - 1) {
			speedId = SorobanUtility.speedArray.Length - 1;
			if (SpeedValue > 0.1f) {
				SpeedValue -= 0.01f;
			}
		}
		else if (speedId < 0) {
			speedId = 0;
			SpeedValue = SorobanUtility.speedArray[speedId];
		}
		else {
			if (SpeedValue < 0.3f) {
				SpeedValue += 0.01f;
				speedId = SorobanUtility.speedArray.Length - 1;
			}
			else {
				SpeedValue = SorobanUtility.speedArray[speedId];
			}
			DebugEx.Log(SpeedValue);
			_newStat.SetSpeed(SpeedValue);
		}
		// Rounding to two decimals removes float drift from the 0.01 steps before the value is
		// displayed.
		SpeedValue = Mathf.Round(SpeedValue * 100f) / 100f;
		speedValueText.text = SpeedValue.ToString();
		uiSpeedCtrl?.UpdateSpeedometer(speedId);
		Session.I.SetHomeworkId(GameType);
	}

	public void MultiplierChange(int multiplierId) {
		// Toggles membership, but a selected id is removed only when another remains.
		if (multiplierIds.Contains(multiplierId) && multiplierIds.Count > 1)
			multiplierIds.Remove(multiplierId);
		else if (!multiplierIds.Contains(multiplierId))
			multiplierIds.Add(multiplierId);
		UpdateMultipliers();
		CalculateId = 2;
	}

	public void SetMultipliers(int[] ids)
	{
		multiplierIds.Clear();
		for (int i = 0; i < ids.Length; i++)
		{
			if (ids[i] != 0)
			{
				// Each nonzero position i selects button workaroundMultIds[i], e.g. ids
				// {1,1,0,...} selects buttons 0 and 9.
				multiplierIds.Add(workaroundMultIds[i]);
			}
		}

		if (multiplierButtons != null)
		{
			UpdateMultipliers();
		}
	}

	public void UpdateMultGameCount(int change)
	{
		int count = GamesToPlay + change;
		if (count < 1) count = 1;
		if (count > 9999) count = 9999;
		UpdateGamesToPlay(count);
	}

	private void UpdateGamesToPlay(int gamesNumber)
	{
		GamesToPlay = gamesNumber;
		var countStr = GamesToPlay.ToString();  
		multGameCountText.text = countStr;
		gameCountText.text = countStr;
		// The multiply panel is updated only when a UIPrimeController instance exists.
		if (UIPrimeController.CheckInstance())
		{
			UIPrimeController.I.sorobanMultiplyPanel.UpdateGameCount(GamesToPlay);
		}
	}

	public void ToggleRepeat()
	{
		IsRepeat = !IsRepeat;
		Session.I.SetHomeworkId(GameType);
	}

	private void ResetThemes()
	{
		ThemeIds.Clear();
		// Without settings access, guests get a fixed theme per type and other users get the last
		// topic index for the type. Graduates get a full range, and everyone else gets theme 0.
		if (Session.CheckInstance() && !Session.I.SettingsAvailable)
		{
			if (Session.I.IsGuest)
			{
				switch (GameType)
				{
					case GameType.PlusMinus:
						AddTheme(3);
						break;
					case GameType.Plus:
					case GameType.Minus:
						AddTheme(0);
						break;
				}
			}
			else
			{
				AddTheme(SorobanUtility.TOPIC_SIZE[(int) GameType] - 1);
			}
		}
		else if (Session.I?.IsGraduate ?? false)
		{
			// The bound is inclusive, giving 25 themes for PlusMinus and 13 otherwise.
			int max = GameType == GameType.PlusMinus ? 24 : 12;
			for (int i = 0; i <= max; i++)
				AddTheme(i);
		}
		else
		{
			AddTheme(0);
		}
		
		OptypeStr = string.Empty;
		OpnumStr = string.Empty;
		IsQuestActive = false;
		UIThemesManager.I.ResetThemesAdditionalOptions();
	}

	public void UpdateShowTime(float change)
	{
		SetShowTime(showTime + change);
	}

	public void UpdateGameTime(int id)
	{
		gameTimeId += id;
		if (gameTimeId < 0)
			gameTimeId = 0;
		if (gameTimeId >= gameTimes.Length)
			gameTimeId = gameTimes.Length - 1;
		gameTimeText.text = (Math.Round(gameTimes[gameTimeId] / 60f, 2)).ToString();
	}
	
	private void UpdateLanguage() {
		UpdateCapacityText();
		// topic stays null until a homework is preset, and UpdateTopicName returns early on that.
		UpdateTopicName(topic, GameType);
	}
 
	private void SetRandom(bool value)
	{
		randomNumbers = value;
		UIThemesManager.I.UpdateRandomBtn(randomNumbers);
	}


	private void SetOneString(bool value) {
		oneString = value;
		UIThemesManager.I.UpdateOneStringBtn(oneString);
		// Enabling one-string mode caps actions at 11, the same cap UpdateActions applies.
		if (OneString && ActionsId > 11) ActionsId = 11;
	}

	private void SetShowGlyphs(bool value)
	{
		showGlyphs = value;
		UIThemesManager.I.UpdateShowGlyphsBtn(showGlyphs);
	}

	private void SetShowTime(float time)
	{
		showTime = time;
		// Clamped to 0..120 and displayed truncated to a whole number.
		if (showTime < 0)
			showTime = 0;
		if (showTime > 120)
			showTime = 120;
		if (showTimeText != null)
			showTimeText.text = ((int) showTime).ToString();
	}

	private void UpdateActions(int id) {
		actionsId = id;
		if (actionsId < 0)
			actionsId = 0;
		int maxId = OneString ? 11 : SorobanUtility.actionsArray.Length - 1;
		// For guests, these game types override maxId regardless of OneString.
		if (Session.CheckInstance() && Session.I.IsGuest)
		{
			switch (GameType)
			{
				case GameType.PlusMinus:
					maxId = 1;
					break;
				case GameType.Plus:
				case GameType.Minus:
					maxId = 3;
					break;
			}
		}

		if (actionsId > maxId)
			actionsId = maxId;
		if (actionsValueText != null)
			actionsValueText.text = SorobanUtility.actionsArray[actionsId].ToString();
	}

	private void UpdateSpeed(int id) {
		speedId = id;
		// No range check: id must index speedArray. _newStat may be null here.
		SpeedValue = SorobanUtility.speedArray[speedId];
		if (speedValueText != null) speedValueText.text = SpeedValue.ToString();
		uiSpeedCtrl?.UpdateSpeedometer(speedId);
		_newStat?.SetSpeed(SpeedValue);
	}

	private void UpdateCapacityText()
	{
		if (Session.I != null)
		{
			if (capacityText != null)
				capacityText.text = ((int) capacity).ToString();
		}
	}

	private void UpdateTopicName(int[] topic, GameType gameType)
	{
		if (topic == null || topic.Length == 0) return;
		topicNameText.text = SorobanUtility.GetTopicShortName(gameType, topic);
	}

	private void UpdateMultipliers()
	{
		// All labels are reset to white, then the selected ones are recolored and parsed in
		// multiplierIds order. Each label must hold an integer for int.Parse.
		foreach (var button in multiplierButtons)
		{
			button.GetComponentInChildren<TextMeshProUGUI>().color = Color.white;
		}

		Multipliers.Clear();
		foreach (var item in multiplierIds)
		{
			multiplierButtons[item].GetComponentInChildren<TextMeshProUGUI>().color = activeColor;
			Multipliers.Add(int.Parse(multiplierButtons[item].GetComponentInChildren<TextMeshProUGUI>().text));
		}
	}

	private void UpdateCalculate(int id)
	{
		if (calculateSprite != null)
		{
			foreach (var item in calculateSprite)
			{
				// Every calculate sprite gets calculateTypes[calculateId].
				item.sprite = calculateTypes[calculateId];
			}
		}
	}

	private void UpdateMultiplyNumbers()
	{
		UpdateMultipliers();
		
		// Buttons above max become non-interactive, e.g. MaxTopicId 56 gives max 3, disabling
		// buttons 4 onward. Guests and negative results get max 0.
		int max = Session.MaxTopicId - 53;
		if (Session.I.IsGuest || max < 0) max = 0;
		if (Session.IsOldApi)
		{
			max = Api.Types.AccessStatus.OldMultTopicToNormal(Session.MaxTopicId);

			foreach (var item in multiplierButtons)
			{
			item.interactable = !Session.I.IsGraduate;
			}
		}

		for (int i = max + 1; i < multiplierButtons.Length; i++)
		{
			multiplierButtons[i].interactable = false;
		}

		// disable interaction with multiply buttons if user account has graduated
		if (Session.I.IsGraduate)
		{
			multiplierIds.Clear(); // reset, as when the button was locked, it was not applied to multiplierIds and could broke the logic
			// After the clear, each MultiplierChange(i) adds i, so every button ends up selected.
			// Multipliers is rebuilt and CalculateId reset to 2 on each call.
			for (int i = 0; i < multiplierButtons.Length; i++)
			{
				multiplierButtons[i].interactable = false;
				MultiplierChange(i);
			}
		}
	}

	public void AddTheme(int themeId)
	{
		ThemeIds.Add(themeId);
	}

	public void AddThemeRange(int[] themeIds)
	{
		ThemeIds.AddRange(themeIds);
	}

	static readonly int[] workaroundMultIds = new[] {0, 9, 8, 3, 4, 5, 7, 6, 1, 2};
}
