/*
 * Button handlers that open a language-specific web page through Session's URL lookup, plus one
 * button that returns to the start flow and one that quits.
 */
using UnityEngine;

public class UIAdPanel : MonoBehaviour
{
    public void OnUA()  => Application.OpenURL(Singleton<Session>.I.GetUrlByLanguage(SystemLanguage.Ukrainian));
    public void OnBY()  => Application.OpenURL(Singleton<Session>.I.GetUrlByLanguage(SystemLanguage.Belarusian));
    public void OnPL()  => Application.OpenURL(Singleton<Session>.I.GetUrlByLanguage(SystemLanguage.Polish));
    public void OnMD()  => Application.OpenURL(Singleton<Session>.I.GetUrlByLanguage(SystemLanguage.Romanian));
    public void OnIT()  => Application.OpenURL(Singleton<Session>.I.GetUrlByLanguage(SystemLanguage.Italian));
    public void OnES()  => Application.OpenURL(Singleton<Session>.I.GetUrlByLanguage(SystemLanguage.Estonian));
    /// <summary>
    /// This button opens a fixed address instead of using the language lookup.
    /// </summary>
    public void OnCA()  => Application.OpenURL("https://www.learning-school.example/");
    /// <summary>
    /// Returns by calling the greetings panel's start-button handler rather than hiding this panel
    /// directly.
    /// </summary>
    public void Back()  => Singleton<UIPrimeController>.I.greetingsPanel.OnStartBtn();
    public void OnQuit()=> Singleton<Session>.I.Quit();
}
