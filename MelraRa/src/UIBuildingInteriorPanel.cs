/*
 * Lists the items of one building interior split by floor and handles buying them. The panel
 * listens to BuildingInteriorController.OnInit only while enabled and caches the last interior it
 * received. It rebuilds every row from that cache on enable and on language change. Clicking an
 * unbuilt row opens a confirm popup. Confirming checks the balance, asks the controller to
 * construct the item, and on success marks it built and refreshes the balance line.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIBuildingInteriorPanel : MonoBehaviour
{
    public static System.Action OnBuildingInteriorPanelOpen;
    public static System.Action OnBuildingInteriorPanelClosed;
    public static System.Action<int> OnFloorChange;

    [SerializeField] private TMP_Text beadsText;
    [SerializeField] private Toggle firstFloorToggle;
    [SerializeField] private Toggle secondFloorToggle;
    [SerializeField] private GameObject firstFloorView;
    [SerializeField] private GameObject secondFloorView;
    [SerializeField] private Transform firstFloorContainer;
    [SerializeField] private Transform secondFloorContainer;
    [SerializeField] private UIBuildingInteriorItem interiorItemPrefab;

    /// <summary>
    /// Rows for both floors in one array, first-floor rows first; null when nothing is shown.
    /// </summary>
    private UIBuildingInteriorItem[] interiorItems;

    private BuildingInterior currentInterior;

    /// <summary>
    /// Rebuilds from the cached interior because OnInit events raised while the panel is disabled
    /// are not received.
    /// </summary>
    private void OnEnable()
    {
        BuildingInteriorController.OnInit += InitUI;
        OnBuildingInteriorPanelOpen?.Invoke();
        ClearUI();
        if(currentInterior != null)
        {
            InitUI(currentInterior);
        }
    }

    private void OnDisable()
    {
        BuildingInteriorController.OnInit -= InitUI;
        OnBuildingInteriorPanelClosed?.Invoke();
    }

    public void OnLanguageChange()
    {
        beadsText.text = $"{Session.GetLanguageString("BalanceText")} {Singleton<BuildingInteriorController>.I.GetBeadsBalance()}";
        ClearUI();
        if(currentInterior != null)
        {
            InitUI(currentInterior);
        }
    }

    private void ClearUI()
    {
        // Unity reports destroyed objects as null, so a destroyed first row is taken to mean the
        // rows are already gone, and only the array is dropped.
        if (interiorItems == null || interiorItems.Length == 0 || interiorItems[0] == null)
        {
            interiorItems = null;
            return;
        }
        foreach (var item in interiorItems)
        {
            item.DestroyGameObject();
        }
        interiorItems = null;
    }

    private void InitUI(BuildingInterior interior)
    {
        currentInterior = interior;
        ClearUI();
        beadsText.text = $"{Session.GetLanguageString("BalanceText")} {Singleton<BuildingInteriorController>.I.GetBeadsBalance()}";

        if(interior.SecondFloorInteriorItems != null && interior.SecondFloorInteriorItems.Length != 0)
        {
            firstFloorToggle.interactable = true;
            secondFloorToggle.gameObject.SetActive(true);
            // Second-floor rows are stored after the first-floor rows: 3 and 2 items fill indices
            // 0 to 2 and 3 to 4.
            interiorItems = new UIBuildingInteriorItem[interior.FirstFloorInteriorItems.Length + interior.SecondFloorInteriorItems.Length];
            
            InitializeUI(interior.FirstFloorInteriorItems, firstFloorContainer);
            InitializeUI(interior.SecondFloorInteriorItems, secondFloorContainer, interior.FirstFloorInteriorItems.Length);
        }
        else
        {
            // With a single floor, the first-floor toggle is locked and the second-floor toggle is
            // hidden.
            firstFloorToggle.interactable = false;
            secondFloorToggle.gameObject.SetActive(false);
            interiorItems = new UIBuildingInteriorItem[interior.FirstFloorInteriorItems.Length];
            
            InitializeUI(interior.FirstFloorInteriorItems, firstFloorContainer);
        }
        
        SyncFloorToggle();
    }

    private void SyncFloorToggle()
    {
        if(Singleton<BuildingInteriorController>.I != null)
        {
            int floor = Singleton<BuildingInteriorController>.I.CurrentFloor;
            // SetIsOnWithoutNotify keeps the toggles' change handlers from firing. A floor other
            // than 1 or 2 hides both views.
            firstFloorToggle.SetIsOnWithoutNotify(floor == 1);
            firstFloorView.SetActive(floor == 1);
            secondFloorToggle.SetIsOnWithoutNotify(floor == 2);
            secondFloorView.SetActive(floor == 2);
        }
    }

    private void InitializeUI(InteriorItem[] items, Transform parent, int index = 0)
    {            
        for (int i = 0; i < items.Length; i++)
        {
            interiorItems[index] = AddItem(items[i], parent);
            index++;
        }
    }
    
    private UIBuildingInteriorItem AddItem(InteriorItem interiorItem, Transform parent)
    {
        var item = Instantiate(interiorItemPrefab, parent);
        item.transform.localScale = Vector3.one;
        // Each row reads the balance when it is created, so existing rows are not refreshed after
        // a purchase.
        item.Init(interiorItem, Singleton<BuildingInteriorController>.I.GetBeadsBalance(), OpenDescription);
        
        return item;
    }

    private void OpenDescription(InteriorItem interior)
    {
        Singleton<PopupController>.I.SkipMessage();
        // Rows for built items open nothing.
        if(!interior.IsBuild)
        {
            Singleton<PopupController>.I.Show($"{Session.GetLanguageString("ConstructText")}?", 1800f, PopupType.Buttons, null, 
            new string[] { Session.GetLanguageString("ConstructText"), Session.GetLanguageString("CancelText") }, 
            new System.Action[]
            {
                () => 
                {
                    Singleton<PopupController>.I.SkipMessage();
                    ConstructBuilding(interior);
                },
                () => Singleton<PopupController>.I.SkipMessage()
            });
        }
    }

    private void ConstructBuilding(InteriorItem item)
    {
        // Built items return early. If the controller reports too few beads, a shortage message
        // appears instead of a construct request.
        if(item.IsBuild) return;

        if(Singleton<BuildingInteriorController>.I.CanConstructInterior(item))
        {
            Singleton<BuildingInteriorController>.I.ConstructInterior(item, CompleteBuildingConstruct);
        }
        else
        {
            Singleton<PopupController>.I.Show(Session.GetLanguageString("NotEnoughBeads"), 1.5f);
        }      
    }

    private void CompleteBuildingConstruct(InteriorItem item)
    {
        item.IsBuild = true;
        beadsText.text = $"{Session.GetLanguageString("BalanceText")} {Singleton<BuildingInteriorController>.I.GetBeadsBalance()}";
    }

    /// <summary>
    /// Only raises OnFloorChange; this method does not switch the views itself.
    /// </summary>
    public void ChangeFloor(int floor)
    {
        OnFloorChange?.Invoke(floor);
    }
}
