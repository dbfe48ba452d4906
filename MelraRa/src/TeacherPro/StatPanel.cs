/*
 * Shows a stats list panel whose back button opens the groups panel. When it opens with no rows
 * under its content holder, it logs a message and shows a "not ready" text, which Close hides
 * again.
 */
using UnityEngine;
using Lean.Gui;
using UnityEngine.UI;
using TeacherPro;
using Utils;

namespace TeacherPro
{
public class StatPanel : Panel
{
	[SerializeField]
    private LeanButton backButton;
    [SerializeField]
    private UIStudent studPref;
    [SerializeField]
    private Transform content;
    [SerializeField]
    private Text statNotReadyTxt;

    void Awake()
    {
        backButton.OnClick.AddListener(() =>
        {
            Singleton<TProUIManager>.I
                .OpenPanel<GroupsPanel>(true);
        });
    }

    public override void Open()
    {
        base.Open();

        if (content.childCount < 1)
        {
            DebugEx.Log("Статистики нет");
            statNotReadyTxt.gameObject.SetActive(true);
        }
    }

    public override void Close()
    {
        base.Close();
        statNotReadyTxt.gameObject.SetActive(false);
    }
}
}
