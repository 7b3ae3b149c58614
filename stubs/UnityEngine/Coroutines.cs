// Stand-in for UnityEngine's yield instructions, Coroutine and AsyncOperation (plain replacement written from the game's callers).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal readonly string methodName;
		internal bool done, atEndOfFrame;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object wait;
		int readyFrame;
		float readyTime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.routine = routine;
			this.methodName = methodName;
			stack.Push(routine);
		}

		internal void Tick(bool endOfFramePhase)
		{
			if (done || atEndOfFrame != endOfFramePhase || Time.frameCount < readyFrame || Time.time < readyTime) return;
			if (wait is AsyncOperation op && !op.isDone || wait is Coroutine c && !c.done) return;
			Step(endOfFramePhase);
		}

		internal void Step(bool endOfFramePhase)
		{
			wait = null;
			atEndOfFrame = false;
			readyTime = 0f;
			while (stack.Count > 0 && !done)
			{
				IEnumerator top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); done = true; return; }
				if (!more) { stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested) { stack.Push(nested); continue; }
				wait = y;
				readyFrame = Time.frameCount + 1;
				if (y is WaitForSeconds w) readyTime = Time.time + w.seconds;
				else if (y is WaitForEndOfFrame) { atEndOfFrame = true; readyFrame = endOfFramePhase ? Time.frameCount + 1 : Time.frameCount; }
				return;
			}
			done = true;
		}
	}
}
