/*
 * Switches between the 2D UI, the 3D scene and an abacus close-up, and plays SorobanAnimator's
 * reaction to an answer. Show3D and ShowUI flip the two canvases and this object's active state.
 * ShowAbacus moves to the abacus camera and input, notes whether the game canvas was on so
 * HideAbacus can return to it, and fills the abacus display with the current example. A tap on the
 * display reveals or hides the example's result.
 */
using Api.Types;
using MelraRa;
using NaughtyAttributes;
using System.Collections.Generic;
using System.Linq;
using TeacherPro.Lessons;
using UnityEngine;
using UnityEngine.EventSystems;

public class QuavivexAnimationHelper : Singleton<QuavivexAnimationHelper>
{
    public AssetLoader assetLoader;

    [SerializeField] Transform dedPlace;
    [SerializeField] Transform schoolSignPlace;
    [SerializeField] Canvas uiCanvas;
    [SerializeField] Canvas gameCanvas;
    
    [SerializeField] BoardController boardController;
    [SerializeField] GameObject mainCamera;
    [SerializeField] GameObject abacusCamera;
    [SerializeField] GameObject abacusCanvas;
    [SerializeField] GameObject abacusInput;
    [SerializeField] AbacusController abacus;

    /// <summary>
    /// True when the game canvas was on as ShowAbacus ran; HideAbacus then re-enables it instead of
    /// going back to the UI view.
    /// </summary>
    bool gameActive;
    TaskGame currentGame;
    GameSequence currentSeq;
    bool currentExampleVisible;
    /// <summary>
    /// Set on pointer down over the display and cleared on pointer up, so a tap toggles only when
    /// both land on it.
    /// </summary>
    bool _waitAbacusDisplayClick;
    /// <summary>
    /// Set only for multiplication games from the game panel's first two operations; e.g. 7 and 8
    /// give "7×8" and 56.
    /// </summary>
    string currentMultExample;
    int currentMultResult;

    public override void Start()
    {
        base.Start();
        abacus.onCheckAnswer += PaintHint;
    }

    public void PlayAnimation(int result, bool correct)
    {
        boardController.SetColor(correct ? Color.green : Color.red);
        boardController.SetNumberString(result.ToString());
        SorobanAnimator.I.ResetQueue();
        SceneCamera.Instance.SetSmoothCameraPlace(SceneCameraPlace.PreGame);
        // Every fifth correct answer in a row dances instead of the happy reaction, e.g. streaks 5
        // and 10; a wrong answer resets the streak to 0.
        if (correct)
        {
            LessonManager.I.winStreak++;
            if (LessonManager.I.winStreak % 5 == 0)
                SorobanAnimator.I.Dance();
            else
                SorobanAnimator.I.Happy();
        }
        else
        {
            LessonManager.I.winStreak = 0;
            SorobanAnimator.I.Angry();
        }
    }

    public void SetActive(bool flag) => gameObject.SetActive(flag);

    public void ShowUI()
    {
        SetActive(false);
        SetActiveAbacus(false);
        ShowCanvas(true);
    }

    public void Show3D()
    {
        SetActiveAbacus(false);
        boardController.ResetBoard();
        SetNumberString(string.Empty);
        SetActive(true);
        ShowCanvas(false);
        LoadBundleAssets();
    }

    public void ShowAbacus()
    {
        currentGame = LessonManager.I.GetCurrentGame();
        currentSeq = currentGame?.GetSequence();

        if (currentGame != null && currentGame.gameType == GameType.Mult)
        {
            var operations = TeacherPro.TProUIManager.I.GetPanel<TeacherPro.GamePanel>().currentMultOperations;
            currentMultExample = $"{operations[0].GetNumber()}×{operations[1].GetNumber()}";
            currentMultResult = operations[0].GetNumber() * operations[1].GetNumber();
        }

        // Both are needed because ToggleExampleResult reads the game type and the sequence;
        // otherwise the display is turned off.
        if (currentGame != null && currentSeq != null)
        {
            ToggleExampleResult(false);
            abacus.SetDisplay(true);
            abacus.SetMode(!currentGame.inMind);
            ToggleExampleResult(false);
        }
        else
        {
            abacus.SetDisplay(false);
        }

        // If the game canvas was off, Show3D runs first and the game canvas it enables is switched
        // off again.
        gameActive = gameCanvas.enabled;
        if (gameActive)
        {
            gameCanvas.enabled = false;
        }
        else
        {
            Show3D();
            gameCanvas.enabled = false;
        }

        SetActiveAbacus(true);
    }

    public void HideAbacus()
    {
        if (gameActive)
            gameCanvas.enabled = true;
        else
            ShowUI();

        SetActiveAbacus(false);
    }

    /// <summary>
    /// true gives control, camera, canvas and input to the abacus and turns the main camera off;
    /// false reverses each.
    /// </summary>
    public void SetActiveAbacus(bool flag)
    {
        abacus.ToggleControllable(flag);
        mainCamera.SetActive(!flag);
        abacusCamera.SetActive(flag);
        abacusCanvas.SetActive(flag);
        abacusInput.SetActive(flag);
    }

    public void ToggleView()
    {
        if (gameObject.activeSelf) ShowUI();
        else Show3D();
    }

    public void OnAbacusDisplayDown(BaseEventData data)
    {
        _waitAbacusDisplayClick = CheckDisplayPos(data);
    }
    public void OnAbacusDisplayUp(BaseEventData data)
    {
        if (_waitAbacusDisplayClick && CheckDisplayPos(data)) 
            ToggleExampleResult(!currentExampleVisible);

        _waitAbacusDisplayClick = false;
    }

    /// <summary>
    /// Raycasts every UI element under the pointer and reports whether any hit is tagged
    /// AbacusDisplay; the event data must be a PointerEventData.
    /// </summary>
    private bool CheckDisplayPos(BaseEventData data)
    {
        PointerEventData pointerData = (PointerEventData)data;
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, results);
        return results.Any(x => x.gameObject.CompareTag("AbacusDisplay"));
    }

    internal void SetNumberString(string text) => boardController.SetNumberString(text);
    internal void ResetColor() => boardController.ResetColor();

    /// <summary>
    /// e.g. hidden gives "7×8 = ?" and shown gives "7×8 = 56"; other games use the sequence line
    /// and result.
    /// </summary>
    private void ToggleExampleResult(bool flag)
    {
        currentExampleVisible = flag;
        string text = currentGame.gameType == GameType.Mult ? currentMultExample : currentSeq.GetLine();

        if (flag)
        {
            text += " = " + (currentGame.gameType == GameType.Mult ? currentMultResult : currentSeq.GetResult());
        }
        else
        {
            text += " = ?";
        }

        abacus.SetNumberString(text);
    }

    private void OnDestroy()
    {
        abacus.onCheckAnswer -= PaintHint;
    }

    private void PaintHint(bool correct)
    {
        abacus.TurnOn();
    }

    private void ShowCanvas(bool showUI)
    {
        uiCanvas.enabled = showUI;
        gameCanvas.enabled = !showUI;
    }

    public void LoadBundleAssets()
    {
        // A loaded bundle is used without waiting; otherwise the loader falls back to default
        // bundles.
        if (assetLoader.bundleLoaded)
        {
            assetLoader.waitLoading = false;
            assetLoader.useDefaultBundles = false;
        }
        else
            assetLoader.useDefaultBundles = true;

        // Default scene objects are destroyed when default animations are set and real bundles are
        // used; otherwise loading stops if SorobanAnimator.CheckInstance(true) returns true.
        if (Session.I.useDefaultAnimations && !assetLoader.useDefaultBundles)
            DestroyDefaultAssets();
        else if (SorobanAnimator.CheckInstance(true))
            return;

        Session.I.LoadSorobanAnimationLengths();
         
        assetLoader.InstantiateAssetBundles(transform, null,
            new KeyValuePair<Vector3, Quaternion>(dedPlace.position, dedPlace.rotation),
            new KeyValuePair<Vector3, Quaternion>(schoolSignPlace.position, schoolSignPlace.rotation));
    }

    /// <summary>
    /// Destroys whichever children named DedSoroban, StaticEnvironment, Trees and Lights exist; the
    /// Button attribute adds an inspector button for it.
    /// </summary>
    [Button]
    public void DestroyDefaultAssets()
    {
        Transform dedSoroban = transform.Find("DedSoroban");
        Transform staticEnv = transform.Find("StaticEnvironment");
        Transform allTrees = transform.Find("Trees");
        Transform mainLights = transform.Find("Lights");

        if (dedSoroban != null)
            Destroy(dedSoroban.gameObject);
        if (staticEnv != null)
            Destroy(staticEnv.gameObject);
        if (allTrees != null)
            Destroy(allTrees.gameObject);
        if (mainLights != null)
            Destroy(mainLights.gameObject);
    }

    internal bool GetUICanvasEnabled() => uiCanvas.enabled;
}
