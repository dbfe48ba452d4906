/*
 * Runs an in-scene ATM as a state machine over currentWindow. The active window decides what a
 * keypad digit does (SetButtonValue), what Enter does (Entry) and what UpdateScreen draws. In
 * Authorization, digits build pinEntered, which Entry compares with User.Instance.PINCode to reach
 * Main or Wrong. The menu methods jump straight to a window. Camera moves go through SceneCamera:
 * ShowAtmAnim and Hide fly the camera and switch the UI on or off in the arrival callback, while
 * SwitchView moves between the normal and PIN close-up places only while the UI is active.
 */
using System;
using Lean.Transition;
using TMPro;
using UnityEngine;

public class ATMController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it is null until an ATMController has woken; if several exist, the last to
    /// wake wins.
    /// </summary>
    public static ATMController Instance;

    [SerializeField] private GameObject ui;
    [SerializeField] private TextMeshPro screenAtm;
    /// <summary>
    /// Serialized, so the Inspector picks the starting window; its default enum value is
    /// Authorization. UpdateScreen is not called at startup, so the screen keeps its scene text
    /// until the first transition.
    /// </summary>
    [SerializeField] private CurrentWindow currentWindow;
    
    [SerializeField] private GameObject mainScreen;
    [SerializeField] private GameObject shopScreen;

    [SerializeField] private GameObject loader;
    
    /// <summary>
    /// Starts null. C# string concatenation treats null as empty, so pressing 4 then 7 gives "47".
    /// It is reset by Clear and by the Wrong screen.
    /// </summary>
    private string pinEntered;
    
    private enum CurrentWindow
    {
        Authorization,
        Wrong,
        Main,
        TransferMoney_Card,
        TransferMoney_Amount,
        WithdrawCash,
        DepositCash,
        Success,
        Shop
    }

    public Transform normalCameraPlace;
    public Transform pinCameraPlace;

    private void Awake()
    {
        Instance = this;
    }

    public bool uiActive => ui.activeSelf;
    
    /// <summary>
    /// Digits append to the visible text in every input window. Only Authorization also records
    /// them in pinEntered. For example, "Enter pin:\n" plus presses 1 and 2 gives "Enter pin:\n12"
    /// and a pinEntered of "12". In Wrong and Success any digit acts as a dismiss key. Main and
    /// Shop ignore digits.
    /// </summary>
    public void SetButtonValue(int valueButton)
    {
        switch (currentWindow)
        {
            case CurrentWindow.Authorization:
                screenAtm.text += valueButton;
                pinEntered += valueButton;
                break;
            case CurrentWindow.Wrong:
                currentWindow = CurrentWindow.Authorization;
                UpdateScreen();
                break;
            case CurrentWindow.TransferMoney_Card:
                screenAtm.text += valueButton;
                break;
            case CurrentWindow.TransferMoney_Amount:
                screenAtm.text += valueButton;
                break;
            case CurrentWindow.Success:
                currentWindow = CurrentWindow.Main;
                UpdateScreen();
                break;
            case CurrentWindow.WithdrawCash:
                screenAtm.text += valueButton;
                break;
            case CurrentWindow.DepositCash:
                screenAtm.text += valueButton;
                break;
            case CurrentWindow.Main:
                break;
        }
    }

    public void TransferMoney()
    {
        currentWindow = CurrentWindow.TransferMoney_Card;
        UpdateScreen();
    }

    public void WithdrawCash()
    {
        currentWindow = CurrentWindow.WithdrawCash;
        UpdateScreen();
    }
    
    public void DepositCash()
    {
        currentWindow = CurrentWindow.DepositCash;
        UpdateScreen();
    }

    public void Shop()
    {
        currentWindow = CurrentWindow.Shop;
        UpdateScreen();
    }

    /// <summary>
    /// Transfer, withdraw and deposit only advance windows here; the typed digits are not read.
    /// Main, Shop, Wrong and Success ignore Enter.
    /// </summary>
    public void Entry()
    {
        switch (currentWindow)
        {
            case CurrentWindow.Authorization:
                if (pinEntered == User.Instance.PINCode)
                {
                    currentWindow = CurrentWindow.Main;
                    UpdateScreen();
                }
                else
                {
                    currentWindow = CurrentWindow.Wrong;
                    UpdateScreen();
                }
                break;
            case CurrentWindow.TransferMoney_Card:
                currentWindow = CurrentWindow.TransferMoney_Amount;
                UpdateScreen();
                break;
            case CurrentWindow.TransferMoney_Amount:
                currentWindow = CurrentWindow.Success;
                UpdateScreen();
                break;
            case CurrentWindow.WithdrawCash:
            case CurrentWindow.DepositCash:
                currentWindow = CurrentWindow.Success;
                UpdateScreen();
                break;
        }
    }

    /// <summary>
    /// This wipes the prompt line as well, so digits typed after Clear appear without the "Enter
    /// pin:" prefix.
    /// </summary>
    public void Clear()
        => screenAtm.text = pinEntered = string.Empty;

    public void ToggleUI(bool flag)
        => ui.SetActive(flag);

    /// <summary>
    /// The check stops camera moves while the ATM UI is hidden; true selects the PIN close-up and
    /// false the normal view.
    /// </summary>
    public void SwitchView(bool state)
    {
        if (!uiActive)
            return;
        
        if (state)
            SceneCamera.Instance.SetSmoothCameraPlace(pinCameraPlace, null, false);
        else
            SceneCamera.Instance.SetSmoothCameraPlace(normalCameraPlace, null, false);
    }

    /// <summary>
    /// Hiding the UI here makes uiActive false until ShowAtmAnim's callback, so earlier SwitchView
    /// calls do nothing.
    /// </summary>
    private void Start()
        => ui.SetActive(false);

    /// <summary>
    /// Both panels are hidden first, so at most the one matching the new window (Main or Shop) is
    /// visible. The default case throws for values outside the enum, such as an arbitrary cast
    /// integer.
    /// </summary>
    private void UpdateScreen()
    {
        mainScreen.SetActive(false);
        shopScreen.SetActive(false);

        switch (currentWindow)
        {
            case CurrentWindow.Authorization:
                screenAtm.text = "Enter pin:\n";
                SwitchView(true);
                break;
            case CurrentWindow.Wrong:
                // Dropping the typed PIN here means the next attempt after a dismiss starts from
                // empty.
                pinEntered = "";
                screenAtm.text = "Wrong PIN";
                break;
            case CurrentWindow.Main:
                screenAtm.text = "Hi, " + User.Instance.Name;
                mainScreen.SetActive(true);
                SwitchView(false);
                break;
            case CurrentWindow.TransferMoney_Card:
                screenAtm.text = "Enter card number:\n";
                SwitchView(true);
                break;
            case CurrentWindow.TransferMoney_Amount:
                screenAtm.text = "Enter amount:\n";
                SwitchView(true);
                break;
            case CurrentWindow.WithdrawCash:
                screenAtm.text = "Enter the amount:\n";
                SwitchView(true);
                break;
            case CurrentWindow.DepositCash:
                screenAtm.text = "Enter the amount:\n";
                SwitchView(true);
                break;
            case CurrentWindow.Shop:
                screenAtm.text = "Select the item:\n";
                shopScreen.SetActive(true);
                break;
            case CurrentWindow.Success:
                screenAtm.text = "Success";
                SwitchView(false);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// The UI appears only once the camera reaches normalCameraPlace, through the callback; Hide is
    /// the reverse and deactivates the UI on arrival at the PreGame place.
    /// </summary>
    public void ShowAtmAnim()
    {
        UIPrimeController.I.GoBankPanel();
        SceneCamera.Instance.SetSmoothCameraPlace(normalCameraPlace, 
            () => { ui.SetActive(true); }, true);
    }

    public void Hide()
    {
        SceneCamera.Instance.SetSmoothCameraPlace(SceneCameraPlace.PreGame, 
            () => { ui.SetActive(false); }, false);
    }

    public void SetLoader(bool flag)
        => loader.SetActive(flag);
}
