/*
 * Fills the statistics panel. UpdateView walks every speed in speedArray, rebuilds NewDataStat's
 * save key for each, and adds a row for each saved float array. Abacus rows come first with
 * Calculate at its default, then mind rows with Calculate set to 1. The day views set a pie chart
 * to right answers over all answers, taken either from NewDataStat's day totals or from today's
 * entries in a statistics list.
 */
using Api;
using Api.Types;
using DG.Tweening;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class UIDisplayData : MonoBehaviour
{
  public ItemView itemViewPrefab;
  public Transform parentAbacus;
  public Transform parentMind;
  public Image pieImage;
  public Ease pieEase = Ease.Flash;
  public TextMeshProUGUI headerText;

  /// <summary>
  /// Each entry selects one saved-stat key; the final 0 is also looked up.
  /// </summary>
  public static float[] speedArray = {10f,7f,5f,4f,3f,2.5f,2f,1.8f,1.6f,1.4f,1.2f,1f,0.9f,0.8f,0.7f,0.6f,0.5f,0.4f,0.3f,0};
  private NewDataStat NewStat => NewDataStat.I;

  private UIStatPanel statPanel => UIPrimeController.I.sorobanStatPanel;

  public void UpdateView()
  {
    this.ClearUI();
    for (int index = 0; index < speedArray.Length; ++index)
    {
      NewStat.Speed = speedArray[index];
      NewStat.SetSaveKey();
      float[] numArray = PlayerPrefsX.GetFloatArray(NewStat._key);
      // An empty array means nothing was saved at that speed. Indices 1 to 3 feed the row.
      if (numArray.Length != 0)
      {
        var itemView = Instantiate(this.itemViewPrefab, this.parentAbacus);

        itemView.UpdateView(numArray[1], numArray[2], numArray[3], false);
      }
    }
    // Switches the keys to the mind set; Calculate is put back to 0 afterwards.
    NewStat.Calculate = 1;
    for (int index = 0; index < speedArray.Length; ++index)
    {
      NewStat.Speed = speedArray[index];
      NewStat.SetSaveKey();
      float[] numArray = PlayerPrefsX.GetFloatArray(NewStat._key);
      if (numArray.Length != 0)
      {
        var itemView = Instantiate(this.itemViewPrefab, this.parentMind);

        itemView.UpdateView(numArray[1], numArray[2], numArray[3],false);
      }
    }
    NewStat.Calculate = 0;
  }

  internal void UpdateView(float rightAnswers, float allAnswers)
  {
    statPanel.headerDayText.text = null;
    statPanel.headerDayText.text = $"{rightAnswers} {Session.GetLanguageString("ContentForDay", "")} {allAnswers}";

    // Starting from empty makes the tween animate the whole fill.
    this.statPanel.pieImage.fillAmount = 0;
    float val;
    // 0 of 0 shows a full pie instead of dividing by zero; 3 of 4 gives 0.75.
    if (rightAnswers == 0 && allAnswers == 0) val = 1;
    else val = rightAnswers / allAnswers;

    statPanel.pieImage.DOFillAmount(val, 1f).SetEase(pieEase);

  }
  
  public void AddItem(bool eabacus, float speed, int rightAnswers, int allAnswers, bool isSimulator = false)
  {
    Instantiate(this.itemViewPrefab, eabacus ? this.parentAbacus  : this.parentMind).UpdateView(speed, rightAnswers, allAnswers,isSimulator);
  }

  public void ClearUI()
  {
    foreach (Transform tr in this.parentAbacus)
      Destroy(tr.gameObject);
    foreach (Transform tr in this.parentMind)
      Destroy(tr.gameObject);
  }

  public void UpdateDayView()
  {
    this.UpdateView(NewStat.RightAnswersInDay, NewStat.AllAnswersInDay);
  }

  internal void UpdateDayView(System.Collections.Generic.List<Statistic> stats)
  {
    // Midnight today in local time, compared with each entry's date part.
    var today = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day);
    var rightAnswer = 0;
    var allAnswer = 0;
    if (stats != null)
    {
      foreach (var item in stats)
      {
        if (item.GetDayOnly() == today)
        {
          rightAnswer += item.result ? 1 : 0;
          allAnswer++;
        }
      }
    }
    
    UpdateView(rightAnswer, allAnswer);
  }
}
