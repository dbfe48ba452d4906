/*
 * Shows sushi rolls on a table to match a count driven by homework events: InitSushiList stores
 * the count, hides every roll and shows the first ones up to the number of slots. A timer update
 * records how many rolls should remain, and CheckSushiEatingEvent later plays the eating animation
 * and drops the count to that value.
 */
using UnityEngine;

using Debug = Utils.DebugEx;

public class TableManager : Singleton<TableManager>
{
    public Transform sticks, bowl;
    public Transform[] rolls;
    public GameObject[] objectsToHide;

    int numberOfRolls;
    bool initiateEating;
    int sushiLeft;

    /// <summary>
    /// Aims at the last visible roll's first child, 0.1 units against its right axis; e.g. 5 rolls
    /// in 3 slots uses slot 2, and zero rolls gives the origin.
    /// </summary>
    public Vector3 IKSushiPosition => Mathf.Min(numberOfRolls, rolls.Length) > 0 ? 
        rolls[Mathf.Min(numberOfRolls, rolls.Length) - 1].GetChild(0).position - rolls[Mathf.Min(numberOfRolls, rolls.Length) - 1].right * 0.1f :
        Vector3.zero;
    public Vector3 SticksPosition { get; private set; }
    public Vector3 BowlPosition { get; private set; }

    public void AddOneSushi()
    {
        InitSushiList(numberOfRolls + 1);
    }
    public void DecrementSushiList()
    {
        InitSushiList(numberOfRolls - 1);
    }
    public void Clear()
    {
        InitSushiList(0);
    }

    public void ShowSticks()
    {
        sticks.gameObject.SetActive(true);
    }
    public void HideSticks()
    {
        sticks.gameObject.SetActive(false);
    }

    public bool CheckSushiEatingEvent(ICallback callback = null)
    {
        // Eats only after a timer update and while more rolls are counted than should remain, e.g.
        // 4 and 2; the renderers are left as they are.
        if (!initiateEating || numberOfRolls - sushiLeft <= 0) return false;

        SorobanAnimator.I.EatSushi(callback);
        numberOfRolls = sushiLeft;

        return true;
    }

    public override void Start()
    {
        base.Start();

        SticksPosition = sticks.position;
        BowlPosition = bowl.position;
        InitSushiList(numberOfRolls);
    }

    private void OnEnable()
    {
        Session.OnHomeworkMapReceived += InitSushiList;
        Session.OnHomeworkTimerPartUpdated += AutoHWPatTimeUpdate;
        Session.OnManualHomeworkPartReceived += AddOneSushi;
    }

    private void OnDisable()
    {
        Session.OnHomeworkMapReceived -= InitSushiList;
        Session.OnHomeworkTimerPartUpdated -= AutoHWPatTimeUpdate;
        Session.OnManualHomeworkPartReceived -= AddOneSushi;
    }

    private void InitSushiList(int amount)
    {
        numberOfRolls = amount;
        HideAllRolls();
        ToggleStaticObjects(true);
        // Counts above rolls.Length are kept but show only the slots there are; a negative count
        // shows none.
        for (int i = 0; i < numberOfRolls && i < rolls.Length; i++)
        {
            rolls[i].GetChild(0).GetComponent<Renderer>().enabled = true;
        }
    }

    private void AutoHWPatTimeUpdate(int sushiLeft)
    {
        initiateEating = true;
        this.sushiLeft = sushiLeft;
    }

    void HideAllRolls()
    {
        for (int i = 0; i < rolls.Length; i++)
        {
            rolls[i].GetChild(0).GetComponent<Renderer>().enabled = false;
        }
    }
    void ToggleStaticObjects(bool isOn)
    {
        bowl.gameObject.SetActive(isOn);
        for (int i = 0; i < objectsToHide.Length; i++)
        {
            objectsToHide[i].SetActive(isOn);
        }
    }
}
