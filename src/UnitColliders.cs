using UnityEngine;

/// <summary>
/// The colliders of a unit's body parts, where blood splatters are put.
/// </summary>
public class UnitColliders : MonoBehaviour
{
	public Collider[] colliders;
}
