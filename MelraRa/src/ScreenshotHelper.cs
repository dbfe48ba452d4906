/*
 * Takes an in-app screenshot with chosen UI hidden, shows it in a viewer and can share it. OnPhoto
 * starts the capture coroutine, which sets currentScreenshoot. Share and the viewer use that value
 * until OnHidePhoto clears it. While no capture or viewer is active, Update switches between the
 * portrait and landscape buttons.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class ScreenshotHelper : MonoBehaviour
{
    public GameObject photoViewer;
    public GameObject landscapeButton;
    public GameObject portraitButton;
    public Image photo;
    public GameObject[] hideObjects;
    public GameObject[] showObjects;
    public AspectRatioFitter aspectRatioFitter;

    private Texture2D currentScreenshoot;

    /// <summary>
    /// Set only when an ESManager instance exists at Start. Otherwise it stays null, and SetActive
    /// ignores it.
    /// </summary>
    private GameObject[] esUI;

    /// <summary>
    /// True during a capture, so Update does not toggle the orientation buttons in the middle of a
    /// frame.
    /// </summary>
    private bool photoActive;

    public Image logo;

    public void Start()
    {
        OnLanguageChange();
        Session.OnLanguageChange += OnLanguageChange;

        if (MelraRa.ESManager.CheckInstance())
        {
            esUI = new[] { MelraRa.ObnoLio.ESMonitor.I.gameObject, MelraRa.ESManager.I.esUI };
        }
    }

    private void OnLanguageChange()
    {

    }

    public void OnPhoto()
    {
        StartCoroutine(CreatePhoto());
    }

    /// <summary>
    /// Needs a screenshot from OnPhoto first, since it attaches currentScreenshoot.
    /// </summary>
    public void Share()
    {
        string text = "#ar_foto_soroban";
        
        NativeShare ns = new NativeShare();
        ns.SetTitle("Поделиться фото...");
        ns.SetText(text);
        ns.AddFile(currentScreenshoot, "QuavivexAR.jpg");
        ns.Share();
    }

    public void OnHidePhoto()
    {
        currentScreenshoot = null;
        photo.sprite = null;
        // The capture leaves esUI hidden, so it is shown again only here, when the viewer is
        // closed.
        SetActive(esUI, true);
    }

    private IEnumerator CreatePhoto()
    {
        SetActive(hideObjects, false);
        SetActive(esUI, false);
        SetActive(showObjects, true);
        
        photoActive = true;
        // Waiting for the end of the frame means the capture already reflects the hidden and shown
        // objects.
        yield return new WaitForEndOfFrame();
        currentScreenshoot = ScreenCapture.CaptureScreenshotAsTexture();

        photo.sprite = Sprite.Create(currentScreenshoot, new Rect(0, 0, currentScreenshoot.width, currentScreenshoot.height),
                                      new Vector2(0.5f, 0.5f));
        // Matches the viewer's aspect to the capture, for example 1920/1080 gives about 1.78.
        aspectRatioFitter.aspectRatio = ((float)currentScreenshoot.width / currentScreenshoot.height);

        photoViewer.SetActive(true);
        photoActive = false;
        SetActive(hideObjects, true);
        SetActive(showObjects, false);
    }

    /// <summary>
    /// Skips a null array and any null entries, so inspector arrays may be empty or partly unset.
    /// </summary>
    private void SetActive([CanBeNull] GameObject[] objects, bool flag)
    {
        if (objects == null)
        {
            return;
        }

        foreach (var obj in objects)
        {
            if (obj != null)
            {
                obj.SetActive(flag);
            }
        }
    }

    private void Update()
    {
        if (photoActive || photoViewer.activeSelf)
        {
            return;
        }

        if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            portraitButton.SetActive(true);
            landscapeButton.SetActive(false);
        }
        else
        {
            portraitButton.SetActive(false);
            landscapeButton.SetActive(true);
        }
    }

    private void OnDisable()
    {
        Session.OnLanguageChange -= OnLanguageChange;
    }
}
