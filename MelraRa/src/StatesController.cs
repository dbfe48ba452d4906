/*
 * Step navigation buttons for a lesson. lastCountState holds the furthest step reached; it is
 * raised from CurrentStateChanged and reset to 0 on ChangedLesson, and forward moves stop there
 * unless debugMode is on. Init must run before the buttons or events work, and every move
 * refreshes which buttons are interactable.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatesController: MonoBehaviour
{
    #region Serialize Fields
    [SerializeField] Button nextStateBtn;
    [SerializeField] Button backStateBtn;
    [SerializeField] Button toLastStateBtn;
    [SerializeField] Button toFirstStateBtn;
    #endregion
    #region Private Fileds and Properties
    [SerializeField] bool debugMode;
    #endregion
    #region Public Fields and Properties
    public int lastCountState;
    #endregion
    #region Public Methods
    public void Init()
    {
        // Init always turns debug mode off, overriding the inspector value.
        debugMode = false;
        nextStateBtn.onClick.AddListener(()=> MoveNextState());
        backStateBtn.onClick.AddListener(() => MoveBackState());
        toLastStateBtn.onClick.AddListener(() => MoveToLastState());
        toFirstStateBtn.onClick.AddListener(() => MoveToFirstState());
        LessonsController.CurrentStateChanged += UpdateLastCountState;
        LessonsController.ChangedLesson += ResetLastCountState;
    }

    private void OnEnable()
    {
        UpdateUI();
    }

    private void OnDestroy()
    {
        LessonsController.CurrentStateChanged -= UpdateLastCountState;
        LessonsController.ChangedLesson -= ResetLastCountState;
    }

    public void MoveNextState()
    {
        // Forward is allowed only below the furthest step reached, and debug mode skips that
        // limit. For example, having reached step 5, a press at step 3 advances, while a press at
        // step 5 does nothing.
        if (LessonsController.I.CurrentState < lastCountState && !debugMode)
        {
            LessonsController.I.PlayState(1);
        }
        else if(debugMode)
        {
            LessonsController.I.PlayState(1);
        }
        UpdateUI();
    }

    public void MoveBackState()
    {
        if (LessonsController.I.CurrentState - 1 >= 0)
        {
            LessonsController.I.PlayState(-1);
        }
        else if(debugMode)
        {
            // In debug mode at step 0, PlayState(-1) clamps back to 0 and replays step 0.
            LessonsController.I.PlayState(-1);
        }
        UpdateUI();
    }

    public void MoveToLastState()
    {
        if ( LessonsController.I.CurrentState != lastCountState)
        {
            LessonsController.I.ClearScene();
            // Jumps straight to the step through PlayScheduled after clearing the scene, so
            // PlayState's clip and camera branching is skipped.
            LessonsController.I.PlayScheduled(lastCountState);
        }
        UpdateUI();
    }
    
    public void MoveToFirstState()
    {
        if (LessonsController.I.CurrentState != 0)
        {
            LessonsController.I.ClearScene();
            LessonsController.I.PlayScheduled(0);
        }
        UpdateUI();
    }
    #endregion
    #region Private Methods

    private void UpdateLastCountState(int currState, int allStates)
    {
        // The counter only grows, so stepping back keeps the furthest step reached.
        if (currState > lastCountState)
        {
            lastCountState = currState;
        }
        UpdateUI();
    }
    
    private void UpdateUI()
    {
        int currSate = LessonsController.I.CurrentState;
        nextStateBtn.interactable = ( currSate != lastCountState || debugMode );
        backStateBtn.interactable = ( currSate != 0 || debugMode );
        // To-last and to-first ignore debug mode.
        toLastStateBtn.interactable = (currSate != lastCountState);
        toFirstStateBtn.interactable = (currSate != 0);
    }

    private void ResetLastCountState()
    {
        lastCountState = 0;
    }
    #endregion
}
