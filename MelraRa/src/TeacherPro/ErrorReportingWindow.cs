/*
 * Lists error reports by creating one ErrorReportUI row per report under content. A second
 * UpdateView marks every existing row as uploaded without rebuilding the list.
 */
using System.Collections;
using System.Collections.Generic;
using MelraRa.Utils;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace TeacherPro
{
    public class ErrorReportingWindow : Window
    {
        [SerializeField] private ErrorReportUI errorReportPrefab;
        [SerializeField] private Transform content;

        public void UpdateView(IList<ErrorReport> errors)
        {
            // Old rows are destroyed first, so each call shows only the list passed in.
            content.DestroyAllChildren();
            foreach (var err in errors)
            {
                Instantiate(errorReportPrefab, content).UpdateView(err);
            }
        }

        internal void UpdateView()
        {
            // Inactive rows are included, so hidden ones are marked as uploaded too.
            foreach (var err in content.GetComponentsInChildren<ErrorReportUI>(true))
            {
                err.SetUploaded(true);
            }
        }
    }
}
