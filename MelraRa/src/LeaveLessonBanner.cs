/*
 * Confirmation banner for leaving a lesson: confirming shows Wi-Fi setup, closes the menu window
 * and ends the lesson, declining reshows the abacus panel, and both hide the banner.
 */
using Lean.Gui;
using MelraRa;
using UnityEngine;

public class LeaveLessonBanner : MonoBehaviour
{
  [SerializeField] private LeanButton escBtn;
  [SerializeField] private LeanButton noBtn;
  private void Awake() 
  {
     escBtn.OnClick.AddListener(() =>
    {
      WiFiSetup.ShowSetup();
      UILessonPanel.I.menuLeanWindow.TurnOff();
      LessonsController.I.EndLesson();
      gameObject.SetActive(false);
    });

    noBtn.OnClick.AddListener(() =>
    {
      UILessonPanel.I.abacusPanel.Show();
      gameObject.SetActive(false);
    });
  }
}
