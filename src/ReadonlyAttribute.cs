/*
 * Carries no data; the attribute's meaning lies only in its type.
 */
using UnityEngine;

public class ReadonlyAttribute : PropertyAttribute
{
	public ReadonlyAttribute()
	{
	}
}
