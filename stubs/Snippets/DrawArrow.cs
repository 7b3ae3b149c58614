// Stand-in for the Unity-wiki DrawArrow gizmo snippet (plain replacement written from the game's callers): gizmos draw nothing here.
using UnityEngine;

public static class DrawArrow
{
	public static void ForGizmo(Vector3 pos, Vector3 direction, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20f) { }
}
