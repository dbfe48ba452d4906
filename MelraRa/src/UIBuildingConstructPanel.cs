/*
 * Drives the building list and walk button of the home panel. On enable it refreshes the bead
 * config, then builds one item per building, and clicking an item opens a description popup that
 * can start construction. A finished construction hides the panel, flies the camera to the
 * building to fade it in, and five seconds later returns the camera and rebuilds the list. The
 * walk button is greyed and given a hint when walk time or homework blocks it; for guests, Update
 * refills walk time after a day.
 */
using Saves;
using School;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIBuildingConstructPanel : MonoBehaviour
{
    /// <summary>
    /// Every access makes sure the save is initialised before returning the current one.
    /// </summary>
    private SaveFile saveFile
    {
        get
        {
            SaveManager.InitSaveFile();
            return SaveManager.currentSave;
        }
    }

    [SerializeField] private TMP_Text beadsText;
    [SerializeField] private GameObject buildingItemPrefab;
    [SerializeField] private RectTransform content;
    [SerializeField] private GameObject panel;
    [SerializeField] private UIHint noEnergyWalkButtonHint;
    [SerializeField] private GameObject noEnergyTextGameObject;
    [SerializeField] private UIHint noHomeworkWalkButtonHint;
    [SerializeField] private GameObject noHomeworkTextGameObject;
    [SerializeField] private Sprite noChestImage;
    [SerializeField] private Sprite hasChestImage;

    public Button walkButton;

    /// <summary>
    /// The panel's own result of the last walk check, separate from WalkTimerController.canWalk.
    /// </summary>
    private bool canWalk = true;

    private UIBuildingItem[] uIbuildingItems;
    private BuildingConstructController buildingBuyingController;

    void Awake()
    {
        // Subscribed in Awake and released in OnDestroy, so the end of a walk reaches the panel
        // even while it is disabled.
        IdleToWalker.OnWalkingGrandfatherDestroyed += OnStopWalk;
    }

    void OnEnable()
    {
        buildingBuyingController = BuildingConstructController.I;

        ClearUI();
        // The list is built inside the config callback so each item sees the refreshed balance.
        UpdateBalance(() =>
        {
            InitializeUI();
        });
    }

    private void Update()
    {
        if (Session.I.IsGuest)
        {
            // Reads as: no stored walk time, or (an expiry set, at least 24 hours since it, and
            // walking blocked). Example: an expiry 25 hours ago with canWalk false refills the
            // timer and clears the expiry.
            if (!saveFile.walkTimeRemaining.HasValue ||
            saveFile.walkTimeExpirationDate != DateTime.MinValue &&
            DateTime.UtcNow - saveFile.walkTimeExpirationDate >= TimeSpan.FromHours(24) && !canWalk)
            {
                saveFile.walkTimeRemaining = WalkTimerController.timerSeconds;
                saveFile.walkTimeExpirationDate = DateTime.MinValue;

                saveFile.Save();

                walkButton.image.color = Color.white;
                canWalk = true;
            }
        }
    }

    void OnDisable()
    {
        buildingBuyingController = null;
    }

    void OnDestroy()
    {
        IdleToWalker.OnWalkingGrandfatherDestroyed -= OnStopWalk;
    }
    public void UpdateBalance(Action callback = null)
    {
        buildingBuyingController.UpdateConfig((config) =>
        {
            // The text is written only after the config update, then the optional callback runs.
            beadsText.text = $"{Session.GetLanguageString("BalanceText")} {buildingBuyingController.GetBeadsBalance()}";
            callback?.Invoke();
        });
    }

    public void OnLanguageChange()
    {
        beadsText.text = $"{Session.GetLanguageString("BalanceText")} {buildingBuyingController.GetBeadsBalance()}";
        ClearUI();
        InitializeUI();

    }

    private void ClearUI()
    {
        // A missing or empty array, or one whose first item is already destroyed, counts as
        // nothing to destroy; Unity objects compare equal to null once destroyed.
        if (uIbuildingItems == null || uIbuildingItems.Length == 0 || uIbuildingItems[0] == null)
        {
            uIbuildingItems = null;
            return;
        }

        foreach (var item in uIbuildingItems)
        {
            item.DestroyGameObject();
        }

        uIbuildingItems = null;
    }

    private void InitializeUI()
    {
        var buildings = buildingBuyingController.GetBuildings();
        uIbuildingItems = new UIBuildingItem[buildings.Length];

        for (int i = 0; i < buildings.Length; i++)
        {
            uIbuildingItems[i] = AddItem(buildings[i]);
        }

        CheckWalkPossibility();

        // The walk button sprite shows whether chests are currently spawned.
        if (ChestController.I.HasSpawnedChests())
        {
            walkButton.image.sprite = hasChestImage;
        }
        else
        {
            walkButton.image.sprite = noChestImage;
        }
    }
    private UIBuildingItem AddItem(Building building)
    {
        var go = Instantiate(buildingItemPrefab, content);
        go.transform.localScale = Vector3.one;
        var uiBuildingItem = go.GetComponent<UIBuildingItem>();
        // Each item gets the balance at creation time and OpenDescription as its click handler.
        uiBuildingItem.Init(building, buildingBuyingController.GetBeadsBalance(), OpenDescription);

        return uiBuildingItem;
    }

    private void ConstructBuilding(Building building)
    {
        // Buildings already built are ignored; otherwise the controller decides affordability and
        // receives CompleteBuildingConstruct as its completion callback.
        if (building.IsBuild)
            return;

        if (buildingBuyingController.CanConstructBuilding(building))
        {
            buildingBuyingController.ConstructBuilding(building, CompleteBuildingConstruct);
        }
        else
        {
            PopupController.I.Show(Session.GetLanguageString("NotEnoughBeads"), 1.5f);
        }
    }

    private void OpenDescription(Building building)
    {
        // Drops any popup on screen first. The text key is the building type followed by
        // Description; unbuilt buildings get Construct and Cancel buttons, both closing the popup,
        // and Construct then tries to build.
        PopupController.I.SkipMessage();
        if (building.IsBuild)
        {
            PopupController.I.Show(Session.GetLanguageString(building.Type + "Description"), 30 * 60 /* 30 min */);
        }
        else
        {
            PopupController.I.Show(Session.GetLanguageString(building.Type + "Description"), 30 * 60 /* 30 min */, PopupType.Buttons, null,
                new string[] { Session.GetLanguageString("ConstructText"), Session.GetLanguageString("CancelText") },
                new Action[] 
                { 
                    () => {
                        PopupController.I.SkipMessage();
                        ConstructBuilding(building);
                    },
                    () => { PopupController.I.SkipMessage(); }
                });
        }
    }

    private void CompleteBuildingConstruct(Building building)
    {
        panel.SetActive(false);
        Singleton<UIPublicPanel>.I.SetVisibleSettingsButton(false);
        Singleton<UIPublicPanel>.I.ChangeSocialButtonVisibility(false);

        SceneCamera.Instance.SetSmoothCameraPlace(building.CameraPosition, () =>
        {
            var fadeInEffect = building.gameObject.GetComponent<FadeInEffect>();
            // The building is flagged built and fades in only when the camera reaches it.
            building.IsBuild = true;
            fadeInEffect.StartFadeInEffect();
        }, true);
        // Started right away, so the five seconds count from this call, not from the camera's
        // arrival.
        StartCoroutine(RestoreDeskAfterDelay(5f));
    }

    private IEnumerator RestoreDeskAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        SceneCamera.Instance.SetSmoothCameraPlace(SceneCameraPlace.GameSelection, () =>
        {
            panel.SetActive(true);
            // Rebuilt after a fresh config fetch so the items and balance text match the
            // controller's current state.
            ClearUI();

            UpdateBalance(() =>
            {
                InitializeUI();
            });

            Singleton<UIPublicPanel>.I.SetVisibleSettingsButton(true);
            Singleton<UIPublicPanel>.I.ToggleSocialButton(true);
        }, true);
    }

    private void CheckWalkPossibility()
    {
        // Blocked when no walk time is stored, when it is zero or less, or for a student with
        // WalkTimerController.canWalk false. Example: a student with time left but canWalk false
        // gets the homework hint; with zero time and canWalk true, the energy hint.
        if (!saveFile.walkTimeRemaining.HasValue || saveFile.walkTimeRemaining.Value <= 0 || (Session.I.IsStudent && !WalkTimerController.canWalk))
        {
            if (Session.I.IsStudent)
            {
                noEnergyWalkButtonHint.enabled = WalkTimerController.canWalk;
                noHomeworkWalkButtonHint.enabled = !WalkTimerController.canWalk;
            }
            else
            {
                // For non-students only walk time can block, so they always get the energy hint.
                noEnergyWalkButtonHint.enabled = true;
                noHomeworkWalkButtonHint.enabled = false;
            }

            walkButton.image.color = new Color32(200, 200, 200, 255);
            canWalk = false;
        }
        else
        {
            noEnergyWalkButtonHint.enabled = false;
            noHomeworkWalkButtonHint.enabled = false;
            walkButton.image.color = Color.white;
            canWalk = true;
        }
    }

    public void OnWalk()
    {
        PopupController.I.SkipMessage();
        if (!canWalk)
        {
            if (noEnergyWalkButtonHint.enabled)
            {
                // The text object's name serves as the language key of the message.
                PopupController.I.Show(Session.GetLanguageString(noEnergyTextGameObject.name), 1.5f);
            }
            else if (noHomeworkWalkButtonHint.enabled)
            {
                PopupController.I.Show(Session.GetLanguageString(noHomeworkTextGameObject.name), 1.5f);
            }

            return;
        }

        // Дает возможность увидеть половину ландшафта, пока не запустится прогулка
        UIPrimeController.I.GoEmpty();

        if (UIPrimeController.I.tutorialPanel.tutorialShown)
        {
            UIPrimeController.I.tutorialPanel.Continue();
        }

        // The settings and social buttons, weather audio and cat behaviour change for the walk;
        // OnStopWalk reverts them.
        Singleton<UIPublicPanel>.I.SetVisibleSettingsButton(false);
        Singleton<UIPublicPanel>.I.ChangeSocialButtonVisibility(false);
        WeatherController.I.PlayAudio();
        IdleToWalker.I.Walk();
        CatBehaviorManager.I.SwitchBehavior();

    }

    public void OnStopWalk()
    {
        WeatherController.I.StopAudio();
        UIPrimeController.I.GoBuildingConstructPanel();
        Singleton<UIPublicPanel>.I.SetVisibleSettingsButton(true);
        Singleton<UIPublicPanel>.I.ToggleSocialButton(true);
        CatBehaviorManager.I.SwitchBehavior();

        // The tutorial continues only if it is shown and no chests are spawned; otherwise it
        // returns.
        if (UIPrimeController.I.tutorialPanel.tutorialShown && !ChestController.I.HasSpawnedChests())
        {
            UIPrimeController.I.tutorialPanel.Continue();
        }
        else
        {
            UIPrimeController.I.tutorialPanel.Return();
        }
    }

    public void OnQuit()
    {
        PopupController.I.SkipMessage();

        // With the standard games or homework panel open, the game type and AR panels are passed
        // false; otherwise true.
        if (GameSelection.I.IsStandardGamesPanelOrHWPanelActive)
        {
            UIPrimeController.I.GoGameTypePanel(false);
            UIPrimeController.I.ShowARPanel(false);
        }
        else
        {
            UIPrimeController.I.GoGameTypePanel(true);
            UIPrimeController.I.ShowARPanel(true);
        }
    }
}
