/*
 * Drives one abacus column of seven knuckle slots: slot 0 is the top knuckle worth five, slots 3–6
 * are four bottom knuckles worth one, and hidden slots 1–2 only lend their positions as raised
 * places. A click reads the digit from knuckle positions, changes it, tells the parent
 * AbacusController and sets targets that Update eases toward. Most members rely on Init having
 * found the controller and recorded slot positions.
 */
using UnityEngine;
using System.Linq;

public class AbacusColumn : MonoBehaviour
{
    public AbacusKnuckle[] top2bottomItems;

    // Knuckles positions
    Vector3[] top2bottomPositions;

    // One top knuckle, 4 bottom ones.
    AbacusKnuckle topKnuckle;
    AbacusKnuckle[] bottomKnnuckles;

    // Targeted knuckle positions
    Vector3 topKeyPosition;
    Vector3[] bottomKeysPositions;

    public float animSpeed;

    public int currentDigit;

    // ABACUS CONTROLLER REFERENCE
    [System.NonSerialized]
    public AbacusController abacusCtrl;

    /// <summary>
    /// Once set, Update eases knuckles toward their targets every frame the controller is not
    /// dragging.
    /// </summary>
    bool animate;

    bool knuckleInit;

    // DEFAULT ACTIV/DEACTIVATE COLLUMN FUNCTIONS
    public void ToggleControllable(bool isControllable)
    {
        for (int i = 0; i < top2bottomItems.Length; i++)
        {
            AbacusKnuckle item = top2bottomItems[i];

            if (!knuckleInit)
            {
                item.InitSpriteRenderer();
            }

            item.enabled = isControllable;
        }

        knuckleInit = true;
    }

    // CLIK AND DRAG AN KNUCKLE
    public void NotifyClick(AbacusKnuckle knuckle)
    {
        // Re-reads the digit from where the knuckles sit, so the toggle starts from what is shown.
        UpdateValueFromPos();

        if (knuckle == topKnuckle)
        {
            // The top knuckle toggles five on or off, e.g. 7 becomes 2 and 3 becomes 8.
            currentDigit += (currentDigit >= 5) ? -5 : 5;
        }
        else
        {
            int k = (currentDigit >= 5) ? 5 : 0;

            for (int i = 0; i < bottomKnnuckles.Length; i++)
            {
                if (knuckle == bottomKnnuckles[i])
                {
                    int j = i + 1;

                    // s is the digit if the clicked knuckle and all above it are raised; if that
                    // exceeds the current digit they are raised, else the clicked one and those
                    // below drop, e.g. digit 4 and a click on the second bottom knuckle gives s 2,
                    // so the digit becomes 1.
                    int s = k + j;

                    if (s > currentDigit)
                    {
                        currentDigit = s;
                    }
                    else
                    {
                        currentDigit = (s - 1);
                    }

                    break;
                }
            }

        }

        abacusCtrl.NotifyDidgitChange();
        AnimateDigit(currentDigit, true);
    }

    // CHANGING VALUE FOX COLLUMN
    public void AnimateDigit(int n, bool needAnimate = true)
    {
        // SET COLLUMN VALUE 
        currentDigit = n;

        // BOTTOM (0 - 4) || TOP (5 - 9);
        bool isBelowFive = (n <= 4) ? true : false;


        // POSITION TOP POSITION
        if (isBelowFive == true)
        {
            // The top knuckle rests in slot 0 for 0–4 and moves to hidden slot 1 for 5–9.
            topKeyPosition = top2bottomPositions[0];
        }
        else
        {
            topKeyPosition = top2bottomPositions[1];
        }


        // CREATE LIST OF POSITION BOTTTOM POSITION
        bottomKeysPositions = new Vector3[bottomKnnuckles.Length];

        for (int i = 0; i < bottomKeysPositions.Length; i++)
        {
            bottomKeysPositions[i] = top2bottomPositions[i + 3];

        }

        // GET COUNTER BOTTTOM POSITION BY GIVEN NUMBER
        if (isBelowFive == false)
        {
            n -= 5;
        }

        // n is taken as 0–9, so after removing five at most four bottom knuckles rise, each one
        // slot up to i+2; e.g. 7 puts the top in slot 1, the first two bottom knuckles in slots 2
        // and 3, the rest staying in 5 and 6.
        for (int i = 0; i < n; i++)
        {
            bottomKeysPositions[i] = top2bottomPositions[i + 2];
        }

        if (needAnimate)
        {
            animate = true;
        }

    }

    // TOGGLE CLEAR A COLLUMN
    public void ClearPaint()
    {
        topKnuckle.Clear(abacusCtrl.defaultMat);

        foreach (var item in bottomKnnuckles)
        {
            item.Clear(abacusCtrl.defaultMat);
        }
    }


    // TOGGLE SET A COLLUMN WITH NUMBER
    public void PaintDigit(Material mat, bool clear = true, bool ignoreZero = false)
    {
        PaintDigit(currentDigit, mat, clear , ignoreZero);
    }

    // SET COLLUMN VALUE FROM POSITION
    public void UpdateValueFromPos()
    {
        // Each knuckle reports its own value and the digit is their sum.
        currentDigit = top2bottomItems.Sum(knuckle => knuckle.GetValue());
        AnimateDigit(currentDigit, true);
    }

    public void PaintKnuckle(int index, Material mat)
    {
        if (index == 0)
        {
            topKnuckle.Paint(mat);
        }
        else
        {
            // Index 0 is the top knuckle and 1–4 map to bottom knuckles 0–3; any other index
            // paints nothing.
            index--;
            if (index >= 0 && bottomKnnuckles.Length > index)
            {
                bottomKnnuckles[index].Paint(mat);
            }

        }
    }

    // TOGGLE SET COLOR A COLLUMN
    public void Paint(Material material)
    {
        // Nine covers the top and all four bottom knuckles, so the whole column is coloured.
        PaintDigit(9, material);
    }

    // SET A COLLUMN WITH NUMBER
    internal void PaintDigit(int number, Material mat, bool clear = true, bool ignoreZero = false)
    {
        if (clear)
        {
            ClearPaint();
        }


        if (ignoreZero == false)
        {
            // Zero colours every knuckle, the same set as nine; with ignoreZero set, zero paints
            // nothing beyond the clear.
            if (number == 0)
            {
                topKnuckle.Paint(mat);

                foreach (var bottomKey in bottomKnnuckles)
                {
                    bottomKey.Paint(mat);
                }

                return;
            }
        }

        bool top = number <= 4 ? true : false;

        if (top == false)
        {
            topKnuckle.Paint(mat);
        }

        var counter = top ? number : number - 5;

        for (int i = 0; i < counter; i++)
        {
            bottomKnnuckles[i].Paint(mat);
        }
    }

    private void Start()
    {
        Init();
    }

    private void OnEnable()
    {
        Init();
    }

    private void Update()
    {
        // Lerp by a per-frame fraction moves fast at first and slows near the target.
        if (animate && !abacusCtrl.dragMode)
        {
            topKnuckle.transform.localPosition = Vector3.Lerp(topKnuckle.transform.localPosition, topKeyPosition, animSpeed * Time.deltaTime);


            for (int i = 0; i < bottomKnnuckles.Length; i++)
            {

                bottomKnnuckles[i].transform.localPosition = Vector3.Lerp(bottomKnnuckles[i].transform.localPosition, bottomKeysPositions[i], animSpeed * Time.deltaTime);
            }
        }
    }

    void Init()
    {
        // OnEnable and Start both call Init; a found controller marks it done, so setup runs once.
        if (abacusCtrl)
            return;

        abacusCtrl = GetComponentInParent<AbacusController>();

        top2bottomPositions = new Vector3[top2bottomItems.Length];

        for (int i = 0; i < top2bottomItems.Length; i++)
        {
            top2bottomPositions[i] = top2bottomItems[i].transform.localPosition;
        }


        ResetCollumn();
    }


    // SET DEFAULT KNUCKLE POSITION
    void ResetCollumn()
    {
        topKnuckle = top2bottomItems[0];

        bottomKnnuckles = new AbacusKnuckle[4] { top2bottomItems[3], top2bottomItems[4], top2bottomItems[5], top2bottomItems[6] };

        ResetKeys();
    }
    // SET DEFAULT KEYS POSITION
    void ResetKeys()
    {
        foreach (var key in top2bottomItems)
        {
            key.gameObject.SetActive(true);
        }
        // Slots 1 and 2 stay hidden; only their recorded positions are used.
        top2bottomItems[1].gameObject.SetActive(false);
        top2bottomItems[2].gameObject.SetActive(false);
    }

    // ============================================
    // CLEAN COLLUMN BY PREDEFINE NUMBER
    // ============================================
    public void CleanColumn(int num)
    {
        // The digit is weighted by num, e.g. digit 3 with num 100 takes 300 off the controller's
        // number.
        abacusCtrl.currentNumber -= currentDigit * num;
        AnimateDigit(0, true);
    }
}
