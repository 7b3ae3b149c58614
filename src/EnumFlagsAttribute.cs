using UnityEngine;

// Marks an enum field to be edited as flags in the inspector; it carries no data.
public class EnumFlagsAttribute : PropertyAttribute
{
}
