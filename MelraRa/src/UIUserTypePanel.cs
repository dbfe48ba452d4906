/*
 * Button handlers for the start screen: user opens the authorization panel, guest loads the game
 * scene with no profile, and quit and OnFBLogin are passed on to their controllers.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIUserTypePanel : MonoBehaviour
{

    public void OnUser()
    {
        Singleton<UIPrimeController>.I.GoAuthorizationPanel(true);
    }

    public void OnGuest()
    {
        Singleton<Session>.I.InitLoadingGamingScene();
    }

    public void OnQuit()
    {
        Singleton<UIPrimeController>.I.QuitApp();
    }

    public void OnFBLogin()
    {
        Singleton<UIPublicPanel>.I.OnFBLogin();
    }
}
