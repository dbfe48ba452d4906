/*
 * Component that holds a language and a number set in the inspector; its Start and Update are
 * empty.
 */
using UnityEngine;

public class TestButtons : MonoBehaviour
{
	public SystemLanguage language;

	public int number;

	private void Start()
	{
	}

	private void Update()
	{
	}
}
