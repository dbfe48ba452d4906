/*
 * Shows an olympiad leaderboard. Init activates the panel, removes rows left from an earlier
 * opening, and requests statistics through one of two APIs chosen by Session.IsNewApi, with
 * OnStatReceived as the callback. The callback either shows the no-data text or builds one prefab
 * row per entry under content. The previous day's leader comes first, followed by students ordered
 * by position.
 */
using UnityEngine;
using Api;
using System.Linq;

public class UIOlympicLadder : MonoBehaviour
{
	[SerializeField]
	private GameObject ladderItemPrefab;

	[SerializeField]
	private RectTransform content;

	[SerializeField]
	private GameObject listHeaderPanel;

	[SerializeField]
	private GameObject noDataText;

	public void Init()
	{
		gameObject.SetActive(true);
		var starter = DisplayController.I.ManualStarter.Starter;
		// Old rows are removed before the request is sent, so the reply only ever adds to an empty
		// list.
		ClearList();
		// When the current starter is not an OlympicManager, or is null, the id falls back to
		// GameHelper.GetOlympicId.
		var olympicId = (starter as OlympicManager)?.OlympicId ?? GameHelper.GetOlympicId();
		if (Session.IsNewApi)
		{
			Api.OlympiadApi.GetStat(olympicId, OnStatReceived);
		} else {
			Session.I.RequestOlympicStat(OnStatReceived, olympicId);
		}
	}

	public void OnClose()
	{
		gameObject.SetActive(false);
	}

	private void OnStatReceived(OlympicStatisticsRequest olympicStats)
	{
		// A leader counts only when leader_last_day, its user and a non-empty user name are all
		// present.
		var hasLeader = olympicStats.leader_last_day != null && olympicStats.leader_last_day.user != null && !string.IsNullOrEmpty(olympicStats.leader_last_day.user.name);
		// The no-data state needs both no leader and a null or empty students array, so a leader
		// alone still shows the list.
		if (!hasLeader && (olympicStats.students == null || olympicStats.students.Length == 0))
		{
			listHeaderPanel.SetActive(false);
			noDataText.SetActive(true);
			return;
		}
		listHeaderPanel.SetActive(true);
		noDataText.SetActive(false);
		if (hasLeader)
		{
			AddItem(olympicStats.leader_last_day, true);
		}

		if (olympicStats.students == null)
			return;
		// Sorts ascending and replaces the received array, so positions 3, 1, 2 become rows 1, 2,
		// 3 under the leader row.
		olympicStats.students = olympicStats.students.OrderBy((OlympicRowData data) => data.position).ToArray();
		for (var i = 0;i < olympicStats.students.Length;i++)
		{
			AddItem(olympicStats.students[i], false);
		}
	}

	private void AddItem(OlympicRowData rowData, bool isLeader)
	{
		var row = Instantiate(ladderItemPrefab);
		row.GetComponent<UILadderItem>().Init(rowData, isLeader);
		// SetParent keeps world transform by default, so the scale is reset to one afterwards to
		// match the content's space.
		row.transform.SetParent(content.transform);
		row.transform.localScale = Vector3.one;
		row.transform.SetAsLastSibling();
	}

	private void ClearList()
	{
		// The result includes content itself and every active descendant, including parts nested
		// inside rows, so content is skipped.
		var transforms = content.GetComponentsInChildren<RectTransform>();
		foreach (var child in transforms)
		{
			if (child == null || child == content)
				continue;
			// Detaching removes the row from layout at once, because Destroy only takes effect at
			// the end of the frame.
			child.SetParent(null);
			Destroy(child.gameObject);
		}
	}
}
