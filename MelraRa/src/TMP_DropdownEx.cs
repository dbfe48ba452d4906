/*
 * TextMeshPro dropdown that invokes optional callbacks just before its popup list is created and
 * just before it is destroyed, ahead of the base behaviour.
 */
using System;
using TMPro;
using UnityEngine;

public class TMP_DropdownEx : TMP_Dropdown
{
	public Action OnCreateDropDownListCallback;

	public Action OnDestroyDropDownListCallback;

	protected override GameObject CreateDropdownList(GameObject template)
	{
		OnCreateDropDownListCallback?.Invoke();
		return base.CreateDropdownList(template);
	}

	protected override void DestroyDropdownList(GameObject dropdownList)
	{
		OnDestroyDropDownListCallback?.Invoke();
		base.DestroyDropdownList(dropdownList);
	}
}
