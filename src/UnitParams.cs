using UnityEngine;

/// <summary>
/// Marks a unit's GameObject (Unit requires it); its settings live in the Unit beside it.
/// </summary>
public class UnitParams : MonoBehaviour
{
}
