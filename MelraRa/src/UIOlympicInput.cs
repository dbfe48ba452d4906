/*
 * Multiple-choice answer pad: SetCorrectAnswer writes the correct answer and several wrong answers
 * onto the child texts, and pressing a button appends its text to the input field and submits at
 * once.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIOlympicInput : MonoBehaviour, INumpadInput
{
    /// <summary>
    /// Largest digit change allowed for a scattered answer, and also the maximum count of scattered
    /// answers.
    /// </summary>
    private const int SCATTER = 3;

    private TMP_InputField inputObj;
    private ISubmitAcceptor submitTo;
    private int answer;
    private Button[] buttons;

    public GameObject MyObject { get; private set; }
    public bool IsInteractable { get { return buttons[0].IsInteractable(); } set { SetInteractable(value); } }
    public TMP_InputField InputObj { get; set; }

    public void Init(TMP_InputField inputObj, ISubmitAcceptor submitObj)
    {
        this.inputObj = InputObj = inputObj;
        submitTo = submitObj;
        // MyObject and buttons are also set here, since Init may run before Start.
        MyObject = gameObject;
        MyObject.SetActive(true);
        buttons = gameObject.GetComponentsInChildren<Button>();
        SetInteractable(true);
        inputObj.text = string.Empty;
    }

    public void SetCorrectAnswer(int answer)
    {
        this.answer = answer;
        GenerateAnswers();
    }

    public void OnEnterNumber(TextMeshProUGUI numberText)
    {
        OnEnterSymbol(numberText.text);
    }

    public void OnEnterSymbol(string symbol)
    {
        if (inputObj.characterLimit > 0 && inputObj.text.Length >= inputObj.characterLimit)
        {
            return;
        }

        inputObj.text += symbol;
        OnSubmit();
    }

    public void OnBackspase()
    {
        var inputString = inputObj.text;

        if (inputString.Length == 0)
        {
            return;
        }

        inputObj.text = inputString.Substring(0, inputString.Length - 1).Trim();
    }

    public void OnSubmit()
    {
        submitTo.OnSubmit();
    }

    private void GenerateAnswers()
    {
        string str = answer.ToString();
        var tempAnswers = new System.Collections.Generic.List<int>();
        // Random.Range with ints excludes the upper bound, so 1 to 3 scattered answers are made,
        // or none when the answer has one or two characters.
        var scatterCount = UnityEngine.Random.Range(1, SCATTER + 1);
        if(str.Length <= 2)
        {
            scatterCount = 0;
        }

        // rnd wrong answers near the answer are added later, so five wrong answers are made in
        // total.
        var rnd = 5 - scatterCount;
        for (var i = 0; i < scatterCount; i++)
        {
            // A scattered answer keeps the first and last digit and replaces each middle digit
            // with a different digit within 3 of it and between 1 and 9: for 456 the 5 becomes one
            // of 2, 3, 4, 6, 7 or 8.
            var strAns = str[0].ToString();
            for (var j = 1; j < str.Length - 1; j++)
            {
                int symbol = int.Parse(str[j].ToString());
                var symbols = new System.Collections.Generic.List<int>();
                for (int f = symbol - SCATTER; f <= symbol + SCATTER; f++)
                {
                    if (symbol != f && f >= 1 && f <= 9)
                    {
                        symbols.Add(f);
                    }
                }

                var smbl = symbols[UnityEngine.Random.Range(0, symbols.Count)];
                strAns += smbl.ToString();
            }
            strAns += str[str.Length - 1].ToString();
            var res = int.Parse(strAns);
            // A result equal to the answer or already present is discarded and that step is
            // repeated.
            if(res == answer || tempAnswers.Contains(res))
            {
                i--;
            }
            else
            {
                tempAnswers.Add(res);
            }
        }

        // Near answers fall within about 20% of the answer, using rnd + 1 instead when that share
        // is below 5. For 100, offsets run from -20 to 19, giving 80 to 119.
        var num = (int)(answer * 0.2f);
        if(num < 5)
        {
            num = rnd + 1;
        }
        var negativ = -num;

        var tempret = answer + negativ;
        // The lower bound is raised to -answer so no value goes below zero: for answer 3 with five
        // near answers, num is 6 and values range from 0 to 8.
        if(tempret < 0)
        {
            negativ = -(num + tempret);
        }

        for (int i = 0; i < rnd; i++)
        {
            var tempAns = answer + UnityEngine.Random.Range(negativ, num);
            if (tempAns == answer || tempAnswers.Contains(tempAns))
            {
                i--;
            }
            else
            {
                tempAnswers.Add(tempAns);
            }
        }

        // The correct answer is inserted at a random index among the wrong ones.
        tempAnswers.Insert(UnityEngine.Random.Range(0, tempAnswers.Count), answer);

        var texts = MyObject.GetComponentsInChildren<TextMeshProUGUI>();

        // Values go to the child texts in hierarchy order; extra texts or extra values are left as
        // they are.
        for (int i = 0; i < texts.Length && i < tempAnswers.Count; i++)
        {
            texts[i].text = tempAnswers[i].ToString();
        }
    }

    void Start()
    {
        MyObject = gameObject;
        buttons = gameObject.GetComponentsInChildren<Button>();
    }

    private void SetInteractable(bool value)
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].interactable = value;
        }
    }
}
