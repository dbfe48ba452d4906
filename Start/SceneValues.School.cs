// The school and AR scenes' values (SceneValues): the classroom abacus, camera, lesson voice and picker.
using System;
using System.Collections.Generic;
using System.Linq;
using AR;
using Lean.Gui;
using School;
using UnityEngine;
using UnityEngine.UI;

sealed partial class SceneValues
{
    // The first scene's panels that the school uses.
    static void SchoolPanels(UIPrimeController prime)
    {
        // The lesson picker sits in the lessons window; a lesson's item is a button with its name.
        var picker = prime.lessonPanel.uIChooseLesson;
        picker.transform.SetParent(Get<LeanWindow>(prime.lessonPanel, "lessonsLeanWindow").transform, false);
        var lessonItem = Get<GameObject>(picker, "prefabLesson");
        lessonItem.AddComponent<Text>();
        lessonItem.AddComponent<Button>();
        // A theme (the school app's picker) shows its name and, once opened, its lessons: each a button with the lesson's name.
        var theme = Get<ThemeItem>(picker, "prefabTheme");
        Set(theme, "themeTxt", Child(theme.transform, typeof(TMPro.TextMeshProUGUI)));
        var themeLessons = new GameObject("contentLessons");
        themeLessons.SetActive(false);
        themeLessons.transform.SetParent(theme.transform, false);
        Set(theme, "contentLessons", themeLessons.transform);
        var themeLesson = Child(theme.transform, typeof(LessonButton));
        themeLesson.gameObject.AddComponent<Text>();
        // Saved locked: the lessons open one at a time.
        Get<Button>(themeLesson, "button").interactable = false;
        Set(theme, "prefabLesson", themeLesson);
    }

    static void School()
    {
        // One on-screen abacus serves the room, the lesson, the board, the hands and the touch input.
        var room = Find<NewRoomController>();
        var abacus = room.abacus;
        var lessons = Find<LessonsController>();
        var classroom = Find<RoomController>();
        var hands = classroom.abacusAnimator.hands;
        var touch = Find<AbacusNew>();
        foreach (var spare in new[] { lessons.abacus, classroom.schoolBoard.abacus, classroom.abacusAnimator.abacusController, hands.abacus, touch.abacusController })
            spare.gameObject.SetActive(false);
        lessons.abacus = classroom.schoolBoard.abacus = classroom.abacusAnimator.abacusController = hands.abacus = touch.abacusController = abacus;
        Beads(abacus, 5);
        // The school abacus has no game settings; the swipe clears its first column.
        abacus.settings.gameObject.SetActive(false);
        abacus.settings = null;
        var swipe = Get<NullifyArea>(touch, "col1");
        swipe.abacusColumn.gameObject.SetActive(false);
        swipe.abacusColumn = abacus.abacusColumns[0];
        // The hands belong to the animator and each holds its animator and side.
        hands.abacusAnimator = classroom.abacusAnimator;
        foreach (var hand in new[] { hands.leftHand, hands.rightHand })
        {
            hand.hands = hands;
            hand.gameObject.AddComponent<Animator>();
        }
        hands.rightHand.handType = HandType.Right;
        Places(room.sceneCamera);
        // The classroom teacher has his animator; the school app has none: RoomController spawns one only without lessons.
        if (Session.IS_SCHOOL_APP)
            DestroyImmediate(Find<SorobanAnimator>().gameObject);
        else
            Find<SorobanAnimator>().gameObject.AddComponent<Animator>();
        // The file beside each cached lesson that holds its version and what is downloaded.
        Find<LessonCache>().file_nameJSON = "LessonData.json";
        // The lesson voice plays through the source beside ControlAudio, which holds a praise, an error and a repeat sound.
        lessons.controlAudio.gameObject.AddComponent<AudioSource>();
        foreach (var sounds in new[] { "goodSounds", "badSounds", "repitSounds" })
            Set(lessons.controlAudio, sounds, new[] { AudioClip.Create(sounds, 0, 1, 44100, false) });
    }

    // Columns of seven beads a bead's height apart: the upper bead, two slots it and the lower beads move to, four lower beads.
    static void Beads(AbacusController abacus, int columns)
    {
        abacus.abacusColumns = Enumerable.Range(0, columns).Select(c =>
        {
            var go = new GameObject("column" + c);
            go.SetActive(false);
            go.transform.SetParent(abacus.transform, false);
            go.transform.localPosition = new Vector3(c, 0f, 0f);
            var column = go.AddComponent<AbacusColumn>();
            column.animSpeed = 10f;
            column.top2bottomItems = Enumerable.Range(0, 7).Select(k =>
            {
                var bead = (AbacusKnuckle)Child(go.transform, typeof(AbacusKnuckle));
                bead.name = "bead" + k;
                bead.transform.localPosition = new Vector3(0f, k * 0.1f, 0f);
                return bead;
            }).ToArray();
            go.SetActive(true);
            return column;
        }).ToArray();
    }

    // The jigsaw's piece prefabs, one for each four-sided code (top, right, bottom, left: flat 0, convex 1, concave 2), each with its renderer.
    static void Jigsaw(Jigsaw jigsaw)
    {
        var prefabs = new GameObject("jigsawPiecePrefabs");
        prefabs.SetActive(false);
        prefabs.transform.SetParent(jigsaw.transform.parent, false);
        jigsaw.jigsawPiecePrefabs = Enumerable.Range(0, 81).Select(i =>
        {
            var piece = new GameObject($"{i / 27}{i / 9 % 3}{i / 3 % 3}{i % 3}");
            piece.transform.SetParent(prefabs.transform, false);
            piece.AddComponent<MeshRenderer>();
            return piece.transform;
        }).ToArray();
    }

    // One place, where the camera stands, for every SceneCameraPlace: each move ends at once.
    static void Places(SceneCamera camera)
    {
        var places = Enum.GetValues(typeof(SceneCameraPlace)).Cast<object>().Select(_ =>
        {
            var pair = new RatioPlacePair();
            Set(pair, "place", camera.transform);
            var list = new CameraPlaces();
            Set(list, "ratio2places", new List<RatioPlacePair> { pair });
            return list;
        }).ToArray();
        Set(camera, "cameraPlaces", places);
    }
}
