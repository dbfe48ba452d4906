using TMPro;
using UnityEngine;

public class UIShadowAnimator : MonoBehaviour
{
    TextMeshProUGUI text;
    void Start()
    {
        text = this.GetComponent<TextMeshProUGUI>();
    }

    // Update is called once per frame
    void Update()
    {
        // PingPong at 0.2 speed with length 0.12 sweeps outline width 0 to 0.12 and back every 1.2
        // seconds.
        text.outlineWidth = Mathf.PingPong(Time.time * 0.2f, 0.12f);
    }
}
