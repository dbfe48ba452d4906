// The values the teacher scene's file gives its objects, which the teacher jobs cannot run without.
using System;
using System.Collections.Generic;
using System.Linq;
using Panels.GameSettingsPanel;
using TeacherPro;
using UnityEngine;

sealed partial class SceneValues
{
    static void TeacherScene(TProUIManager ui)
    {
        // The scene's one AssetLoader: the helper switches it to the built-in character, whose clips Session reads from it;
        // the character's one skin (a prefab: under an inactive holder) holds the animator.
        var loader = Find<Session>().AssetLoader;
        Find<QuavivexAnimationHelper>().assetLoader = loader;
        loader.animationClips = new[] { "Happy0", "Angry0" }.Select(n => new AnimationClip { name = n, length = 1 }).ToArray();
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var skin = Child(prefabs.transform, typeof(SorobanAnimator)).gameObject;
        skin.AddComponent<Animator>();
        Set(Find<SkinManager>(), "skinPrefabs", new List<GameObject> { skin });
        // The helper's abacus view has no exercise settings (its AbacusController allows none).
        DestroyImmediate(Get<AbacusController>(Find<QuavivexAnimationHelper>(), "abacus").settings.gameObject);
        // The camera's place lists, one per SceneCameraPlace, hold no place: the camera stays.
        Set(Find<SceneCamera>(), "cameraPlaces", Enum.GetValues(typeof(SceneCameraPlace)).Cast<object>().Select(_ => new CameraPlaces()).ToArray());
        // The lesson page shows the panel of the panel list, and that panel opens the window of the window list.
        var lesson = Find<LessonPage>();
        var preGame = Get<List<TeacherPro.Panel>>(ui, "panels").OfType<PreGamePanel>().First();
        DestroyImmediate(lesson.preGamePanel.gameObject);
        lesson.preGamePanel = preGame;
        DestroyImmediate(Get<SetAbacusToStudWind>(preGame, "setAbacusWind").gameObject);
        Set(preGame, "setAbacusWind", ui.windowsParent.GetComponentInChildren<SetAbacusToStudWind>(true));
        // The popup's panel for each PopupType.
        var popups = Find<PopupController>();
        popups.warningPanels = Enum.GetNames(typeof(PopupType)).Select(n =>
        {
            var popup = (Popup)Child(popups.transform, typeof(UIWarning));
            popup.name = n;
            return popup;
        }).ToArray();
        // The abacus list's edit window sits with the others.
        Child(ui.windowsParent, typeof(EditAbacusWind));
        // The new group's window checks its name field, which shows its warning image (saved hidden) while empty.
        var groupWind = ui.windowsParent.GetComponentInChildren<GroupWind>(true);
        var checker = groupWind.nameInputField.gameObject.AddComponent<Utils.InputValidation.InputChecker>();
        checker.tmpDropdown = null;
        checker.tmpInputField = null;
        checker.inputField = groupWind.nameInputField;
        checker.warningImage.SetActive(false);
        groupWind.inputValidator.inputCheckers = new[] { checker };
        // The result table's row shows a device's battery (four sprites) and Wi-Fi (strong, middle, weak) in colours.
        var row = Get<TeacherPro.UIPrefabs.UIResultStore>(ui.GetComponentInChildren<StatGamePanel>(true), "prefabStat");
        Set(row, "batteryColors", Enumerable.Range(1, 4).Select(i => new Sprite { name = "Battery " + i }).ToArray());
        Set(row, "wifiColors", new[] { new Color32(0, 200, 0, 255), new Color32(255, 200, 0, 255), new Color32(255, 0, 0, 255) });
        // "All in class": its button switches the toggle and hands the state to every pupil.
        preGame.allToggle.gameObject.AddComponent<Lean.Gui.LeanButton>().OnClick.AddListener(() =>
        {
            preGame.allToggle.On = !preGame.allToggle.On;
            preGame.ToggleAll();
        });
        GameSettings(Find<GameSettingsPanel>());
    }

    // The exercise settings: a panel per game that it builds a sequence for, the simple topics (a button's grandparent and
    // own name make its topic, "S4"), and the hint times and number limits offered.
    static void GameSettings(GameSettingsPanel panel)
    {
        var type = typeof(GameSettingsPanel).Assembly.GetType("TeacherPro.GamePanelType");
        var gameTypes = new[] { GameType.Ded, GameType.Add, GameType.Sub, GameType.Mult };
        var games = Array.CreateInstance(type, gameTypes.Length);
        for (var i = 0; i < gameTypes.Length; i++)
        {
            var game = Activator.CreateInstance(type, true);
            type.GetField("gameType").SetValue(game, gameTypes[i]);
            type.GetField("panels").SetValue(game, new GameObject[0]);
            type.GetField("settings").SetValue(game, new GameObject[0]);
            games.SetValue(game, i);
        }
        Set(panel, "games", games);
        var group = new GameObject("S");
        group.transform.SetParent(panel.transform, false);
        var levels = new GameObject("levels");
        levels.transform.SetParent(group.transform, false);
        foreach (var level in new[] { "2", "3", "4", "5" })
        {
            var button = new GameObject(level);
            button.transform.SetParent(levels.transform, false);
            button.AddComponent<TopicButton>();
        }
        panel._themeButtonsGroups = new[] { group.AddComponent<ThemeButtonGroup>() };
        panel._themeButtonsGroups[0].themeType = ThemeType.Simple;
        panel.hintDropdown.AddOptions(new List<string> { "0", "0.5", "1", "2", "3" });
        panel.opnumDropdown.AddOptions(new List<string> { "0", "50", "100" });
    }
}
