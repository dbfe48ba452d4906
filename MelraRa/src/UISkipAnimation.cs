/*
 * Hides the skip canvas at Start. A click hides it again and asks SorobanAnimator to skip the
 * animation.
 */
using UnityEngine;

public class UISkipAnimation : Singleton<UISkipAnimation>
{
    public Canvas skipCanvas;

    public override void Start()
    {
        Toggle(false);
    }

    public void Toggle(bool isOn)
    {
        if(skipCanvas)
            skipCanvas.gameObject.SetActive(isOn);
    }

    public void OnClick()
    {
        Toggle(false);
        SorobanAnimator.I.SkipAnimation();
    }
}
