/*
 * Window that edits a paired abacus's local sticker; Init must bind a UIAbacus first, and saving
 * stores the sticker and refreshes the abacus panel.
 */
using Cysharp.Threading.Tasks;
using TeacherPro;
using TeacherPro.DB;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EditAbacusWind : Window
{
    public TextMeshProUGUI nameText;
    public TMP_InputField stickerText;
    UIAbacus _currentView;
    internal void Init(UIAbacus view)
    {
        _currentView = view;
        var es = view.GetES();
        nameText.text = $"{es.mac}\n";
        stickerText.text = es.localSticker;
    }
    public async void OnSaveClick() {
        TorleLixStore es = this._currentView.GetES();
        es.localSticker = this.stickerText.text;
        await TorleLixsDB.UpdateESAsync(es);


        // Runs only after the database update completes, so the panel shows the saved sticker.
        TProUIManager.I.GetPanel<AbacusPanel>().UpdateView();

        Close();
    }
}
