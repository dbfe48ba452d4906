/*
 * Passes its configured digit to the column's CleanColumn on Nullify.
 */
using UnityEngine;

public class NullifyArea : MonoBehaviour
{
	public AbacusColumn abacusColumn;
	public int digit;

	public void Nullify ()
	{
		abacusColumn.CleanColumn(digit);
	}
}
