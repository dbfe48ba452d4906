/*
 * Drives a lesson as an ordered list of LessonState steps, with CurrentState as the index of the
 * active step. Assigning Lesson, or calling PickTeacherLesson, has LessonCreator build the states,
 * and StartLesson is the registered callback: it plays the current step's clip and raises the
 * lesson and step events. Each step's action method (Abacus, Hands, Mind, Audio, Control) sets the
 * mode flags and prepares the abacus. Results come back through ContinueLesson, ReturnPreviousTask
 * or RepitState, which move CurrentState and play audio with camera and emotion animations.
 * Running past the last step, or failing a control check, calls EndLesson, which saves progress
 * through SaveLoadLessonsProgress and resets every per-lesson flag.
 */
using System;
using Api;
using Api.Types;
using AR;
using School;
using System.Collections;
using System.Collections.Generic;
using Debug = Utils.DebugEx;
using UnityEngine;
using MelraRa;
using MelraRa.TestGame;
using AR.Utils;

public class LessonsController : Singleton<LessonsController>
{ 
    #region Serialize Fields
    public LessonCreator lessonCreator;
    public ControlAnim controlAnim;
    public ControlAudio controlAudio;
    public AbacusController abacus;
    #endregion
    #region Private Fileds and Properties
    Lesson _lesson;
    int _currentState;
    #endregion
    #region Public Fields and Properties
    [System.NonSerialized] public string loadedText;
    public List<LessonState> states;
    public bool inLesson = false;
    public bool inState = false;
    public bool mind = false;
    public bool isControl = false;
    public bool inLine = false;
    public bool setFirst = false;
    public bool nullify = false;
    public bool wasHint;
    public Lesson Lesson
    {
        get {
            return _lesson;
        }
        set {
            // Setting a lesson starts building it through PickLesson and then restores its saved
            // step; a negative saved currState becomes 0.
            _lesson = value;
            PickLesson();
            _currentState = _lesson.currState > 0 ? _lesson.currState: 0;
        }
    }
    public int CurrentState
    {
        get { return _currentState; }
        set {
            _currentState = value;
            // Every assignment raises CurrentStateChanged(step, states.Count), so states must be
            // non-null whenever CurrentState is set. StatesController listens to this event to
            // track progress.
            CurrentStateChanged?.Invoke(_currentState, states.Count);
        }
    }
    /// <summary>
    /// Because the event is static, its handlers outlive this object; ClearAllEvents nulls it when
    /// the school scene unloads.
    /// </summary>
    public static System.Action<int, int> CurrentStateChanged;
    #endregion
    //Для отладки
    [Header("Для отладки")]
    public int needState;
    public int needLesson;
    [SerializeField] GameObject _controlBanner;
    [SerializeField] bool isOnline;
    public bool showSkipBackButtons;
    public bool isTeacherMode;

    #region Events
    public delegate void LessonDelegate();
    public static event LessonDelegate ChangedLesson;
    public static event LessonDelegate StartedLesson;
    #endregion
    
    private void Awake()
    {
        // Forces lesson mode first, because the ESManager handlers below ignore events in any
        // other mode.
        NewRoomController.I.testMode = Mode.Lesson;
        NewRoomController.mode = Mode.Lesson;
        Session.IsNewApi = true;
        Api.HomeworkApi.currentHomework = new Homework();

        // When NoInstance reports no ESManager yet, the handlers are wired once OnLoaded fires;
        // otherwise they are wired at once. The -= before += stops repeated Awakes from adding the
        // handler twice.
        if(Singleton<MelraRa.ESManager>.NoInstance())
        {
            ESManager.OnLoaded -= TorleLixHelperLoaded;
            ESManager.OnLoaded += TorleLixHelperLoaded;
        }
        else
        {
            TorleLixHelperLoaded();
        } 

        // Progress is saved when the school scene exits, and static events are cleared on unload
        // so this scene's handlers don't linger.
        SchoolSceneManager.OnExit += () => SaveLesson();
        SchoolSceneManager.OnUnload += () => ClearAllEvents();
    }

    #region EabacusDelegates
    private void TorleLixHelperLoaded()
    {
        // Removing each handler before adding it keeps a single subscription, even if this runs
        // both from Awake and from OnLoaded.
        ESManager.I.OnDigitsChanged -= DigitsChanged;
        ESManager.I.OnStepChanged -= OnStepChanged;
        ESManager.I.OnTestStateChanged -= OnTestStateChanged;

        ESManager.I.OnDigitsChanged += DigitsChanged;
        ESManager.I.OnStepChanged += OnStepChanged;
        ESManager.I.OnTestStateChanged += OnTestStateChanged;
    }
    private void OnTestStateChanged(TorleLix soroban,
        MelraRa.WebSocketHelper.TestStepState state)
    {
        if (NewRoomController.mode != Mode.Lesson) return;

        // A HintShow state shows the hint; any other test-step state clears the paint on the
        // abacus.
        if(state == MelraRa.WebSocketHelper.TestStepState.HintShow)
        {
            NewRoomController.I.ShowHint(TestStepGameManager.WasHint);
        }
        else
        {
            abacus.ClearPaint();
        }
    }
    private void OnStepChanged(TorleLix soroban, int step)
    {
    }
    private void DigitsChanged(TorleLix torlelix, int value)
    {
        if (NewRoomController.mode != Mode.Lesson) return;

        // In mind mode the physical abacus must be kept at zero: a nonzero value opens the nullify
        // prompt, and returning to 0 closes the prompt if it is open. Outside mind mode the
        // reported value is animated on the abacus.
        if (NewRoomController.isMindActive)
        {

            if (value != 0)
            {
                UILessonPanel.I.SetNullifyWindowText();
                UILessonPanel.I.nullifyLeanWindow.TurnOn();
            }
            else
            {
                if (UILessonPanel.I.CheckNulifyWindow())
                {
                    UILessonPanel.I.CloseNulifyWindow();
                }
            }
        }
        else
        {
            abacus.AnimateNumber(value);
        }
    }
    #endregion
    #region Public Methods
    public void PickLesson()
    {        
        // Registers StartLesson as LessonCreator's static callback before creation of the lesson
        // from its path begins.
        LessonCreator.callback = StartLesson;
        lessonCreator.CreateLessonOnline(_lesson.path); 
    }

    public void PickTeacherLesson(string loadedText, List<AudioClip> audioClips)
    {
        LessonCreator.callback = StartLesson;
        // Teacher lessons are built from local CSV text and clips, and states is filled directly
        // through the out parameter.
        lessonCreator.CreateComplexLesson(loadedText, audioClips, out states); 
    }

    private void StartLesson()
    {
        inLesson = true;
        RoomController.I?.SetDeskText(_lesson == null ? "" : _lesson.name);
        // A step without its own clip borrows the nearest earlier step's clip. For example,
        // starting at step 4 where steps 4 and 3 have no clip but step 2 has one, step 4 gets step
        // 2's clip, and the list keeps it. If no clip is found, the loop ends at i = -1 and the
        // clip stays null.
        if (states[CurrentState].clip == null)
        {
            for (int i = CurrentState; states[CurrentState].clip == null && i >= 0; i--)
            {
                if (states[i].clip != null)
                {
                    states[CurrentState].clip = states[i].clip;
                    break;
                }
            }
        }
        controlAudio.PlayClip(states[CurrentState].clip);
        // ChangedLesson fires first, then StartedLesson, then the step event; StatesController
        // resets its reached-step counter on ChangedLesson.
        ChangedLesson?.Invoke();

        StartedLesson?.Invoke(); 
        CurrentStateChanged?.Invoke(CurrentState, states.Count);
        TestStepGameManager.StartCurrentLesson();
    }
    
    public void ContinueLesson()
    {
        // After a hint, the same step is repeated with the Repit sound instead of advancing. The
        // flag is cleared so the next success advances normally.
        if (wasHint)
        {
            wasHint = false;
            RepitAction(SoundType.Repit);
        }
        else
        {
            StartCoroutine(ContinueLessonCoroutine(true, true));
        }
    }
    
    /// <summary>
    /// Callback for the control check from StatRequest. A pass continues to the next step; a fail
    /// shows the control banner and ends the lesson as not completed.
    /// </summary>
    public void ContinueLesson (bool result)
    {
        if (result)
        {
            isControl = false;
            ContinueLesson();
        }
        else
        {
            _controlBanner.SetActive(true);
            EndLesson(false);
        }
    }
    
    public void EndLesson(bool result = false)
    {
        // Audio, camera callbacks and the coroutines here and on NewRoomController are all stopped
        // first, so no pending step action runs after the lesson ends.
        controlAudio.StopAudio();
        Action onEnd = null;
        SceneCamera.Instance.ClearCallbackAction();
        
        // Only a completed lesson gets the celebration and the end window. These run once the
        // camera reaches PreGame, and states is dropped there.
        if(result)
        {
            onEnd = () =>
            {
                controlAnim.PlayPositiveEmotions();
                AudioController.I.PlayCorrectAnswer();
                states = null;
                UILessonPanel.I.endLeanWindow.TurnOn();
            };
        }
        SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame, onEnd);
        RoomController.I?.SetDeskText("");
        NewRoomController.I.StopAllCoroutines();
        NewRoomController.I.StopReadySteadyGo() ;
        StopAllCoroutines();
        if(!isTeacherMode)
        {
            // Progress is not saved in teacher mode. A step index at or past the end is stored as
            // 0, so a finished lesson reopens at its first step; isOver records whether it was
            // completed.
            _lesson.currState = CurrentState >= states.Count ? 0 : CurrentState;
            _lesson.isOver = result;
            SaveLoadLessonsProgress.I.SaveLesson(_lesson);
        }
        // Per-lesson state is reset only after saving. Setting CurrentState raises
        // CurrentStateChanged, and ChangedLesson comes last so listeners see the finished state.
        _lesson = null;
        inLesson = false;
        CurrentState = 0;
        inState = false;
        isControl = false;
        mind = false;
        ChangedLesson?.Invoke();
    }
    //Выполнить действия, относящиеся к примерам на абакусе
    public void Abacus()
    {
        // Abacus and Mind differ only in the mind flag: abacus.SetMode gets true for abacus work
        // and false for mind work. Both read inline and setFirst from the current step, preset the
        // first number when setFirst is on, pause narration and pass control to
        // NewRoomController.RunLessonState.
        inState = true;
        mind = false;
        NewRoomController.isMindActive = false;
        inLine = states[CurrentState].inline;
        setFirst = states[CurrentState].setFirst;
        if (setFirst)
        {
            SetNumberOnAbacus();
        }
        controlAudio.Pause();
        abacus.SetMode(!mind);
        NewRoomController.I.RunLessonState();
    }
    //Выполнить действия, относящиеся к примерам в воздухе
    public void Hands()
    {
        // Air examples turn off abacus control, read setFirst and nullify for the step, and hand
        // the example to the school board in HandsCoroutine.
        abacus.ToggleControllable(false);
        setFirst = states[CurrentState].setFirst;
        nullify = states[CurrentState].nullify;
        if (setFirst)
        {
            SetNumberOnAbacus();
        }
        StartCoroutine(HandsCoroutine());
    }

    public void Mind()
    {
        inState = true;
        mind = true;
        // Same flow as Abacus, but mind is true here, so abacus.SetMode receives false.
        NewRoomController.isMindActive = false;
        inLine = states[CurrentState].inline;
        setFirst = states[CurrentState].setFirst;
        if (setFirst)
        {
            SetNumberOnAbacus();
        }
        controlAudio.Pause();
        abacus.SetMode(!mind);
        NewRoomController.I.RunLessonState();
    }
    public void Audio()
    {
        // An audio-only step has nothing to wait for, so it advances to the next step at once.
        ContinueLesson();
    }
    public void Control()
    {
        inState = true;
        isControl = true;
        // The check is done in the mind when the step is not marked eabacus. The step's topic,
        // type and width are written into the current homework, and StatRequest answers through
        // ContinueLesson(bool).
        mind = !states[CurrentState].eabacus;         
        controlAudio.Pause();
        SetDataToHomework(HomeworkApi.currentHomework); //Записывает данные в ДЗ
        StatRequest.I.GetStat(HomeworkApi.currentHomework);
    }
    public void ReturnPreviousTask(SoundType soundType = SoundType.Bad)
    {
        wasHint = false;
        CurrentAction();
        // errorOrder is a 1-based step number to fall back to, with 0 meaning none; errorOrder 3
        // replays step index 2. If that step has a clip, the camera moves to PreGame, negative
        // emotions play, and then the step is scheduled with the feedback sound. Otherwise only
        // the index is set and the sound plays 1 s later. With no errorOrder, only the sound plays
        // and the step stays.
        int errorOrder = states[CurrentState].errorOrder;
        if (errorOrder != 0 && states[errorOrder - 1].clip != null) // Устанавливаем состояние из которого следует повторить упражнение 
        {
            inState = false;
            SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame, () => controlAnim.PlayNegativeEmotions(
                    () => PlayScheduled(errorOrder - 1, true, soundType)));
            
        }
        else if (errorOrder != 0)
        {
            CurrentState = errorOrder - 1;
            MonoBehaviorEx.Invoke(this, () => controlAudio.PlaySound(soundType), 1f);
        }
        else
        {
            MonoBehaviorEx.Invoke(this, () => controlAudio.PlaySound(soundType), 1f);
        }
    }
    public void PlayScheduled(int indexState, bool needSound = false, SoundType sound = SoundType.Bad)
    {
        CurrentState = indexState;
        if (needSound)
        {
            // With needSound, the step clip is passed to PlaySound along with the feedback sound.
            // Otherwise only the clip plays, and the camera moves to PreGame if there is a clip
            // and it is elsewhere.
            controlAudio.PlaySound(sound, states[indexState].clip);
        }
        else
        {
            controlAudio.PlayClip(states[CurrentState].clip);
            if (states[CurrentState].clip != null && SceneCamera.Instance.CurrentCameraPlace != SceneCameraPlace.PreGame)
                SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);
        }
        // A step with no clip stops whatever audio is still playing.
        if (states[CurrentState].clip == null)
        {
            controlAudio.StopAudio();
        }        
    }
    public void PlayState()
    {
        if (inLesson)
        {
            // The step's action starts after 0.5 s, and the Count check skips it when states is
            // empty. A step marked hide turns the abacus display text off.
            controlAnim._goTimer = false;
            MonoBehaviorEx.Invoke(this, () =>
            {
                if (states.Count > 0)
                {
                    states[CurrentState].Play();
                    abacus.SetActiveDisplayText(!states[CurrentState].hide);
                }
            }, 0.5f);
        }
    }
    // Повторить упражнение
    public void RepitState()
    {
        int errorOrder = states[CurrentState].errorOrder;
        inState = false;
        // The fallback order is: an errorOrder step with a clip is rescheduled from PreGame, else
        // the current clip replays from PreGame, else the step action restarts directly.
        if (errorOrder != 0 && states[errorOrder - 1].clip != null)
        {
            SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame,
                () => PlayScheduled(errorOrder - 1, false, SoundType.Bad));           
        }
        else if (states[CurrentState].clip != null)
        {
            SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame,
                () => controlAudio.PlayClip(states[CurrentState].clip));
        }
        else
        {
            PlayState();
        }
        NewRoomController.I.StopReadySteadyGo();
    }
    public void PlayState(int delta)
    {
        wasHint = false;
        // Moves by delta and clamps at 0 from below, so CurrentState 0 with delta -1 stays 0 and
        // replays step 0. Reaching states.Count ends the lesson as completed.
        CurrentState += delta;
        if (CurrentState < 0) CurrentState = 0;
        if(CurrentState >= states.Count)
        {
            EndLesson(true);
        }
        else
        {
            ClearScene();
            
            // A step with a clip plays it. If the camera must first return to PreGame, this goes
            // through ContinueLessonCoroutine with no advance and no feedback sound; if the camera
            // is already there, it is scheduled directly. A step without a clip starts its action
            // at once.
            if(states[CurrentState].clip != null && SceneCamera.Instance.CurrentCameraPlace !=  SceneCameraPlace.PreGame) 
            {                
                StartCoroutine(ContinueLessonCoroutine(false, false));
            }
            else if(states[CurrentState].clip != null && SceneCamera.Instance.CurrentCameraPlace == SceneCameraPlace.PreGame)
            {
                PlayScheduled(CurrentState);
            }
            else if(states[CurrentState].clip == null) //Clip is Null
            {
                controlAudio.StopAudio();
                PlayState();
            }
        }
        NewRoomController.I.submitButton.SetActive(false);
    }
    public void ClearScene()
    {
        // Stops animations and coroutines on the abacus, the room controller and this object, and
        // clears camera callbacks, so jumping to another step leaves nothing running from the old
        // one.
        RoomController.I.abacusAnimator.Stop();
        abacus.StopAllCoroutines();
        NewRoomController.I.StopAllCoroutines();
        SceneCamera.Instance.ClearCallbackAction();
        StopAllCoroutines();
        RoomController.I.abacusAnimator.CleanAbacusElements();
        NewRoomController.I.submitButton.SetActive(false);
    }
    void RepitAction(SoundType soundType)
    {
        // Clears the abacus display string and plays the sound 1 s later.
        abacus.SetNumberString("");
        MonoBehaviorEx.Invoke(this, () => controlAudio.PlaySound(soundType), 1f);
    }
    public void CreateCurrentGameSeq (out GameSequence curSeq)
    {
        TypeAction type = CurrentAction();
        // curSeq is null when CurrentAction is None, for example past the last step.
        if(type != TypeAction.None) curSeq = new GameSequence(states[CurrentState].operations, states[CurrentState].checkTime);
        else curSeq = null;
    }
    public TypeAction CurrentAction()
    {
        // Past the end this returns None instead of indexing out of range.
        return CurrentState < states.Count ? states[CurrentState].typeAction : TypeAction.None;

    }
    public TypeAction LastState()
    {
        // Gives the type of the step just left. Beyond the end it gives None, at step 0 the step's
        // own type, and at any later step the previous one's; CurrentState 3 returns
        // states[2].typeAction.
        return CurrentState >= states.Count ? TypeAction.None :
               CurrentState - 1 >= 0 ? states[CurrentState - 1].typeAction : 
               states[CurrentState].typeAction;
    }
    public float GetHintTime()
    {
        return states[CurrentState].hintTime;
    }
    public LessonState GetCurrentState()
    {
        return states[CurrentState];
    }

    public void SetDataToHomework(Homework homework)
    {
        homework.game_topic = states[CurrentState].topic;
        homework.game_type = states[CurrentState].gameType.ToString();
        homework.width = states[CurrentState].width;
    }
    public void GetOperationsAndTime(out float checkTime, out List<string> operations)
    {
        checkTime = states[CurrentState].checkTime;
        operations = states[CurrentState].operations;
    }
    public List<string> GetOperations() => states[CurrentState].operations;
    public void SetNumberOnAbacus()
    {
        GameSequence curSeq;
        CreateCurrentGameSeq(out curSeq);
        // The first operation's number is animated onto the abacus as the starting value.
        abacus.AnimateNumber(curSeq.operations[0].GetNumber());
    }
    public void SaveLesson()
    {
        if(_lesson != null)
        {
            // Stores the current step index and writes it through SaveLoadLessonsProgress; with no
            // active lesson nothing is saved.
            _lesson.currState = CurrentState;
            SaveLoadLessonsProgress.I.SaveLesson(Lesson);
        }
    }
    /// <summary>
    /// Convert.ToInt32 throws if the first operation is not plain integer text.
    /// </summary>
    public int GetFirsNumOperation() => Convert.ToInt32(states[CurrentState].operations[0]);

    /// <summary>
    /// Returns 0 when the step does not preset a number, so the operation text is parsed only when
    /// setFirst is on.
    /// </summary>
    internal int GetNeedNum() => setFirst ? GetFirsNumOperation() : 0;

    #endregion
    private void ClearAllEvents()
    {
        // Static events keep their handlers across scenes, so they are nulled when the school
        // scene unloads.
        CurrentStateChanged = null;
        ChangedLesson = null;
        StartedLesson = null;
    }
    #region Coroutines
    public IEnumerator HandsCoroutine()
    {
        inState = true;
        abacus.HideMode();
        abacus.HideTimer();
        // Sends the step's air example and the setFirst and nullify flags to the school board; the
        // single yield only makes this a coroutine.
        RoomController.I.schoolBoard.Submit(states[CurrentState].GetExampleForHands(), setFirst, nullify);
        controlAudio.Pause();
        yield return null;
    }
    public IEnumerator ContinueLessonCoroutine(bool increaseCountState = true, bool playSound = true)
    {
        inState = false;
        
        // Advancing goes through the setter, which raises CurrentStateChanged. Without advancing,
        // the event is raised here so listeners still refresh.
        if (increaseCountState)
        {
            CurrentState++;
        }
        else CurrentStateChanged?.Invoke(CurrentState, states.Count);

        // Конец урока?
        if (CurrentState < states.Count)
        {
            // A hidden display is turned back on 2.5 s later.
            if (states[CurrentState].hide)
            {
                MonoBehaviorEx.Invoke(this, () => abacus.SetActiveDisplayText(true), 2.5f);
            }

            TypeAction last = LastState();
            // A step with no clip starts its action immediately, with no feedback or delay.
            if(states[CurrentState].clip == null)
            {
                PlayState();
                yield break;
            }

            // After an action step the coroutine waits 1.5 s. After an audio step, or at the
            // start, the timer and game mode are switched on instead.
            if(last != TypeAction.None && last != TypeAction.Audio)
            {
                yield return new WaitForSeconds(1.5f);
            }
            else
            {
                abacus.SetActiveTimerAndGameMode(true,true);
            }

            // The camera returns to PreGame first, with 2 s allowed for the move.
            if(SceneCamera.Instance.CurrentCameraPlace != SceneCameraPlace.PreGame)
            {
                SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);
                yield return new WaitForSeconds(2f);
            }

            // Praise and the Good sound precede the clip only after a real exercise (not None,
            // Control or Audio) and when playSound is set. Otherwise the clip plays plain, after 1
            // s unless the previous step was audio.
            if (last != TypeAction.None && last != TypeAction.Control && last != TypeAction.Audio && playSound)
            {
                controlAnim.PlayPositiveEmotions(() => controlAudio.PlaySound(SoundType.Good, states[CurrentState].clip));
            }
            else
            {
                if(last != TypeAction.Audio) yield return new WaitForSeconds(1f);
                controlAudio.PlayClip(states[CurrentState].clip);
            }

            
            //Очистка абакуса
            abacus.ResetAbacus();
            abacus.SetNumberString("");
        }
        else
        {
            // Running past the last step completes the lesson.
            EndLesson(true);
        }
    }
    #endregion
}
