/*
 * Shows one error report row: its title, its description and whether it has been uploaded. Exactly
 * one of two status objects is visible at a time.
 */
using Cysharp.Threading.Tasks;
using MelraRa.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace TeacherPro
{
    public class ErrorReportUI : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private TextMeshProUGUI descriptionText;

        [SerializeField] private GameObject successReported;
        [SerializeField] private GameObject uploadingText;

        /// <summary>
        /// The two objects are always set to opposite states. True shows the reported marker and
        /// false shows the uploading text.
        /// </summary>
        internal void SetUploaded(bool uploaded)
        {
            successReported.SetActive(uploaded);
            uploadingText.SetActive(!uploaded);
        }

        internal void UpdateView(ErrorReport error)
        {
            titleText.text = error.GetTitle();
            descriptionText.text = error.GetDescription();
            SetUploaded(error.IsReported);
        }
    }
}
