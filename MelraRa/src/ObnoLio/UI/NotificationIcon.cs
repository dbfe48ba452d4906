/*
 * Shows a notification icon that waits two seconds and then shakes its scale for one second each
 * time it is enabled or switched on. A nullable state lets the first SetActive call always take
 * effect and makes later repeated calls do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using DG.Tweening;

namespace ObnoLio.UI
{
    public class NotificationIcon : MonoBehaviour
    {
        public Image iconImage;
        public Sprite iconSprite;

        private Sequence animSeq;

        private bool? active;

        private void Start()
        {
            iconImage.sprite = iconSprite;
        }

        private void OnEnable()
        {
            AnimateIcon();
        }

        void AnimateIcon()
        {
            // Killing with completion set runs the OnComplete of the previous sequence, so the
            // scale is reset before the new shake starts.
            animSeq?.Kill(true);
            animSeq = DOTween.Sequence().PrependInterval(2f).Append(iconImage.transform.DOShakeScale(1f, 1f, 5, 90, true)).OnComplete(ResetScale);
        }

        internal void SetActive(bool flag)
        {
            // Active starts as null, so the first call never matches and is always applied.
            if (active == flag) return;
            active = flag;
            iconImage.gameObject.SetActive(flag);
            if (flag) AnimateIcon();
            else animSeq?.Kill();
        }

        void ResetScale()
        {
            iconImage.transform.localScale = Vector3.one;
        }

    }
}
