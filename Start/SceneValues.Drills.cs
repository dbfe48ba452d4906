// The values the Soroban scene's file gives the drills' table and settings board, which the drill jobs cannot run without.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

sealed partial class SceneValues
{
    // The olympiad item's manager, the game type indicators, the one settings board (which the abacus shares) with its
    // multiplier buttons, and the topic panels with their buttons.
    static void DrillTable(GameSelection games)
    {
        // The olympiad's six levels (GameHelper.CalculateOlympicId): PlusMinus sets of two examples on the level's topics,
        // the second set adding a harder topic to the first.
        var olympiad = Child(games.transform, typeof(OlympicManager));
        Set(games.standardGames[5], "gameManager", olympiad);
        Set(olympiad, "settings", new[] { (0, 3), (8, 10), (12, 16), (21, 23), (21, 24), (23, 24) }.Select((t, level) =>
        {
            var settings = ScriptableObject.CreateInstance<OlympicSettings>();
            settings.gameType = GameType.PlusMinus;
            settings.capacity = level < 4 ? 1 : 2;
            settings.actions = 3;
            settings.speed = 1f;
            settings.games = new[]
            {
                new OlympicSettings.ThemedGame { gameCount = 2, themeId = t.Item1, improvedIds = new int[0] },
                new OlympicSettings.ThemedGame { gameCount = 2, themeId = t.Item2, improvedIds = new[] { t.Item1 } }
            };
            return settings;
        }).ToArray());
        // One indicator with its trigger per game type, indexed by the type's number.
        var indicator = Find<GameTypeIndicator>();
        indicator.indicators = Enum.GetValues(typeof(GameType)).Cast<int>().Distinct().Select(t => Child(indicator.transform, typeof(BoxCollider)).gameObject).ToArray();
        var display = Find<DisplayController>();
        var settings = display.gameSettings;
        DestroyImmediate(display.abacus.settings.gameObject);
        display.abacus.settings = settings;
        // The multiplication's factor is shown beside the abacus.
        display.abacus.factorText = new[] { Named<TextMesh>(display.abacus.transform, "FactorText") };
        // The multiplier buttons, each labelled with its factor (in the order of AccessStatus.OldMultTopicToNormal's list), on
        // their panel beside the settings board: they are read while the board is hidden.
        var multipliers = Get<RectTransform>(settings, "multnumbersPanel");
        multipliers.SetParent(display.transform, false);
        Set(settings, "multiplierButtons", new[] { 2, 11, 12, 5, 6, 7, 9, 8, 4, 3 }.Select((f, i) =>
        {
            var button = Named<Button>(multipliers, "Multiplier" + f);
            Named<TextMeshProUGUI>(button.transform, "Text").text = f.ToString();
            button.onClick.AddListener(() => settings.MultiplierChange(i));
            return button;
        }).ToArray());
        // The character's animator.
        Find<SorobanAnimator>().gameObject.AddComponent<Animator>();
        // The topic panels: a head text and one button per topic, labelled with the topic's level and typed by its kind
        // (PlusMinus S2..FB9, Plus and Minus the twelve above, as AccessStatus numbers them; guess-number the digits 0..9);
        // a button shows its state in its second image.
        var themes = Find<UIThemesManager>();
        Marked(themes.randomBtn);
        foreach (var (panel, count, first) in new[] { (themes.themePlusAndMinusPanel, 25, 0), (themes.themePlusMinusPanel, 13, 12), (themes.themeGuessNumberPanel, 10, -1) })
        {
            Named<TextMeshProUGUI>(panel, "HeadText");
            for (int i = 0; i < count; i++)
            {
                var button = Marked(Named<Button>(panel, "Theme" + i));
                var theme = button.gameObject.AddComponent<UIThemeBtn>();
                theme.id = i;
                var topic = first < 0 ? i.ToString() : Api.Types.AccessStatus.TopicIdToNew(i + first);
                var level = topic.TrimStart('S', 'B', 'F');
                theme.themeType = first < 0 ? ThemeType.None : (ThemeType)Array.IndexOf(new[] { "", "S", "B", "F", "FB" }, topic.Substring(0, topic.Length - level.Length));
                Named<TextMeshProUGUI>(button.transform, "Text").text = level;
                button.onClick.AddListener(theme.OnClick);
            }
        }
    }

    // The first scene: the answer inputs are saved shown (they set themselves up on waking; the first screen switch hides
    // them), and the drills' answer fields take up to eight characters.
    static void DrillPanels(UIPrimeController prime)
    {
        Numpad(prime.numpadPanel);
        foreach (var input in new Component[] { prime.numpadPanel, prime.olympicInputPanel, prime.keyboardPanel })
            input.gameObject.SetActive(true);
        foreach (var panel in new Component[] { prime.sorobanGamePanel, prime.sorobanMultiplyPanel, prime.guessNumberPanel })
            Get<TMP_InputField>(panel, "answerInput").characterLimit = 8;
        // The statistics list's day row: the date and, per game type, its three counters (e-abacus, mind, simulator).
        var day = Get<GameObject>(prime.sorobanStatPanel, "itemDatePrefab").AddComponent<UIStatDateItem>();
        day.byType = new[] { GameType.PlusMinus, GameType.Plus, GameType.Minus, GameType.Multiply, GameType.GuessNumber }.Select(t => new StatDateItem
        {
            key = t,
            numbers = Enumerable.Range(0, 3).Select(i => Named<TextMeshProUGUI>(day.transform, t.ToString() + i)).ToArray()
        }).ToArray();
        // The olympiad's six answer options, each a button with its number; the ladder's row: position (with its badge),
        // name, answers and time.
        var options = (UIOlympicInput)prime.olympicInputPanel;
        for (int i = 0; i < 6; i++)
        {
            var option = Named<Button>(options.transform, "Option" + i);
            var number = Named<TextMeshProUGUI>(option.transform, "Text");
            option.onClick.AddListener(() => options.OnEnterNumber(number));
        }
        var row = Get<GameObject>(prime.olympicLadder, "ladderItemPrefab").AddComponent<UILadderItem>();
        Named<Image>(Get<TextMeshProUGUI>(row, "playerNumber").transform, "Badge");
        // The day view's row: its label and simulator mark.
        var result = prime.sorobanNewStatPanel._uIDisplayData.itemViewPrefab;
        result.label = Named<TextMeshProUGUI>(result.transform, "label");
        result.simulatorIcon = new GameObject("simulatorIcon");
        result.simulatorIcon.transform.SetParent(result.transform, false);
        // Every fifth right answer in a row earns the dance and the streak bonus.
        Set(Find<Session>(), "winStreakNumber", 5);
    }

    // A numpad's keys, read when it wakes: the digits, each a button with its number, the backspace and the send key.
    static void Numpad(UINumpadInput numpad)
    {
        for (int i = 0; i < 10; i++)
        {
            var key = Named<Button>(numpad.transform, "Key" + i);
            var number = Named<TextMeshProUGUI>(key.transform, "Text");
            number.text = i.ToString();
            key.onClick.AddListener(() => numpad.OnEnterNumber(number));
        }
        Named<Button>(numpad.transform, "Backspace").onClick.AddListener(numpad.OnBackspase);
        Named<Button>(numpad.transform, "Submit").onClick.AddListener(numpad.OnSubmit);
    }

    static T Marked<T>(T button) where T : Component
    {
        button.gameObject.AddComponent<Image>();
        Named<Image>(button.transform, "Mark");
        return button;
    }

    static T Named<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }
}
