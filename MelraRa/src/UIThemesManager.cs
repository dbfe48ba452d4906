/*
 * Drives the theme-selection screen for the soroban game types. The chosen theme ids live in the
 * shared GameSettings list ThemeIds, and its first entry is the primary theme. A click on the
 * themes gear calls ThemePanelActive(true), which shows the panel for the current game type and
 * paints the main buttons. For PlusMinus, Plus and Minus, a first submit fixes the primary theme
 * and moves to a second stage where extra themes and options are picked; a second submit writes
 * the options and closes. GuessNumber uses one stage with its own panel. OnClose restores the
 * camera and screen and rotates this object back.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIThemesManager : Singleton<UIThemesManager>
{
    public RectTransform standartSettingsPanel;
    public RectTransform themePlusAndMinusPanel;
    public RectTransform themePlusMinusPanel;
    public RectTransform themeGuessNumberPanel;
    public RectTransform additionalPlusAndMinusOptionPanel;
    public RectTransform additionalPlusMinusOptionPanel;
    public Button randomBtn;
    public Sprite abacusSprite;
    public Sprite brainSprite;
    public Button[] brainBtn;
    public Button[] oneStringBtn;
    public Button[] showGlyphsBtn;
    public Button[] allThemesBtn;
    public Toggle[] symmetryToggles;
    public Toggle[] roundingToggles;
    public Toggle fiftyToggle;
    public TextMeshProUGUI fiftyText;
    public Toggle hundredToggle;
    public TextMeshProUGUI hundredText;
    public Toggle fourHundredToggle;
    public TextMeshProUGUI fourHundredText;
    public Toggle fiveHundredToggle;
    public TextMeshProUGUI fiveHundredText;
    public Color normalColor;
    public Color disabledColor;
    /// <summary>
    /// Its OnClicked event opens the theme screen; the handler is added in Start and removed in
    /// OnDestroy.
    /// </summary>
    public ThemesGear2D themesGear;

    /// <summary>
    /// False during the first stage, when the primary theme is picked, and true once the first
    /// submit moves to the second stage; it is reset whenever the panel closes.
    /// </summary>
    private bool primaryThemeChosen;
    private GameSettings gameSettings;
    private RectTransform activePanel;
    /// <summary>
    /// Language key of the current header, read again by UpdateHeaderText when the language
    /// changes.
    /// </summary>
    private string activeHeader;
    /// <summary>
    /// Keeps Session.OnLanguageChange from being subscribed twice across enable and disable cycles.
    /// </summary>
    private bool langChangeSubscribed;
    /// <summary>
    /// Theme clicked during the first stage, or -1 when none; OnSubmitThemes compares it with the
    /// primary theme and then resets it.
    /// </summary>
    private int clickedThemeId = -1;
    /// <summary>
    /// Primary theme as clamped by SetMainThemeButtons, to 0–24 for PlusMinus or 0–12 otherwise;
    /// OnSubmitThemes uses it as the fallback primary.
    /// </summary>
    private int defaultThemeId;

    public override void Start()
    {
        // OnEnable runs before Start, so both fetch the settings lazily from DisplayController.
        if (!gameSettings)
        {
            gameSettings = Singleton<DisplayController>.I.gameSettings;
        }
        if (themesGear)
        {
            themesGear.OnClicked += ThemesIconClicked;
        }
        primaryThemeChosen = false;

        // Hidden here directly because ThemePanelActive only touches these panels for signed-in,
        // non-guest sessions.
        additionalPlusAndMinusOptionPanel.gameObject.SetActive(false);
        additionalPlusMinusOptionPanel.gameObject.SetActive(false);

        ThemePanelActive(false);
    }

    private void OnEnable()
    {
        if (!gameSettings)
        {
            gameSettings = Singleton<DisplayController>.I.gameSettings;
        }
        if (!langChangeSubscribed)
        {
            Session.OnLanguageChange += UpdateLanguage;
            langChangeSubscribed = true;
        }
        // The All-themes buttons start hidden, and SetImprovedThemesButtons shows them in the
        // second stage for non-PlusMinus types; their tint is then refreshed from the current
        // selection.
        ToggleAllThemesButtons(false);
        UpdateAllThemesBtn();
    }

    private void OnDisable()
    {
        if (langChangeSubscribed)
        {
            Session.OnLanguageChange -= UpdateLanguage;
            langChangeSubscribed = false;
        }
    }

    private void OnDestroy()
    {
        if (themesGear)
        {
            themesGear.OnClicked -= ThemesIconClicked;
        }
    }

    /// <summary>
    /// Hides the panels, returns the camera to the pre-game place and re-enables the gear so it can
    /// be clicked again. It then opens the screen for the game type and starts easing the rotation
    /// back to identity.
    /// </summary>
    public void OnClose()
    {
        ThemePanelActive(false);
        SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);
        themesGear.enabled = true;
        if (gameSettings.GameType == GameType.Multiply)
        {
            Singleton<UIPrimeController>.I.GoSorobanMultiply(true);
        }
        else if (gameSettings.GameType == GameType.GuessNumber)
        {
            Singleton<UIPrimeController>.I.GoGuessNumber();
        }
        else
        {
            Singleton<UIPrimeController>.I.GoSoroban();
        }
        StartCoroutine(DeactivateThemes());
    }

    public void ToggleOneString()
    {
        gameSettings.OneString = !gameSettings.OneString;
    }

    public void ToggleBrain()
    {
        // Flips CalculateId between 0 and 1; any other value becomes 1.
        gameSettings.CalculateId = gameSettings.CalculateId == 1
            ? 0
            : 1;
    }

    public void ToggleRandom()
    {
        gameSettings.RandomNumbers = !gameSettings.RandomNumbers;
    }

    public void ToggleGlyphs()
    {
        gameSettings.ShowGlyphs = !gameSettings.ShowGlyphs;
    }

    public void ToggleAllThemes()
    {
        // The selection counts as complete when its size equals primary+1, meaning every theme
        // 0..primary is present; for example, primary 3 with {3,0,1,2} has count 4. The list is
        // cut back to the primary alone, and themes 0 to primary-1 are added back only if the
        // selection was not complete before.
        bool allSelected = gameSettings.ThemeIds.Count == gameSettings.ThemeIds[0] + 1;
        if (gameSettings.ThemeIds.Count > 1)
        {
            gameSettings.ThemeIds.RemoveRange(1, gameSettings.ThemeIds.Count - 1);
        }
        if (!allSelected)
        {
            for (int i = 0; i < gameSettings.ThemeIds[0]; i++)
            {
                gameSettings.AddTheme(i);
            }
        }
        SetImprovedThemesButtons(gameSettings.ThemeIds.ToArray());
        UpdateAllThemesBtn();
    }

    public void ResetThemesAdditionalOptions()
    {
        // Turns off both toggle groups and the fifty and hundred toggles.
        foreach (var t in symmetryToggles)
        {
            t.isOn = false;
        }
        foreach (var t in roundingToggles)
        {
            t.isOn = false;
        }
        foreach (var t in roundingToggles)
        {
            t.isOn = false;
        }
        hundredToggle.isOn = false;
        fiftyToggle.isOn = false;
    }

    /// <summary>
    /// Repaints the main buttons as if preset were the primary, which also updates defaultThemeId;
    /// ThemeIds itself is not changed.
    /// </summary>
    public void UpdateThemes(int preset)
    {
        SetMainThemeButtons(preset);
    }

    public void OnSubmitThemes()
    {
        // GuessNumber has no second stage, so the selection is sorted and the screen closes at
        // once.
        if (gameSettings.GameType == GameType.GuessNumber)
        {
            primaryThemeChosen = true;
            gameSettings.ThemeIds.Sort();
            OnClose();
        }
        else
        {
            if (primaryThemeChosen)
            {
                gameSettings.OptypeStr = string.Empty;
                gameSettings.OpnumStr = string.Empty;

                // Any checked symmetry toggle sets the type, and a checked rounding toggle, tested
                // afterwards, overrides it; with neither checked, OptypeStr stays empty.
                foreach (var toggle in symmetryToggles)
                {
                    if (toggle.isOn)
                    {
                        gameSettings.OptypeStr = "symmetry";
                        break;
                    }
                }
                foreach (var toggle in roundingToggles)
                {
                    if (toggle.isOn)
                    {
                        gameSettings.OptypeStr = "rounding";
                        break;
                    }
                }

                // Only toggles made interactable by UpdateOpNumToggles count, and later checks
                // override earlier ones; with Capacity.Two and both four-hundred and five-hundred
                // on, the result is five_hundred.
                if (fiftyToggle.interactable && fiftyToggle.isOn)
                {
                    gameSettings.OpnumStr = "fifty";
                }
                if (hundredToggle.interactable && hundredToggle.isOn)
                {
                    gameSettings.OpnumStr = "hundred";
                }
                if (fourHundredToggle.interactable && fourHundredToggle.isOn)
                {
                    gameSettings.OpnumStr = "four_hundred";
                }
                if (fiveHundredToggle.interactable && fiveHundredToggle.isOn)
                {
                    gameSettings.OpnumStr = "five_hundred";
                }
                Debug.Log("Optype: " + gameSettings.OptypeStr + ", Opnum: " + gameSettings.OpnumStr);
                OnClose();
            }
            else
            {
                // First submit: the game type's panel becomes active with the second-stage header.
                primaryThemeChosen = true;
                if (gameSettings.GameType == GameType.PlusMinus)
                {
                    activePanel = themePlusAndMinusPanel;
                }
                else
                {
                    activePanel = themePlusMinusPanel;
                }

                activeHeader = "SorobanPanelTopicHeadText2";

                UpdateHeaderText();

                // With a single theme, the primary is replaced by defaultThemeId unless it is the
                // theme clicked in this stage. For example, a click on 5 keeps 5; with no click,
                // clickedThemeId is -1, so any non-negative primary takes defaultThemeId.
                if (gameSettings.ThemeIds.Count == 1)
                {
                    if ((gameSettings.ThemeIds[0] == 0 && clickedThemeId < 0) || gameSettings.ThemeIds[0] != clickedThemeId)
                    {
                        gameSettings.ThemeIds[0] = defaultThemeId;
                    }
                }
                // Cleared so the next first stage starts with no recorded click.
                clickedThemeId = -1;
                SetImprovedThemesButtons(gameSettings.ThemeIds.ToArray());

                if (gameSettings.GameType == GameType.Plus || gameSettings.GameType == GameType.Minus)
                {
                    // On entering the second stage, Plus and Minus call OnCapacityPress(0) on the
                    // same settings object that gameSettings refers to.
                    Singleton<DisplayController>.I.gameSettings.OnCapacityPress(0);
                }
            }
        }

        // Runs on every submit, in both stages and for every game type.
        Singleton<Session>.I.SetHomeworkId(gameSettings.GameType);
    }

    public void UpdateRandomBtn(bool value)
    {
        UpdateColor(randomBtn, value);
    }

    public void UpdateBrainBtn(bool value)
    {
        foreach (var btn in brainBtn)
        {
            // The second Image found under each button gets the brain or abacus sprite, and its
            // label gets the matching localized string.
            btn.GetComponentsInChildren<Image>()[1].sprite = value ? brainSprite : abacusSprite;
            btn.GetComponentInChildren<TextMeshProUGUI>(true).text = Session.GetLanguageString(value ? "Brain" : "Eabacus");
        }
    }

    public void UpdateOneStringBtn(bool value)
    {
        UpdateArrayBtnColor(oneStringBtn, value);
    }

    public void UpdateShowGlyphsBtn(bool value)
    {
        UpdateArrayBtnColor(showGlyphsBtn, value);
    }

    /// <summary>
    /// Opens the theme screen when isActive is true and closes it when false. All three theme
    /// panels are hidden first, and then only the game type's panel follows isActive; the standard
    /// settings panel takes the opposite state.
    /// </summary>
    public void ThemePanelActive(bool isActive)
    {
        standartSettingsPanel.gameObject.SetActive(!isActive);
        themePlusAndMinusPanel.gameObject.SetActive(false);
        themePlusMinusPanel.gameObject.SetActive(false);
        themeGuessNumberPanel.gameObject.SetActive(false);
        if (gameSettings.GameType == GameType.PlusMinus)
        {
            activePanel = themePlusAndMinusPanel;
        }
        else if (gameSettings.GameType == GameType.GuessNumber)
        {
            activePanel = themeGuessNumberPanel;
            // GuessNumber buttons are repainted from ThemeIds on both open and close.
            SetGuessNumberThemesButtons(gameSettings.ThemeIds.ToArray());
        }
        else
        {
            activePanel = themePlusMinusPanel;
        }

        activePanel.gameObject.SetActive(isActive);
        // The extra option panels appear only when a Session exists, the user is not a guest and
        // the game type is not GuessNumber.
        if (Singleton<Session>.CheckInstance() && !Singleton<Session>.I.IsGuest && gameSettings.GameType != GameType.GuessNumber)
        {
            if (gameSettings.GameType == GameType.PlusMinus)
            {
                additionalPlusAndMinusOptionPanel.gameObject.SetActive(isActive);
            }
            if (gameSettings.GameType == GameType.Plus || gameSettings.GameType == GameType.Minus)
            {
                additionalPlusMinusOptionPanel.gameObject.SetActive(isActive);
            }
        }

        // Closing ends here; the stage flag is reset so the next open starts at the primary
        // choice.
        if (!isActive)
        {
            primaryThemeChosen = false;
            ToggleAllThemesButtons(false);
            return;
        }

        UpdateOpNumToggles();

        activeHeader = "SorobanPanelTopicHeadText1";

        UpdateHeaderText();

        // The first stage highlights every theme up to the current primary.
        SetMainThemeButtons(gameSettings.ThemeIds[0]);
    }

    private void UpdateOpNumToggles()
    {
        // Fifty and hundred can be used only with Capacity.One, and four-hundred and five-hundred
        // only with Capacity.Two; each label takes normalColor or disabledColor to match.
        fiftyToggle.interactable = gameSettings.Capacity == Capacity.One;
        hundredToggle.interactable = gameSettings.Capacity == Capacity.One;
        fourHundredToggle.interactable = gameSettings.Capacity == Capacity.Two;
        fiveHundredToggle.interactable = gameSettings.Capacity == Capacity.Two;

        fiftyText.color = fiftyToggle.interactable ? normalColor : disabledColor;
        hundredText.color = hundredToggle.interactable ? normalColor : disabledColor;
        fourHundredText.color = fourHundredToggle.interactable ? normalColor : disabledColor;
        fiveHundredText.color = fiveHundredToggle.interactable ? normalColor : disabledColor;
    }

    private void UpdateLanguage()
    {
        UpdateHeaderText();
    }

    private void UpdateHeaderText()
    {
        // Does nothing until a panel has been chosen; otherwise it writes the localized
        // activeHeader into the panel's child named HeadText.
        if (activePanel != null)
        {
            activePanel.Find("HeadText").GetComponent<TextMeshProUGUI>().text = Session.GetLanguageString(activeHeader);
        }
    }

    public void OnThemeChoosen(int levelId)
    {
        // A theme click follows a different rule for each game type and stage, and the All-themes
        // tint is refreshed afterwards.
        if (gameSettings.GameType == GameType.GuessNumber)
        {
            clickedThemeId = levelId;
            // GuessNumber toggles the theme, but removes it only while more than two are selected;
            // otherwise AddTheme is called, even for an id already present.
            if (gameSettings.ThemeIds.Contains(levelId) && gameSettings.ThemeIds.Count > 2)
            {
                gameSettings.ThemeIds.Remove(levelId);
            }
            else
            {
                gameSettings.AddTheme(levelId);
            }
            SetGuessNumberThemesButtons(gameSettings.ThemeIds.ToArray());
        }
        else
        {
            if (primaryThemeChosen)
            {
                // In the second stage the primary theme cannot be toggled off.
                if (gameSettings.ThemeIds[0] == levelId)
                {
                    return;
                }

                if (gameSettings.ThemeIds.Contains(levelId))
                {
                    gameSettings.ThemeIds.Remove(levelId);
                }
                else if(gameSettings.GameType != GameType.PlusMinus || gameSettings.ThemeIds.Count < 5)
                {
                    gameSettings.AddTheme(levelId);
                }

                SetImprovedThemesButtons(gameSettings.ThemeIds.ToArray());
            }
            else
            {
                // First stage: the clicked theme becomes the only selection and is remembered for
                // OnSubmitThemes.
                gameSettings.ThemeIds.Clear();
                gameSettings.AddTheme(levelId);
                clickedThemeId = levelId;
                SetMainThemeButtons(gameSettings.ThemeIds[0]);
            }
        }
        UpdateAllThemesBtn();
    }

    private void ThemesIconClicked()
    {
        // Opens the screen only when Session allows settings and the game type is PlusMinus, Plus,
        // Minus or GuessNumber; any other click is ignored.
        if (Singleton<Session>.I.SettingsAvailable)
        {
            if (gameSettings.GameType == GameType.PlusMinus || gameSettings.GameType == GameType.Plus || gameSettings.GameType == GameType.Minus || gameSettings.GameType == GameType.GuessNumber)
            {
                SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.Settings);
                // Runs before ThemePanelActive(true), which builds the buttons and reads Session's
                // topic limits.
                Singleton<Session>.I.UpdateMaxTopicIds();
                ThemePanelActive(true);

                Singleton<UIPrimeController>.I.GoEmpty();
            }
        }
    }

    private void SetMainThemeButtons(int levelId)
    {
        // Uses the PlusMinus panel, or the Plus/Minus panel for every other type, sorted by
        // UIThemeBtn's own ordering. Ids up to levelId turn white and the rest grey, and all
        // buttons are interactable unless the user is a graduate.
        List<UIThemeBtn> buttons = new List<UIThemeBtn>();
        if (gameSettings.GameType == GameType.PlusMinus)
        {
            buttons.AddRange(themePlusAndMinusPanel.GetComponentsInChildren<UIThemeBtn>());
        }
        else
        {
            buttons.AddRange(themePlusMinusPanel.GetComponentsInChildren<UIThemeBtn>());
        }

        buttons.Sort();
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].GetComponent<Button>().interactable = !Singleton<Session>.I.IsGraduate;
            UpdateColor(buttons[i], (buttons[i].id <= levelId));
        }

        // Every button from an index limit upward is then locked, whatever the graduate check set.
        switch (gameSettings.GameType)
        {
            case GameType.PlusMinus:
                // For PlusMinus the limit is MaxTopicId+1 but at least 8, and 4 for guests; for
                // example, MaxTopicId 10 unlocks indices 0–10, while MaxTopicId 3 still unlocks
                // 0–7.
                int maxPMTopic = Session.MaxTopicId + 1;
                if (maxPMTopic < 8)
                {
                    maxPMTopic = 8;
                }
                if (Singleton<Session>.I.IsGuest)
                {
                    maxPMTopic = 4;
                }
                for (int i = maxPMTopic; i < buttons.Count; i++)
                {
                    buttons[i].GetComponent<Button>().interactable = false;
                }
                break;
            case GameType.Plus:
                // Plus and Minus unlock buttons up to the index that GameHelper derives from
                // MaxHomeworkId.
                for (int i = GameHelper.GetMaxHomeworkId(Singleton<Session>.I.MaxHomeworkId) + 1; i < buttons.Count; i++)
                {
                    buttons[i].GetComponent<Button>().interactable = false;
                }
                break;
            case GameType.Minus:
                for (int i = GameHelper.GetMaxHomeworkId(Singleton<Session>.I.MaxHomeworkId) + 1; i < buttons.Count; i++)
                {
                    buttons[i].GetComponent<Button>().interactable = false;
                }
                break;
        }
        // For example, levelId 30 gives 24 on PlusMinus and 12 otherwise, and a negative levelId
        // gives 0.
        defaultThemeId = Mathf.Clamp(levelId, 0, gameSettings.GameType == GameType.PlusMinus ? 24 : 12);
    }

    private void SetImprovedThemesButtons(int[] ids)
    {
        // Paints the second stage: a button is interactable only if its id is at most the primary
        // ids[0] and the user is not a graduate, and selected ids turn white. Ids index the sorted
        // list directly, so each button's sorted position must equal its id.
        List<UIThemeBtn> buttons = new List<UIThemeBtn>();
        if (gameSettings.GameType == GameType.PlusMinus)
        {
            buttons.AddRange(themePlusAndMinusPanel.GetComponentsInChildren<UIThemeBtn>());
        }
        else
        {
            buttons.AddRange(themePlusMinusPanel.GetComponentsInChildren<UIThemeBtn>());
            // All-themes buttons are shown only for non-PlusMinus types.
            ToggleAllThemesButtons(true);
        }

        buttons.Sort();
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].GetComponent<Button>().interactable = buttons[i].id <= ids[0] && !Singleton<Session>.I.IsGraduate;
            buttons[i].GetComponent<Image>().color = Color.grey;
        }
        for (int i = 0; i < ids.Length; i++)
        {
            buttons[ids[i]].GetComponent<Image>().color = Color.white;
        }
    }

    private void SetGuessNumberThemesButtons(int[] ids)
    {
        // This painter matches buttons by id, so their order does not change the result.
        List<UIThemeBtn> buttons = new List<UIThemeBtn>(themeGuessNumberPanel.GetComponentsInChildren<UIThemeBtn>());
        buttons.Sort();
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].GetComponent<Image>().color = Color.grey;
            for (int j = 0; j < ids.Length; j++)
            {
                if (buttons[i].id == ids[j])
                {
                    buttons[i].GetComponent<Image>().color = Color.white;
                    break;
                }
            }
        }
    }

    private void UpdateAllThemesBtn()
    {
        // Returns when nothing is selected, since ThemeIds[0] is read below; otherwise white means
        // every theme 0..primary is chosen, the same test as in ToggleAllThemes.
        if (gameSettings.ThemeIds == null || gameSettings.ThemeIds.Count == 0)
        {
            return;
        }
        var allActive = gameSettings.ThemeIds.Count == gameSettings.ThemeIds[0] + 1;
        UpdateArrayBtnColor(allThemesBtn, allActive);
    }

    private void UpdateArrayBtnColor(Button[] btns, bool isActive)
    {
        foreach (var btn in btns)
        {
            UpdateColor(btn, isActive);
        }
    }

    private void UpdateColor(Component b, bool isActive)
    {
        // When the hierarchy holds more than one Image, the second one found is tinted, otherwise
        // the only one; white means active and grey inactive.
        int i = 0;
        var images = b.GetComponentsInChildren<Image>();
        if (images.Length > 1)
        {
            i = 1;
        }
        images[i].color = isActive ? Color.white : Color.grey;
    }

    private IEnumerator ActivateThemes()
    {
        float timer = 1.0f;
        Quaternion final = transform.localRotation;
        final.eulerAngles += Vector3.up * 180;
        while (timer > 0)
        {
            timer -= Time.deltaTime;
            transform.localRotation = Quaternion.Slerp(transform.localRotation, final, Time.deltaTime * 10);
            yield return new WaitForEndOfFrame();
        }
        transform.localRotation = final;
        yield break;
    }

    private IEnumerator DeactivateThemes()
    {
        // Eases this object's rotation toward identity for about one second, covering 10·deltaTime
        // of the remaining angle each frame. It then snaps exactly to identity in case the easing
        // fell short.
        float timer = 1.0f;
        Quaternion final = Quaternion.identity;

        while (timer > 0)
        {
            timer -= Time.deltaTime;
            transform.localRotation = Quaternion.Slerp(transform.localRotation, final, Time.deltaTime * 10);
            yield return new WaitForEndOfFrame();
        }
        transform.localRotation = final;
        yield break;
    }

    private void ToggleAllThemesButtons(bool val)
    {
        for (int i = 0; i < allThemesBtn.Length; i++)
        {
            allThemesBtn[i].gameObject.SetActive(val);
        }
    }
}
