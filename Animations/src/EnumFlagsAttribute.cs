using UnityEngine;

/// <summary>
/// Marks an enum field whose values are bit flags, so the inspector lets several be chosen at once.
/// </summary>
public class EnumFlagsAttribute : PropertyAttribute
{
}
