using Utils;
using UnityEngine;
using UI;

public class DebugPanelLoader : Singleton<DebugPanelLoader>
{
    public GameDebugPanel prefab;

    private GameDebugPanel panel;

    private void Awake()
    {
        bool isReserveGame = false;
            #if RESERVE
            isReserveGame = true;
            #endif

        if (!DevConfig.IsSuperUser && !isReserveGame || CheckInstance(false))
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(this);

        panel = Instantiate(prefab, transform);
        panel.gameObject.SetActive(false);
    }

    public void ToggleTestPanel()
    {
        panel.gameObject.SetActive(!panel.gameObject.activeSelf);
    }

    internal void UpdateResult(int value)
    {
        panel.UpdateResult(value);
    }
}
