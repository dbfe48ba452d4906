/*
 * At Start, shows target only for users who are neither guests nor teachers, or when isTest is set
 * and test mode is on.
 */
using UnityEngine;
using Utils;

public class StudentOnly : MonoBehaviour
{
	public GameObject target;

	public bool isTest;

	private void Start()
	{
		target.SetActive(!(Singleton<Session>.I.IsGuest || Singleton<Session>.I.IsTeacher) || (isTest && DevConfig.IsTestMode));
	}
}
