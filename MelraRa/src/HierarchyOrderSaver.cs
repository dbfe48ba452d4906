/*
 * On Awake, and whenever RestoreHierarchyOrder is called, gives each listed Transform the sibling
 * index of its position in the list. A null entry throws.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

public class HierarchyOrderSaver : MonoBehaviour
{
	[ReorderableList]
	public List<Transform> initialHierarchyOrder;

	void Awake()
	{
		RestoreHierarchyOrder();
	}

	public void RestoreHierarchyOrder()
	{
		for (int i = 0; i < initialHierarchyOrder.Count; i++)
		{
			Transform child = initialHierarchyOrder[i];
			child.transform.SetSiblingIndex(i);
		}
	}

}
