/*
 * Builds the statistics screen. It fetches answer records, groups them by local calendar day and
 * by game type, and spawns one date row per day into a scroll list, with a
 * correct-versus-incorrect pie chart and a per-day view. With the new API outside a lesson, Init
 * sends one GuessNumber request to RequestNewStat, which chains the homework and simulator fetches
 * into DisplayStat. Otherwise five per-type requests each reach CallbackProcess. Both paths fill
 * the shared byTypeAndDates and byDates maps and the answer totals before UpdateView turns them
 * into rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Api.Types;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Lean.Transition.Extras;
using UnityEngine.EventSystems;
using Image = UnityEngine.UI.Image;
using Utils;

public class UIStatPanel : MonoBehaviour
{
	/// <summary>
	/// Looked up through the UIPrimeController singleton on every access rather than cached.
	/// </summary>
	private UIDisplayData _uIDisplayData => Singleton<UIPrimeController>.I.sorobanNewStatPanel._uIDisplayData;
	/// <summary>
	/// Raw response rows per game type. CallbackProcess counts its keys to know when all five
	/// requests have answered, and a null response is still stored as a key with a null value.
	/// </summary>
	private Dictionary<GameType, StatData[]> data = new Dictionary<GameType, StatData[]>();
	/// <summary>
	/// Per-day, per-type counts in three slots, ordered by date and then by type. Slot 0 and slot 1
	/// take calculateId 0 and 1, and slot 2 takes everything else. UpdateView makes one date row
	/// per key.
	/// </summary>
	private SortedDictionary<DateTime, SortedDictionary<GameType, int[]>> byTypeAndDates =
		new SortedDictionary<DateTime, SortedDictionary<GameType, int[]>>();
	/// <summary>
	/// Keys are midnight dates; OnDateClick looks a clicked date up here, so it must match a key
	/// exactly.
	/// </summary>
	private SortedDictionary<DateTime, List<StatItem>> byDates = new SortedDictionary<DateTime, List<StatItem>>();
	public GameObject olympicsBtn, arBtn;

	[SerializeField]
    private GameObject itemDatePrefab;

    [SerializeField]
    private GameObject itemSingleDatePrefab;

    [SerializeField]
    private GameObject StatForDay;

    [SerializeField]
    private RectTransform pieChartButton;

    [SerializeField]
    private Sprite[] calculateImages;
    [SerializeField]
    private Sprite[] resultImages;

	[SerializeField]
	private TextMeshProUGUI headerText;
	[SerializeField]
	private GameObject noStatText;
	[SerializeField]
	private ScrollRect userView;
	[SerializeField]
	private RectTransform content;
	[SerializeField]
	private UIPieChart pieChart;


	public Image pieImage;
	public TextMeshProUGUI headerDayText;
	public LeanAnimation leanAnimZoomIn, leanAnimZoomOut;

	/// <summary>
	/// Totals across all days; they feed the pie chart and NewDataStat.
	/// </summary>
	private int _correctAnswers;
	private int _incorrectAnswers;
	/// <summary>
	/// Keeps Init from being added to OnLanguageChange more than once; OnClose clears it so the
	/// next Init resubscribes.
	/// </summary>
	private bool langChangeSubscribed;
	/// <summary>
	/// Both lists are filled by RequestNewStat; DisplayStat later appends GuessNumber entries to
	/// _simulatorStats.
	/// </summary>
	private List<Api.Types.Statistic> _homeworkStats, _simulatorStats;

	/// <summary>
	/// One-shot: OnClose invokes it and then nulls it, so a caller must register again for each
	/// opening.
	/// </summary>
	public static Action onCloseCallback;

	private void Update()
	{
	}

	/// <summary>
	/// Because Init itself is the language-change handler, switching language rebuilds the whole
	/// list with new strings. Totals are reset here only on the new-API branch; on the other branch
	/// CallbackProcess resets them itself.
	/// </summary>
	public void Init()
	{
		if (!langChangeSubscribed)
		{
			Session.OnLanguageChange += Init;
			langChangeSubscribed = true;
		}
		
		userView.gameObject.SetActive(true);
		pieChart.gameObject.SetActive(false);
		StatForDay.SetActive(false);
		pieChartButton.gameObject.SetActive(true);
	
		
		UpdateHeader();
		
		ClearList();

		// Emptying data restarts the five-key wait in CallbackProcess for this round of requests.
		data.Clear();

		if (Session.IsNewApi && !Session.IsLessonActive)
		{
			_correctAnswers = 0;
			_incorrectAnswers = 0;
			byTypeAndDates.Clear();
			byDates.Clear();

			Singleton<Session>.I.RequestStatistics(GameType.GuessNumber, RequestNewStat);
		}
		else
		{
			RequestStatistics();
		}
	}

	/// <summary>
	/// CallbackProcess runs first because it clears both maps before filling them from the
	/// GuessNumber rows. The nested calls then fetch homework, then simulator records, and only
	/// after both arrive does DisplayStat add them on top without clearing.
	/// </summary>
	private void RequestNewStat(StatResponse statResponse)
	{
		CallbackProcess(GameType.GuessNumber, statResponse);

		Api.UserApi.GetStat(list =>
		{
			_homeworkStats = list;
			Api.UserApi.GetSimulatorStat(statistics =>
			{
				foreach (var statistic in statistics)
				{
					// The flag sends these records to slot 2 in DisplayStat.
					statistic.isSimulator = true;
				}
				_simulatorStats = statistics;
				DisplayStat();
			});
		});
	}

	/// <summary>
	/// Each callback below stores its own type's rows; in the old-API or lesson case nothing is
	/// built until all five are in data.
	/// </summary>
	private void RequestStatistics()
	{
		Singleton<Session>.I.RequestStatistics(GameType.PlusMinus, PlusMinusCallback);
		Singleton<Session>.I.RequestStatistics(GameType.Plus, PlusCallback);
		Singleton<Session>.I.RequestStatistics(GameType.Minus, MinusCallback);
		Singleton<Session>.I.RequestStatistics(GameType.Multiply, MultCallback);
		Singleton<Session>.I.RequestStatistics(GameType.GuessNumber, GuessNumberCallback);
	}

	/// <summary>
	/// Merges simulator records first, then homework records, into the maps, with one StatItem and
	/// one slot increment per record. For example, one simulator record and two eabacus homework
	/// records of one type on the same day give counts [2, 0, 1].
	/// </summary>
	private void DisplayStat()
	{
		var statistics = _simulatorStats.Concat(_homeworkStats).ToList();
		foreach (var statistic in statistics)
		{
			DateTime date = statistic.GetDayOnly();
			if (!byTypeAndDates.ContainsKey(date))
			{
				byTypeAndDates.Add(date, new SortedDictionary<GameType, int[]>());
			}

			GameType gameType = statistic.GetOldHomeworkType();
			if (!byTypeAndDates[date].ContainsKey(gameType))
			{
				byTypeAndDates[date].Add(gameType, new int[3]);
			}

			// Simulator records go to slot 2, eabacus homework to slot 0, and other homework to
			// slot 1.
			int index = statistic.isSimulator ? 2 : statistic.eabacus ? 0 : 1;
			byTypeAndDates[date][gameType][index]++;

			if (!byDates.ContainsKey(date))
			{
				byDates.Add(date, new List<StatItem>());
			}

			// Covers a key that already exists but holds a null list.
			if (byDates[date] == null)
			{
				byDates[date] = new List<StatItem>();
			}

			if (statistic.result)
			{
				_correctAnswers++;
			}
			else
			{
				_incorrectAnswers++;
			}

			var item = new StatItem
			{
				dateTime = statistic.GetDate(),
				gameType = statistic.GetOldHomeworkType(),
				capacity = statistic.GetCapacity(),
				speed = statistic.GetAverageTime() / 1000f,
				correctAnswers = statistic.result ? 1 : 0,
				incorrectAnswers = statistic.result ? 0 : 1,
				isCorrect = statistic.result
			};
			item.calculateId = index;
			
			byDates[date].Add(item);
		}

		// Each GuessNumber StatItem in byDates, including those built earlier by CallbackProcess,
		// is turned back into a Statistic and appended to _simulatorStats, so the lists handed on
		// by OnDateClick and UpdateDayView carry them.
		if (byDates != null)
		{
			foreach (var date in byDates)
			{
				foreach (var item in date.Value)
				{
					if (item.gameType == GameType.GuessNumber)
					{
						_simulatorStats ??= new List<Api.Types.Statistic>();
						_simulatorStats.Add(new Api.Types.Statistic(item));
					}
				}
			}
		}

		UpdateView();
	}

	public void UpdateHeader()
	{
		// The header object's name serves as the language key.
		headerText.text = Session.GetLanguageString(headerText.gameObject.name);
	}

	public void OnDateClick(DateTime dt)
	{		
		// The header becomes a back marker with the date in yyyy-MM-dd form.
		headerText.text = "< " + dt.ToString("yyyy-MM-dd");

		if (Session.IsNewApi && !Session.IsLessonActive)
		{
			// The new API passes the date with both full lists; otherwise only that day's prepared
			// StatItem list is passed.
			Singleton<UIPrimeController>.I.GoSorobanNewStatPanel(true, dt, _simulatorStats, _homeworkStats);
		}
		else
		{
			Singleton<UIPrimeController>.I.GoSorobanNewStatPanel(true, School.Mode.Default, byDates[dt]);
		}
		Singleton<UIPublicPanel>.I.ChangeSocialButtonVisibility(false);

		Singleton<NewDataStat>.I.SetAnswers(_correctAnswers, _incorrectAnswers);

		// Closing also fires and clears onCloseCallback.
		OnClose();
	}

	public void OnPieChart()
	{
		// The float total keeps the division below out of integer arithmetic. For example, 3
		// correct and 1 incorrect give parts of 0.75 and 0.25. A zero total returns before
		// anything is hidden, which also avoids dividing by zero.
		float total = _correctAnswers + _incorrectAnswers;
		if (total == 0)
		{
			return;
		}
		userView.gameObject.SetActive(false);
		pieChart.gameObject.SetActive(true);
		pieChartButton.gameObject.SetActive(false);
		pieChart.ResetChart();
		pieChart.AddPart(_correctAnswers / total, Color.green);
		pieChart.AddPart(_incorrectAnswers / total, Color.red);				
	}

	public void OnStatForDay()
	{
		userView.gameObject.SetActive(false);
		pieChart.gameObject.SetActive(false);
		pieChartButton.gameObject.SetActive(false);
		
		StatForDay.SetActive(true);
		UpdateDayView();
	}

	private void UpdateDayView()
	{
		if (Session.IsNewApi)
		{
			// Graduates see simulator records and others see homework records. ToList hands over a
			// new list, or null when that list was never fetched.
			_uIDisplayData.UpdateDayView(!Singleton<Session>.I.IsGraduate ? _homeworkStats?.ToList() : _simulatorStats?.ToList());
		}
		else
		{
			_uIDisplayData.UpdateDayView();
		}
		
	}

	public void OnClose()
	{
		if (langChangeSubscribed)
		{
			Session.OnLanguageChange -= Init;
			langChangeSubscribed = false;
		}
		Singleton<UIPrimeController>.I.GoSorobanStatPanel(false);
		onCloseCallback?.Invoke();
		onCloseCallback = null;
	}

	/// <summary>
	/// Stores the response, then rebuilds everything from all stored types rather than adding to
	/// the previous state. In the old-API or lesson case it returns until data holds five keys.
	/// When neither IsOldApi nor IsLessonActive holds, a single type is enough. Each row is a
	/// string array whose field layout depends on the game type.
	/// </summary>
	private void CallbackProcess(GameType gameType, StatResponse statResponse)
	{
		data[gameType] = statResponse != null ? statResponse.data : null;

		if (data.Count < 5 && (Session.IsOldApi || Session.IsLessonActive))
		{
			return;
		}

		_correctAnswers = 0;
		_incorrectAnswers = 0;

		byTypeAndDates.Clear();
		byDates.Clear();

		foreach (var key in data.Keys)
		{
			var statData = data[key];
			if (statData == null)
			{
				continue;
			}

			for (int i = 0; i < statData.Length; i++)
			{
				var stat = statData[i];
				var strData = stat.fields;

				// Multiply row layout: field 1 timestamp, 2 capacity, 3 theme, 4 speed, 5 count, 6
				// result flag, 7 calculateId.
				if (key == GameType.Multiply)
				{
					// The timestamp is milliseconds since the Unix epoch in UTC, converted to
					// local time; for example, 86400000 is one day after the epoch. An unparsable
					// value falls back to the current time.
					DateTime time = DateTime.Now;
					if (Double.TryParse(strData[1], out Double timeAsTimeStamp))
					{
						DateTime ano = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
						ano = DateTime.SpecifyKind(ano.AddMilliseconds(timeAsTimeStamp), DateTimeKind.Utc);
						time = ano.ToLocalTime();
					}

					// Truncating to midnight makes every row from the same local day share one
					// key.
					DateTime dateTime = new DateTime(time.Year, time.Month, time.Day);

					if (!byTypeAndDates.ContainsKey(dateTime))
					{
						byTypeAndDates.Add(dateTime, new SortedDictionary<GameType, int[]>());
					}

					if (!byTypeAndDates[dateTime].ContainsKey(key))
					{
						byTypeAndDates[dateTime].Add(key, new int[3]);
					}

					// Despite its name, isCorrect holds the count from field 5. A failed TryParse
					// leaves its out value at 0, so a row with an unreadable field 7 still gets
					// calculateId 0 on its StatItem.
					var isCorrectParsed = int.TryParse(strData[5], out var isCorrect);
					var calculateIdParsed = int.TryParse(strData[7], out var calculateId);
                    
					if (isCorrectParsed && calculateIdParsed)
					{
						switch (calculateId)
						{
							case 0:
								byTypeAndDates[dateTime][key][0] += isCorrect;
								break;
							case 1:
								byTypeAndDates[dateTime][key][1] += isCorrect;
								break;
							default:
								byTypeAndDates[dateTime][key][2] += isCorrect;
								break;
						}
					}

					// A nonzero field 6 sends the count to the correct total; zero or unparsable
					// sends it to incorrect. For example, field 5 = 4 and field 6 = 1 add 4 to
					// _correctAnswers.
					var correct = int.TryParse(strData[6], out var corrupt);
					var isCorrupt = correct && (corrupt != 0);
					_correctAnswers   += isCorrupt ? isCorrect : 0;
					_incorrectAnswers += isCorrupt ? 0 : isCorrect;

					if (!byDates.ContainsKey(dateTime))
					{
						byDates.Add(dateTime, new List<StatItem>());
					}

					// The fixed en-US culture makes a dot-decimal value such as 1.5 parse the same
					// on any device locale.
					var speed = float.TryParse(strData[4], NumberStyles.Float, new CultureInfo("en-US"), out float parsedSpeed) ? parsedSpeed : 0f;
					var item = new StatItem
					{
						dateTime = time,
						gameType = key,
						theme = strData[3],
						capacity = int.TryParse(strData[2], out var capacity) ? (Capacity)capacity : default,
						speed = speed,
						correctAnswers = isCorrupt ? isCorrect : 0,
						incorrectAnswers = isCorrupt ? 0 : isCorrect,
						calculateId = calculateId,
						isCorrect = isCorrupt,
					};
					byDates[dateTime].Add(item);
				}
                    
				else if (key == GameType.GuessNumber)
				{
					DateTime time = DateTime.Now;
					if (Double.TryParse(strData[0], out Double timeAsTimeStamp))
					{
						DateTime ano = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
						ano = DateTime.SpecifyKind(ano.AddMilliseconds(timeAsTimeStamp), DateTimeKind.Utc);
						time = ano.ToLocalTime();
					}

					DateTime dateTime = new DateTime(time.Year, time.Month, time.Day);

					if (!byTypeAndDates.ContainsKey(dateTime))
					{
						byTypeAndDates.Add(dateTime, new SortedDictionary<GameType, int[]>());
					}

					if (!byTypeAndDates[dateTime].ContainsKey(key))
					{
						byTypeAndDates[dateTime].Add(key, new int[3]);
					}

					if (int.TryParse(strData[3], out var isCorrect))
					{
						byTypeAndDates[dateTime][key][2] += isCorrect;
						_correctAnswers += isCorrect;
					}

					if (int.TryParse(strData[4], out var incorrect))
					{
						byTypeAndDates[dateTime][key][2] += incorrect;
						_incorrectAnswers += incorrect;
					}

					if (!byDates.ContainsKey(dateTime))
					{
						byDates.Add(dateTime, new List<StatItem>());
					}

					var speed = float.TryParse(strData[5], NumberStyles.Float, new CultureInfo("en-US"), out float parsedSpeed) ? parsedSpeed : 0f;
					// One item carries both counts. AddSingleDateItem later splits it into
					// separate correct and incorrect rows.
					var item = new StatItem
					{
						dateTime = time,
						gameType = key,
						theme = strData[1],
						capacity = int.TryParse(strData[2], out var capacity) ? (Capacity)capacity : default,
						speed = speed,
						correctAnswers = isCorrect,
						incorrectAnswers = incorrect,
						calculateId = 2,
						isCorrect = false,
					};
					byDates[dateTime].Add(item);
				}

				else
				{
					DateTime time = DateTime.Now;
					if (Double.TryParse(strData[1], out Double timeAsTimeStamp))
					{
						DateTime ano = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
						ano = DateTime.SpecifyKind(ano.AddMilliseconds(timeAsTimeStamp), DateTimeKind.Utc);
						time = ano.ToLocalTime();
					}

					DateTime dateTime = new DateTime(time.Year, time.Month, time.Day);

					if (!byTypeAndDates.ContainsKey(dateTime))
					{
						byTypeAndDates.Add(dateTime, new SortedDictionary<GameType, int[]>());
					}

					if (!byTypeAndDates[dateTime].ContainsKey(key))
					{
						byTypeAndDates[dateTime].Add(key, new int[3]);
					}


					var isCorrectParsed = int.TryParse(strData[5], out var isCorrect);
					var calculateIdParsed = int.TryParse(strData[7], out var calculateId);

					if (isCorrectParsed && calculateIdParsed)
					{
						switch (calculateId)
						{
							case 0:
								byTypeAndDates[dateTime][key][0] += isCorrect;
								break;
							case 1:
								byTypeAndDates[dateTime][key][1] += isCorrect;
								break;
							default:
								byTypeAndDates[dateTime][key][2] += isCorrect;
								break;
						}
					}

					if (!byDates.ContainsKey(dateTime))
					{
						byDates.Add(dateTime, new List<StatItem>());
					}

					// An unparsable field 6 leaves intResult at 0, so the row counts as incorrect.
					int.TryParse(strData[6], out var intResult);
					bool isCorrupt = intResult == 0 ? false : true;
					_correctAnswers += isCorrupt ? isCorrect : 0;
					_incorrectAnswers += isCorrupt ? 0 : isCorrect;

					var speed = float.TryParse(strData[3], NumberStyles.Float, CultureInfo.InvariantCulture, out float parsedSpeed) ? parsedSpeed : 0f;
					var item = new StatItem
					{
						dateTime = time,
						gameType = key,
						theme = strData[2],
						capacity = int.TryParse(strData[4], out var capacity) ? (Capacity)capacity : default,
						speed = speed,
						correctAnswers = isCorrupt ? isCorrect : 0,
						incorrectAnswers = isCorrupt ? 0 : isCorrect,
						calculateId = calculateId,
						isCorrect = isCorrupt,
					};
					byDates[dateTime].Add(item);
				}
			}
		}
		DebugEx.Log("За всё время: " + _correctAnswers);
		// Totals are pushed on every rebuild, even when UpdateView is not called here.
		Singleton<NewDataStat>.I.SetAnswers(_correctAnswers, _incorrectAnswers);

		// On the new-API, non-lesson path, DisplayStat calls UpdateView after the further fetches
		// instead.
		if (Session.IsOldApi || Session.IsLessonActive)
		{
			UpdateView();
		}
	}

	/// <summary>
	/// Does not remove existing rows; Init relies on ClearList for that. Each date is inserted as
	/// first sibling while dates ascend, so the newest day ends up at the top.
	/// </summary>
	private void UpdateView()
	{
		if (byDates.Keys.Count > 0)
		{
			pieChartButton.gameObject.SetActive(true);
			
			noStatText.SetActive(false);

			foreach (var date in byDates.Keys)
			{
				// The sort uses StatItem's own ordering, which is the order OnDateClick later
				// hands on.
				byDates[date].Sort();
			}

			foreach (var date in byTypeAndDates.Keys)
			{
				var dateItem = AddDateItem(date);

				foreach (var key in byTypeAndDates[date].Keys)
				{
					if (byTypeAndDates[date].TryGetValue(key, out int[] total))
					{
						dateItem.UpdateByType(key, total);
					}
				}
			}
		}
		else
		{
			pieChartButton.gameObject.SetActive(false);
			
			noStatText.SetActive(true);
		}
	}

	private void PlusMinusCallback(StatResponse statResponse)
	{
		CallbackProcess(GameType.PlusMinus, statResponse);
	}

	private void PlusCallback(StatResponse statResponse)
	{
		CallbackProcess(GameType.Plus, statResponse);
	}

	private void MinusCallback(StatResponse statResponse)
	{
		CallbackProcess(GameType.Minus, statResponse);
	}

	private void MultCallback(StatResponse statResponse)
	{
		CallbackProcess(GameType.Multiply, statResponse);
	}

	private void GuessNumberCallback(StatResponse statResponse)
	{
		CallbackProcess(GameType.GuessNumber, statResponse);
	}

	private void ClearList()
	{
		pieChart.ResetChart();
		// The result includes content itself and nested children, hence the skip. Detaching each
		// item first takes it out of the layout at once, since Destroy only acts at frame end.
		var items = content.GetComponentsInChildren<RectTransform>();
		foreach (var item in items)
		{
			if (item == null || item == content) continue;
			item.SetParent(null);
			Destroy(item.gameObject);
		}

		// Scrolls back to the top of the list.
		userView.normalizedPosition = new Vector2(0, 1);
	}

	private UIStatDateItem AddDateItem(DateTime dateTime)
	{
		GameObject dateItemObj = Instantiate(itemDatePrefab);
		var date = dateItemObj.GetComponent<UIStatDateItem>().Init(dateTime);
		dateItemObj.transform.SetParent(content.transform);
		dateItemObj.transform.localScale = Vector3.one;
		dateItemObj.transform.SetAsFirstSibling();
		return date;
	}

	/// <summary>
	/// Zero, Plus, Minus and Multiply items give one row showing their summed count. A GuessNumber
	/// item gives up to two rows, one per nonzero count. Other types give none. calculateId must
	/// index within calculateImages.
	/// </summary>
	private void AddSingleDateItem(StatItem item)
	{
		if (item.gameType == GameType.Zero || item.gameType == GameType.Plus || item.gameType == GameType.Minus || item.gameType == GameType.Multiply)
		{
			var itemObj = Instantiate(itemSingleDatePrefab);
			itemObj.GetComponent<UIStatSingleDateItem>().Init(item.dateTime.ToShortTimeString(),
				(int)item.capacity, Session.GetLanguageString("MiniGameName" + (int) item.gameType),
				item.speed, item.theme, item.correctAnswers + item.incorrectAnswers, calculateImages[item.calculateId], resultImages[item.isCorrect ? 1 : 0]);
			itemObj.transform.SetParent(content.transform);
			itemObj.transform.localScale = Vector3.one;
		}
		else if (item.gameType == GameType.GuessNumber)
		{
			if (item.correctAnswers > 0)
			{
				var itemObj = Instantiate(itemSingleDatePrefab);
				itemObj.GetComponent<UIStatSingleDateItem>().Init(item.dateTime.ToShortTimeString(),
					(int) item.capacity, Session.GetLanguageString("MiniGameName" + (int) item.gameType),
					item.speed, item.theme, item.correctAnswers, calculateImages[item.calculateId], resultImages[1]);
				itemObj.transform.SetParent(content.transform);
				itemObj.transform.localScale = Vector3.one;	
			}

			if (item.incorrectAnswers > 0)
			{
				var itemObj = Instantiate(itemSingleDatePrefab);
				itemObj.GetComponent<UIStatSingleDateItem>().Init(item.dateTime.ToShortTimeString(),
					(int) item.capacity, Session.GetLanguageString("MiniGameName" + (int) item.gameType),
					item.speed, item.theme, item.incorrectAnswers, calculateImages[item.calculateId], resultImages[0]);
				itemObj.transform.SetParent(content.transform);
				itemObj.transform.localScale = Vector3.one;
			}	
		}
	}
}
