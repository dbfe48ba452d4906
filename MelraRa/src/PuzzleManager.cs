/*
 * Drives the puzzle card view. It gets the current card from Session, loads the card's picture,
 * cuts it into a 3 by 2 jigsaw and shows only the pieces the card marks. The steps are chained
 * through callbacks. With the old API a card id leads to a card info request and then a texture
 * request, while the new API requests the texture straight from the card's icons. RequestStat runs
 * a separate chain that gathers student cards and the current card into _stats before calling the
 * stored callback. Clicks toggle the camera between the puzzle close-up and the previous place.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Utils;
using JetBrains.Annotations;

#pragma warning disable

public class PuzzleManager : Singleton<PuzzleManager>
{
	#region Variables

	public int puzzleLayer = 11;
	/// <summary>
	/// Replaced whole by AllCardsStudentCallback. GetCard searches it, and its entries are the same
	/// objects whose isOpen UpdateStats writes.
	/// </summary>
	[NonSerialized] public List<CardResponse> allCards = new List<CardResponse>();
	public TMP_Text userName;

	public GameObject warningPanel;
	public TextMeshProUGUI warningText;
	public GameObject arWarningPanel;
	public TextMeshProUGUI arWarningText;
	public ARManager arManager;
	public GameObject closeButton;
	public GameObject closeCanvas;
	public GameObject enableButton;
	public Button settingsButton;

	public Jigsaw jigsaw;

	CardResponse currentCard;
	/// <summary>
	/// The place a click returns to when leaving the puzzle close-up; it is set only when entering
	/// the close-up.
	/// </summary>
	SceneCameraPlace prevCameraPlace;
	/// <summary>
	/// The card whose picture was last built into the jigsaw; CurrentCardCallback compares against
	/// it to skip rebuilding.
	/// </summary>
	CardResponse prevCard;

	[Multiline] public string boldText;
	[Multiline] public string androidMarketLink;
	[Multiline] public string iOSMarketLink;

	private List<CardResponse> _stats = new List<CardResponse>();
	/// <summary>
	/// Stays set after RequestStat; while it is non-null, CurrentCardCallback never takes its early
	/// return.
	/// </summary>
	Action<CardResponse[], bool> statCallback;
	private ScreenOrientation _cachedOrientation;
	private static bool IsQuavivexAR => true;

	public bool ARSupport => false;

	#endregion

	#region Public methods

	public void LoadAnimation(int numericValue)
	{
		arManager.LoadAnimation(numericValue);
	}

	public void UpdatePuzzle()
	{
		Session.I?.RequestCurrentCard(CurrentCardCallback);
	}

	public void UpdatePuzzle(CardResponse card)
	{
		if (Session.IsNewApi)
		{
			// New-API cards carry Id and Icons, so the texture is requested directly without a
			// card info round trip.
			if (string.IsNullOrEmpty(card?.Id)) return;
			
			currentCard = card;
			Session.I.RequestTexture(card.Icons, CardTextureCallback);
		}
		else
		{
			if (!string.IsNullOrEmpty(card?._id))
			{
				currentCard = card;
				Session.I.RequestCardInfo(card._id, CardInfoCallback);
			}
		}
	}

	private void Generate(int width, int height) => jigsaw.Generate(width, height);

	void OnMouseUp()
	{
		// Clicks that land on UI are ignored, so buttons over the puzzle don't also move the
		// camera.
		if (EventSystem.current.IsPointerOverGameObject())
		{
			return;
		}

		if (SceneCamera.Instance.CurrentCameraPlace == SceneCameraPlace.GameActionOverallView)
		{
			return;
		}

		if (SceneCamera.Instance.CurrentCameraPlace == SceneCameraPlace.Puzzle)
		{
			SceneCamera.Instance.SetCameraPlace(prevCameraPlace, null, CameraSpeed.Normal);
			closeButton.SetActive(true);
			SetActiveVuforiaButton(true);
		}
		else
		{
			prevCameraPlace = SceneCamera.Instance.CurrentCameraPlace;
			SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.Puzzle, null, CameraSpeed.Normal);
			closeButton.SetActive(false);
			SetActiveVuforiaButton(false);
		}
	}

	private void OpenCard(int[] puzzles)
	{
		if (puzzles == null) return;

		// Entry i maps to child i of the jigsaw, and a non-zero entry shows that piece:
		// {1,0,1,0,0,0} shows children 0 and 2 and hides the rest. The jigsaw needs at least as
		// many children as there are entries.
		for (int i = 0; i < puzzles.Length; i++)
		{
			var targeTransform = jigsaw.transform.GetChild(i);
			OpenHierarchy(targeTransform, puzzles[i] != 0);
		}
	}

	private void OpenHierarchy(Transform targeTransform, bool flag)
	{
		// The true argument includes inactive descendants, and the result includes targeTransform
		// itself, so the whole piece is toggled and moved to puzzleLayer.
		var transforms = targeTransform.GetComponentsInChildren<Transform>(true);
		foreach (var t in transforms)
		{
			t.gameObject.SetActive(flag);
			t.gameObject.layer = puzzleLayer;
		}
	}

	void OnEnable()
	{
		// Runs only when ARSupport is true; the English text is used when no localized ArWarning
		// string exists.
		if (ARSupport)
		{
			var arWarningString = Session.GetLanguageString("ArWarning");
			arWarningPanel.SetActive(true);
			arWarningText.text = string.IsNullOrEmpty(arWarningString)
				? "Be careful and do not leave children unattended when using the AR mode on the phone"
				: arWarningString;
			settingsButton.onClick.AddListener(() => Singleton<UIPublicPanel>.I.ToggleSettings(true));
		}
	}

	private void UpdateJigsaw(Texture2D pic)
	{
		prevCard = currentCard;

		const int WIDTH = 3;
		const int HEIGHT = 2;

		// The picture is stretched to the grid before Generate builds the pieces; OpenCard runs
		// last because it indexes the children that Generate creates.
		jigsaw.pic = pic.StretchToPuzzle(WIDTH, HEIGHT);
		Generate(WIDTH, HEIGHT);
		OpenCard(currentCard?.Puzzles);
	}

	public CardResponse GetCard(int numericValue)
	{
		CardResponse card = null;

		// Codes 65 through 67 always give null. Other codes give the first card with that ARCode,
		// but only if a teacher issued it or the user is a teacher.
		if (numericValue < 65 || numericValue > 67)
		{
			card = allCards.Find(response =>
				response.ARCode == numericValue &&
				(!String.IsNullOrEmpty(response.issued_teacher) || Session.I.IsTeacher));
		}

		return card;
	}

	public void OnExit() => GameHelper.SceneLoad("Soroban", OnLoaded);

	public void SetActiveVuforiaButton(bool flag) => enableButton.SetActive(flag);

	public void ToggleVuforia(bool flag)
	{
		if (ARSupport)
		{
			if (IsQuavivexAR)
			{
				arWarningPanel.SetActive(flag);
				closeCanvas.SetActive(!flag);
				arManager.gameObject.SetActive(flag);
				settingsButton.gameObject.SetActive(flag);
				Singleton<UIPublicPanel>.I.SetVisibleSettingsButton(!flag);
				Screen.autorotateToPortrait = flag;
				Screen.autorotateToPortraitUpsideDown = flag;
				// Setting a concrete orientation first snaps the screen to the device pose, and
				// AutoRotation then follows the device within the autorotate flags. With flag
				// false, a portrait device maps to LandscapeLeft.
				Screen.orientation = GetCurrentOrientation(flag);
				Screen.orientation = ScreenOrientation.AutoRotation;

				ScreenOrientation GetCurrentOrientation(bool allowPortret) => Input.deviceOrientation switch
				{
					DeviceOrientation.LandscapeLeft => ScreenOrientation.LandscapeLeft,
					DeviceOrientation.LandscapeRight => ScreenOrientation.LandscapeRight,
					DeviceOrientation.Portrait => allowPortret ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft,
					DeviceOrientation.PortraitUpsideDown => allowPortret ? ScreenOrientation.PortraitUpsideDown : ScreenOrientation.LandscapeLeft,
					_ => ScreenOrientation.LandscapeLeft
				};
			}
			else
			{
				Session.I.LaunchArUrl();
			}
		}
		else
		{
			UpdateWarning();
			warningPanel.SetActive(true);
		}
	}
	#endregion

	#region Private methods
	void AllCardsStudentCallback(CardResponse[] cards)
	{
		if (cards != null && cards.Length > 0)
		{
			// Null or empty results keep the previous list; received cards enter _stats as open
			// without firing the callback yet.
			allCards = new List<CardResponse>(cards);
			UpdateStats(cards, true);
		}
		// The chain always continues to the current card, because CurrentCardForStatsCallback or
		// its follow-up is what invokes statCallback.
		Session.I.RequestCurrentCard(CurrentCardForStatsCallback);
	}

	void CardInfoCallback(CardResponse card)
	{
		Session.I.RequestTexture(card.icons, CardTextureCallback);
	}

	void CardTextureCallback(Texture2D texture2D)
	{
		UpdateJigsaw(texture2D);
	}

	void CurrentCardCallback(CardResponse card)
	{
		// Skips the rebuild when the same id comes back with an equal puzzle sum (say 4 and 4) and
		// no stats callback is set.
		if (prevCard != null && card != null && prevCard._id == card._id
							 && prevCard.puzzles?.Sum() == card.puzzles?.Sum()
							 && statCallback == null)
		{
			return;
		}

		currentCard = card;
		UpdatePuzzle(card);
	}

	void OnLoaded(AsyncOperation param)
	{
		Session.I.OnMainSceneLoaded(false);
	}
	
	public void RequestStat(Action<CardResponse[], bool> callback)
	{
		statCallback = callback;
		_stats.Clear();
		Session.I?.RequestAllCardsStudent(AllCardsStudentCallback);
	}
	
	void CardInfoForStatsCallback(CardResponse card)
	{
		// The current card is added as not open, and this step delivers the gathered stats.
		UpdateStats(new[] { card }, false, true);
	}
	
	void CurrentCardForStatsCallback(CardResponse card)
	{
		if (string.IsNullOrEmpty(card?._id))
		{
			// With no current card, the stats gathered so far are delivered as they are.
			UpdateStats(null, false, true);
			return;
		}

		Session.I.RequestCardInfo(card._id, CardInfoForStatsCallback);
	}
	
	void UpdateStats([CanBeNull] CardResponse[] cards, bool isOpen, bool callback = false)
	{
		// Null entries are dropped and isOpen is written on the shared card objects; the callback
		// receives a copy of _stats.
		cards = cards?.Where(response => response != null).ToArray();
		
		if (_stats == null) _stats = new List<CardResponse>();

		if (cards != null)
		{
			foreach (var cardResponse in cards)
			{
				cardResponse.isOpen = isOpen;
			}

			_stats.AddRange(cards);
		}

		if (callback)
		{
			statCallback?.Invoke(_stats.ToArray(), true);
			
		}
	}
	#endregion

	public override void Start()
	{
		base.Start();
		Singleton<UIPublicPanel>.I.SetUserName(Session.I?.UserName);
		userName.text = Session.I?.UserName;
		SetActiveVuforiaButton(true);
		Singleton<UIPrimeController>.I?.GoLoadingPanel(false);

		// Only the old API pulls the current card at start; with the new API nothing is requested
		// here.
		if (Session.IsOldApi)
		{
			UpdatePuzzle();
		}
	}

	public void UpdateWarning()
	{
		var arHint = "ARHint";
		// The tokens QuavivexAR, Android and iOS in the localized ARHint text are replaced, in
		// that order, with a new line plus boldText and with the two store links.
		var value = Session.GetLanguageString(arHint).Replace("QuavivexAR", "\n" + boldText).Replace("Android", androidMarketLink).Replace("iOS", iOSMarketLink);
		warningText.text = value;
	}
	
}
