/*
 * Shows the app version, tagged with the process bitness, on the greeting screen and in
 * UIPublicPanel, and starts the user-type flow from the start button or the Enter key.
 */
using UnityEngine;
using System;
using TMPro;

public class UIGreetings : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI versionText;
    private readonly string bit32Str = "(32-bit)";
    private readonly string bit64Str = "(64-bit)";

    #region UnityEvents

    void OnEnable()
    {
        string bits = bit32Str;
        // IntPtr.Size is 8 in a 64-bit process, so the tag becomes "(64-bit)"; otherwise
        // "(32-bit)" stays, and either is appended with no space.
        if (IntPtr.Size == 8)
        {
            bits = bit64Str;
        }

        string appVersion = UnityEngine.Application.version;

        appVersion += bits;

        versionText.text = appVersion;
        Singleton<UIPublicPanel>.I.SetVersionText(appVersion);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            OnStartBtn();
        }
    }

    #endregion

    #region UI Buttons Events

    public void OnStartBtn()
    {
        Singleton<UIPrimeController>.I.GoUserTypePanel();
        // The IP lookup coroutine is started on Session, so deactivating this panel does not stop
        // it.
        Session.I.StartCoroutine(SorobanUtility.GetIP(ip=> { Session.I.myIP = ip; }));
    }

    public void OnQuit()
    {
        Singleton<UIPrimeController>.I.QuitApp();
    }

    #endregion
}
