/*
 * Base for sub-panels that swap with the main menu panel: opening one hides the menu panel and
 * closing it shows the menu panel again.
 */
using UnityEngine;

public abstract class Panel : MonoBehaviour
{
  public virtual void Open()
  {
    gameObject.SetActive(true);
    UILessonPanel.I.menuPanel.SetActive(false);
  }

  public virtual void Close()
  {
    gameObject.SetActive(false);
    UILessonPanel.I.menuPanel.SetActive(true);
  }
}
