/*
 * Shows a number on an abacus made of columns of knuckles, paints columns and knuckles to mark
 * right, wrong or highlighted digits, and reports whether the shown value equals correctAnswer.
 * SetNumber turns a number into a zero-padded digit string with one digit per column, which the
 * animate methods read. NotifyDidgitChange rebuilds currentNumber from the columns after the user
 * moves them. Start must run before knuckle clicks, because Init gives every knuckle the
 * controller it calls back. AbacusKnuckle drags a knuckle inside its range, pushes touching
 * neighbours along, and after a click runs CheckAnswer with a 0.5 s delay.
 */
using AR.Utils;
using NaughtyAttributes;
using School;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AbacusController : MonoBehaviour
{
    public UINumpadInput uiNumpad;
    public AbacusColumn[] abacusColumns;
    public TextMesh[] factorText;
    public Text displayText;
    public Image gameModeImage;
    public Sprite abacusSprite;
    public Sprite brainSprite;
    public Material defaultMat;
    public Material coloredMat;
    public Material errorMat;
    public Material afterErrorMat;
    public Material hintMat;
    public Material whiteMat;
    public TimerView timerView;
    /// <summary>
    /// Set by SetNumber, zeroed by ResetAbacus and rebuilt from the columns by NotifyDidgitChange;
    /// CheckAnswer compares it with correctAnswer.
    /// </summary>
    [NonSerialized] public int currentNumber;
    [NonSerialized] public int correctAnswer;
    public Action<bool> onCheckAnswer;
    [NonSerialized]
    public bool dragMode;
    public AbacusNew abacusHelper;
    
    [SerializeField] GameObject rText;
    [SerializeField] MonoBehaviour[] abacusDisplays;

    /// <summary>
    /// Found under the homework panel's "RText" child in Start; it stays null when there is no
    /// panel, which SetRepeat allows for.
    /// </summary>
    GameObject rHomeworkText;

    public GameSettings settings;
    public bool Controlable;

    /// <summary>
    /// Padded digits from the last SetNumber, where index 0 is the leftmost column; it stays empty
    /// until then, so AnimateColumn(int) gives 0 for every column.
    /// </summary>
    string _currentNumberStr = string.Empty;

    void Start()
    {
        ToggleControllable(false);
        Init();
        if (UIPrimeController.I?.homeworkPanel != null)
        {
            rHomeworkText = UIPrimeController.I?.homeworkPanel.Find("RText")?.gameObject;
        }
    }

    void Init()
    {
        foreach (var column in abacusColumns)
        {
            foreach (var knuckle in column.top2bottomItems)
            {
                knuckle.Init(this);
            }
        }
    }

    public void ToggleControllable(bool isControllable)
    {
        Controlable = isControllable;
        foreach (var item in abacusColumns)
        {
            item.ToggleControllable(isControllable);
        }

        // The helper object is shown only while the abacus is controllable, and only when
        // AbacusNew.CheckInstance passes.
        if (AbacusNew.CheckInstance(true))
        {
            AbacusNew.I.gameObject.SetActive(isControllable);
        }
    }

    /// <summary>
    /// Only stores the number, with no animation; for example 42 on 5 columns becomes "00042".
    /// </summary>
    public void SetNumber(int number)
    {
        currentNumber = number;
        _currentNumberStr = GetAbacusString(number);
    }

    /// <summary>
    /// Column i takes character i of the padded string, so the number must not be negative, since
    /// int.Parse of '-' throws; with more digits than columns, the rightmost digits are dropped.
    /// </summary>
    public void AnimateNumber(int number)
    {
        SetNumber(number);

        for (int i = 0; i < abacusColumns.Length; i++)
        {
            if (i < _currentNumberStr.Length)
            {
                AnimateColumn(int.Parse(_currentNumberStr[i].ToString()), i);
            }
            else
            {
                AnimateColumn(0, i);
            }
        }
    }

    /// <summary>
    /// _currentNumberStr is kept, so AnimateColumn(int) still shows the digits from the last
    /// SetNumber.
    /// </summary>
    public void ResetAbacus()
    {
        dragMode = false;
        currentNumber = 0;
        foreach (var column in abacusColumns)
        {
            column.AnimateDigit(0, true);
            column.ClearPaint();
        }
    }

    public void AnimateColumn(int number, int index)
    {
        abacusColumns[index].AnimateDigit(number, true);
    }

    /// <summary>
    /// Counts columns from the right. With "00042", column 0 reads index 4 ('2') into columnIndex
    /// 4, and a column past the string length gets 0.
    /// </summary>
    public void AnimateColumn(int column)
    {
        int digit = column < _currentNumberStr.Length ? int.Parse(_currentNumberStr[_currentNumberStr.Length - 1 - column].ToString()) : 0;
        int columnIndex = abacusColumns.Length - 1 - column;
        AnimateColumn(digit, columnIndex);
    }

    public void SetFactor(int factor)
    {
        // Writes the same text, such as "Х 7", to every factorText.
        SetFactorString($"Х {factor}");
    }

    public void ClearPaint()
    {
        foreach (var column in abacusColumns)
        {
            column.ClearPaint();
        }
    }
    
    public void ClearFactor()
    {
        SetFactorString(string.Empty);
    }

    /// <summary>
    /// Digits are right-aligned: 42 on 5 columns paints columns 3 and 4 with the answer material
    /// and columns 0 to 2 with defaultMat; 0 paints only the last column.
    /// </summary>
    public void PaintNumber(bool wrong)
    {
        var answerStr = currentNumber.ToString();
        for (int i = 0; i < abacusColumns.Length; i++)
        {
            var column = abacusColumns[i];
            if (i >= abacusColumns.Length - answerStr.Length)
            {
                column.PaintDigit(wrong ? errorMat : coloredMat, true, false);
            }
            else
            {
                column.PaintDigit(defaultMat, true, false);
            }
        }
    }
    
    /// <summary>
    /// Uses the same right-aligned split as PaintNumber, but with whiteMat and true as the last
    /// PaintDigit argument.
    /// </summary>
    public void TurnOn()
    {
        var answerStr = currentNumber.ToString();

        for (int i = 0; i < abacusColumns.Length; i++)
        {
            var column = abacusColumns[i];
            if (i >= abacusColumns.Length - answerStr.Length)
            {
                //Изменить на белый
                column.PaintDigit(whiteMat,true, true);
            }
            else
            {
                column.PaintDigit(defaultMat, true, true);
            }
        }
    }

    /// <summary>
    /// A digit is split into a top value of 5 or 0 and a bottom count of 0 to 4. Correct 7 against
    /// result 3 gives a top of 5 vs 0, which paints knuckle 0, and a bottom of 2 vs 3, which paints
    /// knuckle 3. When both are equal, PaintNumber paints from currentNumber, not from correct.
    /// </summary>
    public void PaintWrong(int correct, int result, Material color = null)
    {
        var colorMat = color ?? errorMat;

        if (correct == result)
        {
            PaintNumber(false);
            return;
        }

        string expectedString = GetAbacusString(correct);
        string actualString = GetAbacusString(result);

        for (int i = 0; i < expectedString.Length; i++)
        {
            var expectedDigit = int.Parse(expectedString[i].ToString());
            var expectedTopDigit = expectedDigit >= 5 ? 5 : 0;
            var expectedBottomDigit = expectedDigit - expectedTopDigit;
            var actualDigit = int.Parse(actualString[i].ToString());
            var actualTopDigit = actualDigit >= 5 ? 5 : 0;
            var actualBottomDigit = actualDigit - actualTopDigit;

            var column = abacusColumns[i];
            column.ClearPaint();

            if (expectedTopDigit != actualTopDigit)
            {
                column.PaintKnuckle(0, colorMat);
            }

            if (expectedBottomDigit != actualBottomDigit)
            {
                var min = Mathf.Min(expectedBottomDigit, actualBottomDigit);
                var max = Mathf.Max(expectedBottomDigit, actualBottomDigit);
                // Paints only the bottom knuckles that differ, from min+1 up to max.
                for (int j = min + 1; j <= max; j++)
                {
                    column.PaintKnuckle(j, colorMat);
                }
            }
        }
    }

    public void ToggleKnuckles(bool isVisible)
    {
        for (int i = 0; i < abacusColumns.Length; i++)
        {
            abacusColumns[i].gameObject.SetActive(isVisible);
        }
    }

    /// <summary>
    /// Joins each column's currentDigit from left to right and strips leading zeros; all zeros
    /// leave an empty string, which gives 0. For example 0,0,4,2 becomes 42. _currentNumberStr is
    /// not updated.
    /// </summary>
    public void NotifyDidgitChange()
    {
        var str = "";
        for (int i = 0; i < abacusColumns.Length; i++)
        {
            str += abacusColumns[i].currentDigit;
        }

        var trimmedNumberStr = str.TrimStart('0');
        currentNumber = trimmedNumberStr.Length > 0 ? int.Parse(trimmedNumberStr) : 0;
    }

    public void SetNumberString(string text)
    {
        displayText.text = text;
    }

    private void SetFactorString(string factorStr)
    {
        foreach (var text in factorText)
        {
            text.text = factorStr;
        }
    }

    /// <summary>
    /// Pads on the left with '0' up to the column count; numbers longer than that come back
    /// unpadded.
    /// </summary>
    private string GetAbacusString(int number)
    {
        string answerString = number.ToString();
        int zeroCount = abacusColumns.Length - answerString.Length;
        string zeroString = string.Empty;

        for (int i = 0; i < zeroCount; i++)
        {
            // Adding the int 0 to a string appends the character "0".
            zeroString += 0;
        }

        answerString = zeroString + answerString;
        return answerString;
    }

    public void SetSeqTimer(float value)
    {
        timerView.SetSeqTime(value);
    }

    public void CheckAnswer()
    {
        onCheckAnswer?.Invoke(currentNumber == correctAnswer);
    }

    public void AnimateCurrentNumber()
    {
        AnimateNumber(currentNumber);
    }

    public void HideTimer()
    {
        timerView.Hide();
    }

    public void SetActiveTimerAndGameMode(bool isActiveTimer = true, bool isActiveMode = true)
    {
        timerView.gameObject.SetActive(isActiveTimer);
        gameModeImage.transform.parent.gameObject.SetActive(isActiveMode);
    }

    public void SetMode(bool eabacus)
    {
        gameModeImage.sprite = eabacus ? abacusSprite : brainSprite;
        if (settings != null)
        {
            // Sets CalculateId to 0 for abacus mode and 1 otherwise, only when settings is
            // assigned.
            settings.CalculateId = eabacus ? 0 : 1;
        }
    }

    public void SetTime(float currentValue, int maxValue)
    {
        timerView.SetTime(currentValue, maxValue);
    }

    public void Pause(bool pause)
    {
        timerView.Pause(pause);
    }

    public void HideMode()
    {
        gameModeImage.transform.parent.gameObject.SetActive(false);
    }

    public void Fix()
    {
        abacusHelper.FixAbacus(true);
    }

    public void PaintLastColumn(Material material)
    {
        // Last() is the rightmost column, which right-alignment makes the ones digit; an empty
        // array throws.
        abacusColumns.Last().Paint(material);
    }

    public void SetRepeat(bool flag)
    {
        rText.SetActive(flag);
        if (rHomeworkText != null)
        {
            rHomeworkText.SetActive(flag);
        }
    }

    public void SetActiveSeqTimer(bool toggle)
    {
        timerView.seqTimerImage.gameObject.SetActive(toggle);
    }

    public void SetActiveDisplayText(bool toggle)
    {
        displayText.gameObject.SetActive(toggle);
    }

    public void SetDisplay(bool flag)
    {
        foreach (var display in abacusDisplays)
        {
            // Null entries are skipped.
            if (display != null)
            {
                display.enabled = flag;
            }
        }
    }
}

public class AbacusKnuckle : MonoBehaviour
{
    [NonSerialized]
    public AbacusColumn column;
    /// <summary>
    /// Lowest and highest y in the parent's local space; Move clamps to this range.
    /// </summary>
    [NonSerialized]
    public RangeFloat posRange;
    /// <summary>
    /// Neighbours that a drag can push along.
    /// </summary>
    [NonSerialized]
    public AbacusKnuckle top;
    [NonSerialized]
    public AbacusKnuckle bottom;
    /// <summary>
    /// Spacing used when pushing neighbours; CheckDistance treats a neighbour within offset (plus
    /// 0.001) as touching.
    /// </summary>
    [NonSerialized]
    public float offset;
    [NonSerialized]
    public bool isMove;
    [NonSerialized]
    public float startY;
    /// <summary>
    /// 5 marks the top knuckle (IsTop).
    /// </summary>
    [NonSerialized]
    public int value;

    public bool IsTop => value == 5;
    public int LastDeltaDir => AbacusNew.GetDir(_lastDelta);
    Renderer _myRenderer;
    bool _isDrag;
    /// <summary>
    /// Last non-zero drag delta, so a final zero delta does not lose the direction; its sign
    /// chooses the snap end in OnEndDrag.
    /// </summary>
    float _lastDelta;
    Vector3 _targetPos;
    /// <summary>
    /// Subtracted from the pointer position in Move, so the knuckle keeps the grab offset instead
    /// of jumping.
    /// </summary>
    public Vector3 pressPos;

    internal void InitSpriteRenderer()
    {
        _myRenderer = GetComponent<Renderer>();
    }

    public void Paint(Material mat)
    {
        if (_myRenderer)
        {
            _myRenderer.material = mat;
        }
    }

    public void Clear(Material mat)
    {
        if (_myRenderer)
        {
            _myRenderer.material = mat;
        }
    }

    /// <summary>
    /// The pointer is mapped into parent space and only its y is used. Then up to three knuckles
    /// beyond this one in the drag direction (bottom when yDelta &gt; 0) are pushed, each placed
    /// offset away from the one before and only if it was already touching. A yDelta of 0 pushes
    /// nothing.
    /// </summary>
    public void Move(float yDelta, Vector3 pos)
    {
        pos -= pressPos;
        if (yDelta != 0)
        {
            _lastDelta = yDelta;
        }

        _isDrag = true;
        var parentPos = transform.localPosition;
        var newPos = transform.parent.InverseTransformPoint(pos);
        Move(parentPos.SetY(newPos.y));

        MoveNerear(this, yDelta, newPos.y);

        var neareastKnuckle = yDelta > 0 ? bottom : top;
        if (neareastKnuckle != null)
        {
            MoveNerear(neareastKnuckle, yDelta);
            neareastKnuckle = yDelta > 0 ? neareastKnuckle.bottom : neareastKnuckle.top;
            if (neareastKnuckle != null)
            {
                MoveNerear(neareastKnuckle, yDelta);
            }
        }
    }

    public void OnEndDrag()
    {
        isMove = true;
        _isDrag = false;
        if (_lastDelta != 0)
        {
            // Positive delta aims at posRange.max, negative at posRange.min.
            _targetPos = transform.localPosition.SetY(_lastDelta > 0 ? posRange.max : posRange.min);
        }
    }

    public int GetValue()
    {
        // The knuckle counts its value only when it sits on the half away from startY. For
        // example, with startY at min, being above the centre gives value and being below gives 0.
        return transform.localPosition.y > posRange.Center ? posRange.max != startY ? value : 0 : posRange.min != startY ? value : 0;
    }

    internal void Move(Vector3 position)
    {
        var yPos = position.y;
        yPos = Mathf.Clamp(yPos, posRange.min, posRange.max);
        // Clamp returns the bound itself, so this exact comparison finds an end, and reaching
        // either end clears isMove.
        if (yPos == posRange.min || yPos == posRange.max)
        {
            isMove = false;
        }

        position = position.SetY(yPos);
        transform.localPosition = position;
    }

    void Start()
    {
        InitSpriteRenderer();
    }

    /// <summary>
    /// Disabled knuckles ignore clicks. The delayed check needs Init to have set abacus.
    /// </summary>
    public void OnClick()
    {
        if (!enabled) return;

        column.NotifyClick(this);

        StopAllCoroutines();

        this.Invoke(() => { abacus.CheckAnswer(); }, 0.5f);
    }

    void MoveNerear(AbacusKnuckle abacusKnuckle, float yDelta, float y = 0)
    {
        if (yDelta != 0)
        {
            var nearestKnuckle = yDelta > 0 ? abacusKnuckle.bottom : abacusKnuckle.top;
            Move(nearestKnuckle, yDelta, abacusKnuckle, y);
        }
    }

    void Move(AbacusKnuckle knuckle, float yDelta, AbacusKnuckle moveKnuckle, float y)
    {
        if (knuckle == null) return;

        if (!moveKnuckle.CheckDistance(knuckle)) return;

        var knuckleParentPos = moveKnuckle.transform.localPosition;
        knuckle.Move(knuckleParentPos.SetY(knuckleParentPos.y + (yDelta > 0 ? offset : -offset)));
    }

    bool CheckDistance(AbacusKnuckle knuckle)
    {
        return Vector3.Distance(knuckle.transform.localPosition, transform.localPosition) + 0.001 <= offset;
    }

    /// <summary>
    /// Set by Init from AbacusController.Start.
    /// </summary>
    private AbacusController abacus;
    public void Init(AbacusController abacusController)
    {
        this.abacus = abacusController;
    }
}
