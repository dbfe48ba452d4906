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
        Set(games.standardGames[5], "gameManager", Child(games.transform, typeof(OlympicManager)));
        // One indicator with its trigger per game type, indexed by the type's number.
        var indicator = Find<GameTypeIndicator>();
        indicator.indicators = Enum.GetValues(typeof(GameType)).Cast<int>().Distinct().Select(t => Child(indicator.transform, typeof(BoxCollider)).gameObject).ToArray();
        var display = Find<DisplayController>();
        var settings = display.gameSettings;
        DestroyImmediate(display.abacus.settings.gameObject);
        display.abacus.settings = settings;
        // The multiplier buttons, each labelled with its factor (in the order of AccessStatus.OldMultTopicToNormal's list).
        Set(settings, "multiplierButtons", new[] { 2, 11, 12, 5, 6, 7, 9, 8, 4, 3 }.Select((f, i) =>
        {
            var button = Named<Button>(settings.transform, "Multiplier" + f);
            Named<TextMeshProUGUI>(button.transform, "Text").text = f.ToString();
            button.onClick.AddListener(() => settings.MultiplierChange(i));
            return button;
        }).ToArray());
        // The character's animator.
        Find<SorobanAnimator>().gameObject.AddComponent<Animator>();
        // The topic panels: a head text and one button per topic (PlusMinus 25, Plus and Minus 13, guess-number digits 10);
        // a button shows its state in its second image.
        var themes = Find<UIThemesManager>();
        Marked(themes.randomBtn);
        foreach (var (panel, count) in new[] { (themes.themePlusAndMinusPanel, 25), (themes.themePlusMinusPanel, 13), (themes.themeGuessNumberPanel, 10) })
        {
            Named<TextMeshProUGUI>(panel, "HeadText");
            for (int i = 0; i < count; i++)
            {
                var button = Marked(Named<Button>(panel, "Theme" + i));
                var theme = button.gameObject.AddComponent<UIThemeBtn>();
                theme.id = i;
                button.onClick.AddListener(theme.OnClick);
            }
        }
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
