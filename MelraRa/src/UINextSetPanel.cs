/*
 * Fills a summary panel describing the next game or homework. Each entry of fields is a row: its
 * parent object is shown or hidden, and its first two text children hold a label and a value.
 * SetEmpty clears and hides every row, the calculate image and the level label, and Start calls it
 * so the panel opens blank. Both SetNextHomework overloads show rows in a fixed order, each
 * filling the next free index, so the fields array needs as many entries as rows can be shown.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UINextSetPanel : MonoBehaviour
{
    public TextMeshProUGUI header;
    public Image calculate;
    public TextMeshProUGUI gameLevel;
    public GameObject[] fields;

    public void SetEmpty()
    {
        if (header)
        {
            header.text = string.Empty;
        }

        for (int i = 0; i < fields.Length; i++)
        {
            // Clears both texts and hides the row through its parent; the loop covers every field.
            fields[i].transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = string.Empty;
            fields[i].transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = string.Empty;
            fields[i].transform.parent.gameObject.SetActive(false);

        }

        if(calculate)
        {
            // Resets the calculate image to entry 2 of the game panel's CalculateTypes before
            // hiding it.
            calculate.sprite = Singleton<UIPrimeController>.I ?.sorobanGamePanel.CalculateTypes[2];
            calculate.transform.parent.gameObject.SetActive(false);
        }

        if(gameLevel)
        {
            gameLevel.text = gameLevel.ToString();
            gameLevel.transform.parent.gameObject.SetActive(false);
        }
    }

    public void SetNextHomework(string headerText, int capacity, float speed, float showTime, float gameTime, int actions, int tasks,
        string optype, string opnum, int gameLevel, Sprite calculate, string topic)
    {
        // Header and the two optional widgets are null-checked, so the panel works without them.
        if (header)
            header.text = headerText;

        // The calculate image is shown only when a sprite is passed, and the level only when it is
        // positive; otherwise they keep their current state.
        if (this.calculate && calculate != null)
        {
            this.calculate.transform.parent.gameObject.SetActive(true);
            this.calculate.sprite = calculate;
        }

        if (this.gameLevel && gameLevel > 0)
        {
            this.gameLevel.transform.parent.gameObject.SetActive(true);
            this.gameLevel.text = gameLevel.ToString();
        }


        // i is the next free row, and each shown row moves it on, so rows pack from fields[0]
        // without gaps. For capacity 2, speed 0, showTime 1.5, gameTime 0, actions 10 and tasks 0,
        // rows 0, 1 and 2 get capacity, show time and actions.
        var i = 0;
        if (capacity > 0)
        {
            fields[i].transform.parent.gameObject.SetActive(true);
            var texts = fields[i].GetComponentsInChildren<TMP_Text>();
            texts[0].text = Session.GetLanguageString("NextGameCapacity");
            texts[1].text = capacity.ToString();
            i++;
        }

        // Speed takes precedence over showTime; only one of the two is shown.
        if (speed > 0)
        {
            fields[i].transform.parent.gameObject.SetActive(true);
            var texts = fields[i].GetComponentsInChildren<TMP_Text>();
            texts[0].text = Session.GetLanguageString("NextGameSpeed");
            texts[1].text = speed.ToString();
            i++;
        }
        else if (showTime > 0)
        {
            fields[i].transform.parent.gameObject.SetActive(true);
            var texts = fields[i].GetComponentsInChildren<TMP_Text>();
            texts[0].text = Session.GetLanguageString("NextGameShowTime");
            texts[1].text = showTime.ToString();
            i++;
        }

        // Likewise game time takes precedence over the action count.
        if (gameTime > 0)
        {
            fields[i].transform.parent.gameObject.SetActive(true);
            var texts = fields[i].GetComponentsInChildren<TMP_Text>();
            texts[0].text = Session.GetLanguageString("StatHeaderTimeText");
            texts[1].text = gameTime.ToString();
            i++;
        }
        else if (actions > 0)
        {
            fields[i].transform.parent.gameObject.SetActive(true);
            var texts = fields[i].GetComponentsInChildren<TMP_Text>();
            texts[0].text = Session.GetLanguageString("NextGameActions");
            texts[1].text = actions.ToString();
            i++;
        }

        if (tasks > 0)
        {
            fields[i].transform.parent.gameObject.SetActive(true);
            var texts = fields[i].GetComponentsInChildren<TMP_Text>();
            texts[0].text = Session.GetLanguageString("NextGameTasks");
            texts[1].text = tasks.ToString();
            i++;
        }

        var optypestr = string.Empty;
        // The operation type is matched without regard to case; only "rounding" and "symmetry"
        // produce a row, and that row sets just the label text.
        if (optype.Equals("rounding", StringComparison.OrdinalIgnoreCase))
        {
            optypestr = Session.GetLanguageString("RoundingToggleText");
        }
        else if (optype.Equals("symmetry", StringComparison.OrdinalIgnoreCase))
        {
            optypestr = Session.GetLanguageString("SymmetryToggleText");
        }

        if (!optypestr.Equals(string.Empty))
        {
            fields[i].transform.parent.gameObject.SetActive(true);
            fields[i].transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = optypestr;
            i++;
        }

        var opnumstr = string.Empty;
        var number = string.Empty;
        // "fifty" and "hundred" map to the shown numbers 50 and 100; any other opnum adds no row.
        if (opnum.Equals("fifty", StringComparison.OrdinalIgnoreCase))
        {
            opnumstr = Session.GetLanguageString("OpNumText");
            number = "50";
        }
        else if (opnum.Equals("hundred", StringComparison.OrdinalIgnoreCase))
        {
            opnumstr = Session.GetLanguageString("OpNumText");
            number = "100";
        }

        if (!opnumstr.Equals(string.Empty))
        {
            fields[i].transform.parent.gameObject.SetActive(true);
            var texts = fields[i].GetComponentsInChildren<TMP_Text>();
            texts[0].text = opnumstr;
            texts[1].text = number;
            i++;
        }

        // The topic row is placed last, so i is not advanced after it.
        if (!topic.Equals(string.Empty))
        {
            fields[i].transform.parent.gameObject.SetActive(true);
            var texts = fields[i].GetComponentsInChildren<TMP_Text>();
            texts[0].text = Session.GetLanguageString("NextGameTopic");
            texts[1].text = topic.ToString();
        }
    }

    internal void SetNextHomework(Api.Types.Homework homework)
    {
        // Clears the panel first so rows from an earlier call do not remain.
        SetEmpty();

        header.text = homework.GetGameTypeLocalization();

        // The index is pre-incremented, so this overload starts at fields[1] and never fills
        // fields[0].
        var i = 0;

        // Topic, capacity, the Eabacus-or-Brain row and the play time row are always shown; the
        // others depend on the homework's flags and values.
        SetFieldText(++i, Session.GetLanguageString("NextGameTopic"), homework.GetGameTopicLocalization());
        SetFieldText(++i, Session.GetLanguageString("NextGameCapacity"), homework.width.ToString());

        if (homework.inline)
            SetFieldText(++i, Session.GetLanguageString("StringButtonSubtText"));
        SetFieldText(++i, Session.GetLanguageString(homework.eabacus ? "Eabacus" : "Brain"));

        if (homework.symmetric)
            SetFieldText(++i, Session.GetLanguageString("SymmetryToggleText"));

        if (homework.rounding)
            SetFieldText(++i, Session.GetLanguageString("RoundingToggleText"));

        // A base of 0 and a null or zero start number add no row.
        if (homework.@base != 0)
            SetFieldText(++i, Session.GetLanguageString("OpNumText"), homework.@base.ToString());
        if (homework.start_number != null && homework.start_number != 0)
            SetFieldText(++i, Session.GetLanguageString("StartNumberText"), homework.start_number.ToString());

        SetFieldText(++i, Session.GetLanguageString("NextGameShowTime"), homework.GetPlayTime());
    }

    void Start()
    {
        SetEmpty();
    }

    private void SetFieldText(int index, string headerText, string valueText = null)
    {
        if (!string.IsNullOrEmpty(headerText))
        {
            // Rows with an empty header are skipped entirely; without a value text only the label
            // is set, so the value keeps the empty text left by SetEmpty.
            fields[index].transform.parent.gameObject.SetActive(true);
            var texts = fields[index].GetComponentsInChildren<TMP_Text>();
            texts[0].text = headerText;

            if (valueText != null)
                texts[1].text = valueText;
        }
    }
}
