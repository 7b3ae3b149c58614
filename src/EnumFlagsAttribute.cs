using UnityEngine;

/// <summary>
/// Marks an enum field to be edited as flags in the inspector; it carries no data.
/// </summary>
public class EnumFlagsAttribute : PropertyAttribute
{
}
