/*
 * Switches between the number board, abacus, settings and manual starter views. Each Go method
 * hides all four and then activates its target. Start localizes the texts and then hides
 * everything.
 */
using TMPro;
using UnityEngine;

public class DisplayController : Singleton<DisplayController>
{
    public BoardController board;
    public AbacusController abacus;
    public GameSettings gameSettings;
    [SerializeField]
    private ManualStarter manualStarter;

    public ManualStarter ManualStarter { get => manualStarter; }

    public override void Start()
    {
        base.Start();
        ResetLanguage();
        HideAll();
    }


    public void GoSettings()
    {
        ShowManualStarter();
        gameSettings.Init(true);
    }

    public void ShowManualStarter()
    {
        HideAll();
        manualStarter.gameObject.SetActive(true);
    }

    public void GoNumericGame()
    {
        HideAll();
        board.gameObject.SetActive(true);
    }

    public void GoAbacusGame()
    {
        HideAll();
        abacus.gameObject.SetActive(true);
        // The abacus is reset each time it is shown, so no state carries over from an earlier
        // game.
        abacus.ResetAbacus();
    }

    public void HideAll()
    {
        board.gameObject.SetActive(false);
        abacus.gameObject.SetActive(false);
        gameSettings.gameObject.SetActive(false);
        manualStarter.gameObject.SetActive(false);
    }

    private void ResetLanguage()
    {
        // Each TextMeshProUGUI, including inactive ones, uses its GameObject name as the language
        // key. An empty lookup keeps the existing text.
        if (Session.CheckInstance(true))
        {
            TextMeshProUGUI[] infoTexts = gameObject.GetComponentsInChildren<TextMeshProUGUI>(true);

            foreach (TextMeshProUGUI text in infoTexts)
            {
                string newText = Session.GetLanguageString(text.name);
                if (newText.Length > 0)
                {
                    text.text = newText;
                }
            }
        }
    }
}
