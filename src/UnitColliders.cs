using UnityEngine;

// The colliders of a unit's body parts, where blood splatters are put.
public class UnitColliders : MonoBehaviour
{
	public Collider[] colliders;
}
