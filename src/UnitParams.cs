using UnityEngine;

// Marks a unit's GameObject (Unit requires it); its settings live in the Unit beside it.
public class UnitParams : MonoBehaviour
{
}
