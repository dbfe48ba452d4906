// The values the first and the Soroban scenes' files give the homework room and the pupil's panels, which the homework, message and
// chat jobs cannot run without.
using System.Linq;
using School;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

sealed partial class SceneValues
{
    // The first scene: the homework timer's background; the send button of the homework's keyboard answer; the answer counters'
    // loader and saver work on the statistics object, the saver with a slot for each value it saves; the new-message marks on the
    // two messages buttons; the chat's loader is the last line of its content, below the messages; both are saved hidden.
    static void PupilPanels(UIPrimeController prime)
    {
        prime.timerPanel.gameObject.AddComponent<Image>();
        ((Button)Child(prime.keyboardPanel.transform, typeof(Button))).onClick.AddListener(prime.keyboardPanel.OnSubmit);
        var stat = Find<Session>()._newStat;
        stat._loadData._newStat = stat._saveData._newStat = stat;
        stat._saveData._listInGameFloat.AddRange(new float[4]);
        stat._saveData._listDayFloat.AddRange(new float[2]);
        var panel = Find<UIPublicPanel>();
        Set(panel, "newMessageMarks", new[] { "socialButton", "socialButton1" }.Select(b =>
        {
            var mark = new GameObject("NewMessageMark");
            mark.transform.SetParent(Get<Button>(panel, b).transform, false);
            mark.SetActive(false);
            return mark;
        }).ToArray());
        var loader = Get<GameObject>(prime.chatPanel, "loader");
        loader.transform.SetParent(Get<Transform>(prime.chatPanel, "chatContent"), false);
        loader.SetActive(false);
        // The abacus button's notification mark shows an image; the lesson panel's step controls and its leave-lesson banner (with
        // its two buttons) are saved hidden: a lesson shows them.
        var notification = Find<ESButton>().notification;
        notification.iconImage = Named<Image>(notification.transform, "Icon");
        Get<StatesController>(prime.lessonPanel, "statesController").gameObject.SetActive(false);
        var banner = Get<LeaveLessonBanner>(prime.lessonPanel.abacusPanel, "leaveLessonBan");
        Set(banner, "escBtn", Named<Lean.Gui.LeanButton>(banner.transform, "EscButton"));
        Set(banner, "noBtn", Named<Lean.Gui.LeanButton>(banner.transform, "NoButton"));
        banner.gameObject.SetActive(false);
    }

    // The Soroban scene: the homework room works with the scene's camera; the display's abacus (the drills'); the homework panels' rows.
    static void HomeworkRoom(SceneCamera camera)
    {
        var room = Find<NewRoomController>();
        DestroyImmediate(room.sceneCamera.gameObject);
        room.sceneCamera = camera;
        var abacus = Find<DisplayController>().abacus;
        // Five columns, each with its upper bead, two hidden slots and four lower beads, top to bottom; a column wakes once its beads exist.
        abacus.abacusColumns = Enumerable.Range(0, 5).Select(c =>
        {
            var go = new GameObject("Column " + c);
            go.SetActive(false);
            go.transform.SetParent(abacus.transform, false);
            var column = go.AddComponent<AbacusColumn>();
            column.top2bottomItems = Enumerable.Range(0, 7).Select(k =>
            {
                var bead = (AbacusKnuckle)Child(go.transform, typeof(AbacusKnuckle));
                bead.transform.localPosition = new Vector3(0, -k, 0);
                return bead;
            }).ToArray();
            go.SetActive(true);
            return column;
        }).ToArray();
        // The room's own abacus, which a homework answered on the beads shows (a touch screen's), shares the settings board; the
        // scene's one touch helper (both abacuses') sits on it and works on it, and its mode image sits in a panel of its own,
        // which the room hides. The room's numpad has its keys, and its answer field takes up to eight characters.
        var own = room.abacus;
        DestroyImmediate(own.settings.gameObject);
        own.settings = abacus.settings;
        Beads(own, 5);
        var touch = own.abacusHelper;
        touch.transform.SetParent(own.transform, false);
        touch.abacusController = own;
        var mode = new GameObject("Mode");
        mode.transform.SetParent(own.transform, false);
        own.gameModeImage.transform.SetParent(mode.transform, false);
        Numpad(room.numpadInput);
        room.displayInput.characterLimit = 8;

        // The panels' date, days and cycles lines, each in a row of its own that the panels hide and show; the next-set panels'
        // header and rows, each row a caption and a value; the calculation types' icons.
        var homework = Find<HomeworkController>();
        var manual = homework.GetComponentInChildren<UIHomework>(true);
        foreach (var line in new[] { Get<TextMeshProUGUI>(manual, "dateText"), Get<TextMeshProUGUI>(manual, "daysText"), homework.autoHomeworkPanel.cyclesTxt })
        {
            var row = new GameObject(line.name + "Row");
            row.transform.SetParent(line.transform.parent, false);
            line.transform.SetParent(row.transform, false);
        }
        foreach (var panel in homework.GetComponentsInChildren<UINextSetPanel>(true))
        {
            panel.header = (TextMeshProUGUI)Child(panel.transform, typeof(TextMeshProUGUI));
            panel.fields = Enumerable.Range(0, 10).Select(i =>
            {
                var row = new GameObject("Row " + i);
                row.transform.SetParent(panel.transform, false);
                var field = new GameObject("Field " + i);
                field.transform.SetParent(row.transform, false);
                Child(field.transform, typeof(TextMeshProUGUI));
                Child(field.transform, typeof(TextMeshProUGUI));
                return field;
            }).ToArray();
        }
        Set(homework, "calculateTypes", Enumerable.Range(0, 3).Select(i => new Sprite { name = "Calculate " + i }).ToArray());
    }
}
