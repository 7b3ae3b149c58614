// Stand-in for NGUI's EventDelegate (plain replacement written from the game's callers).
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
	public MonoBehaviour target;
	public string methodName;

	public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }

	public bool Execute()
	{
		if (target == null || string.IsNullOrEmpty(methodName)) return false;
		MethodInfo m = null;
		// Only parameterless methods are found here, and a method taking arguments logs an error.
		// NGUI's EventDelegate can pass parameters.
		for (System.Type t = target.GetType(); t != null && m == null; t = t.BaseType)
			m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
		if (m == null) { Debug.LogError("EventDelegate: " + target.GetType().Name + "." + methodName + "() not found"); return false; }
		try { m.Invoke(target, null); }
		catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
		return true;
	}

	public override bool Equals(object obj)
	{
		EventDelegate d = obj as EventDelegate;
		return d != null && ReferenceEquals(target, d.target) && methodName == d.methodName;
	}

	public override int GetHashCode() => (methodName ?? "").GetHashCode();

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate d in list.ToArray()) d?.Execute();
	}

	public static void Add(List<EventDelegate> list, EventDelegate del) { if (list != null && !list.Contains(del)) list.Add(del); }
}
