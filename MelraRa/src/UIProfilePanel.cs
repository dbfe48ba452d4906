/*
 * Controls the profile header. It places the user name either on its own label or on the ES
 * button's label, and shows or hides the ES and shop buttons. OnEnable shows the ES button to
 * students, or to anyone when a dev config flag is set; otherwise it hides both buttons.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UIProfilePanel : MonoBehaviour
{
	[SerializeField] 
	private TMP_Text userName;
	[SerializeField]
	private ESButton esButton;
	[SerializeField]
	private Button shopButton;

	public void SetUserName(string name)
	{
		esButton.userName.text = name;
		userName.text = name;
	}

	/// <summary>
	/// True shows the main label and hides the ES label; false does the reverse.
	/// </summary>
	public void ToggleUserNameDisplay(bool isMain)
	{
		userName.gameObject.SetActive(isMain);
		esButton.userName.gameObject.SetActive(!isMain);
	}

	public void DisableUserNameDisplay()
	{
		userName.gameObject.SetActive(false);
		esButton.userName.gameObject.SetActive(false);
	}

	public void SetUIElementsActive(bool isvisible)
	{
		userName.gameObject.SetActive(isvisible);
		esButton.gameObject.SetActive(isvisible);
		shopButton.gameObject.SetActive(isvisible);
	}

	public void MakeShopButtonVisible(bool isvisible)
	{
		shopButton.gameObject.SetActive(isvisible);
	}

	void OnEnable()
	{
		// For non-students without the flag, the shop button is hidden on every enable, even if
		// MakeShopButtonVisible showed it earlier.
		if(Session.I.IsStudent || Utils.DevConfig.ShowESButtonForGuest)
		{
			esButton.gameObject.SetActive(true);
		}
		else
		{
			esButton.gameObject.SetActive(false);
			shopButton.gameObject.SetActive(false);
		}
	}
}
