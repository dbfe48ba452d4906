/*
 * Drives an indeterminate progress animation with two filled images. The first grows to full, and
 * the second follows a fixed distance behind it and then shrinks to empty; when it reaches empty
 * the first is reset to 0 and the cycle repeats.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MelraRa.UI
{
    public class UILoader : MonoBehaviour
    {
        public Image fillArea1;
        public Image fillArea2;
        public bool isIndeterminate = true;
        public float fillDelta = 1;
        public float speed = 1;

        void Update()
        {
            if (isIndeterminate)
            {
                // Advances at speed fill units per second; MoveTowards returns exactly 1 once
                // within one step, so the == 1 tests below can hold.
                float fillAmount1 = Mathf.MoveTowards(fillArea1.fillAmount, 1, Time.deltaTime * speed);

                float f = (1 - fillArea2.fillAmount);
                if (fillAmount1 == 1)
                {
                    f = Mathf.MoveTowards(f, 1, Time.deltaTime * speed);
                }
                else
                {
                    // While the first image grows, the second trails by fillDelta: with fillDelta
                    // 0.2 and fillAmount1 0.5, f is 0.3 and fillArea2 becomes 0.7.
                    f = fillAmount1 - fillDelta;
                    fillArea1.fillAmount = fillAmount1;
                }

                if (f == 1)
                {
                    fillArea1.fillAmount = 0;
                }

                fillArea2.fillAmount = 1 - f;
            }
        }
    }
}
