/*
 * Opens the bank ATM screen from a click. On first show the bank UI prefab is instantiated under
 * this object, localized and registered as the BankUIManager instance, and then the ATM animation
 * runs. Unload destroys the UI, so the next show builds it again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AtmLoader : Clickable
{
    public static AtmLoader I;

    [System.NonSerialized] public GameObject ui;
    public GameObject uiPrefab;

    public void OnClick()
    {
        // A click is ignored while the AR scene is loaded and its camera has left the pre-game
        // place.
        if (SceneManager.GetSceneByName("AR").isLoaded && SceneCamera.Instance.CurrentCameraPlace != SceneCameraPlace.PreGame)
        {
            return;
        }

        if (!Session.I.IsBusyPlaying && School.NewRoomController.mode == School.Mode.Default)
        {
            UIPrimeController.I.ShowARPanel(false);
            ShowAtm();
        }
    }

    private void Awake()
    {
        I = this;
    }

    public static void ShowAtm()
    {
        if (I.ui == null)
        {
            I.LoadUI();
        }

        Bank.AtmManager.I.ShowAtmAnim();
    }

    public void LoadUI()
    {
        ui = Instantiate(uiPrefab, transform);

        if (Session.CheckInstance())
        {
            GameHelper.UpdateTextLanguage(ui);
        }

        BankUIManager.SetInstance(ui.GetComponent<BankUIManager>());
        BankUIManager.I.Init();
    }

    internal void Unload()
    {
        Destroy(ui);
        ui = null;
    }
}
