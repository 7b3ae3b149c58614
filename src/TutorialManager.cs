/*
 * While no sequence runs, Update starts the first one that is not done, not recorded as completed
 * and not empty, and whose first tutorial's TryStart succeeds. Once one runs, each frame retries
 * TryStart on the current tutorial until it has started, then calls Process, and moves to the next
 * tutorial after it ends. Nothing runs before the account is loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the scene's tutorial sequences one at a time; a sequence's tutorials run in order, and a
/// finished indexed sequence is marked in the account prefs.
/// </summary>
public class TutorialManager : MonoBehaviour
{
	[Serializable]
	public class TutorialSequence
	{
		public enum TutorialIndex { None = -1, Tutorial0, Tutorial1, Tutorial2, Tutorial3, Tutorial4, Tutorial5, Tutorial6, Tutorial7, Tutorial8,
			Tutorial9, Tutorial10, Tutorial11, Tutorial12, Tutorial13, Tutorial14, Tutorial15, Tutorial16 }

		public TutorialIndex tutorialIndex = TutorialIndex.None;
		public List<AbstractTutorial> tutorials = new List<AbstractTutorial>();
		/// <summary>
		/// Not serialized, so it lasts only for this scene instance; a sequence without an index
		/// can run again when the scene is loaded again.
		/// </summary>
		[NonSerialized] public bool done;
	}

	public List<TutorialSequence> sequences = new List<TutorialSequence>();
	public HintUI hintWindow;

	private int _current = -1;
	private int _step;

	public HintUI GetHintWindow()
	{
		return hintWindow;
	}

	public TutorialSequence GetTutorialSequence(AbstractTutorial tutorial)
	{
		return sequences.Find(s => s.tutorials.Contains(tutorial));
	}

	void Start()
	{
		foreach (var sequence in sequences)
			foreach (var tutorial in sequence.tutorials)
				tutorial.Init(this);
	}

	void Update()
	{
		if (ServerRequest.account == null)
			return;
		if (_current < 0)
		{
			for (int i = 0; i < sequences.Count && _current < 0; i++)
			{
				var s = sequences[i];
				if (s.done || IsCompleted(s) || s.tutorials.Count == 0 || !s.tutorials[0].TryStart())
					continue;
				_current = i;
				_step = 0;
				SingletonCrossScene<AnalyticsHelper>.Instance().OnTutorialStart(s.tutorialIndex, i);
			}
			return;
		}
		var sequence = sequences[_current];
		var current = sequence.tutorials[_step];
		if (!current.IsStarted)
		{
			current.TryStart();
			return;
		}
		current.Process();
		// ++_step runs only once the current tutorial has ended, and the sequence finishes when
		// its last tutorial ends.
		if (!current.IsEnded || ++_step < sequence.tutorials.Count)
			return;
		sequence.done = true;
		if (sequence.tutorialIndex != TutorialSequence.TutorialIndex.None)
		{
			// Only indexed sequences are recorded in the account.
			Utils.SetTutorialCompleted((int)sequence.tutorialIndex);
			Utils.SaveAccount();
		}
		SingletonCrossScene<AnalyticsHelper>.Instance().OnTutorialComplete(sequence.tutorialIndex, _current);
		_current = -1;
	}

	private static bool IsCompleted(TutorialSequence s)
	{
		return s.tutorialIndex != TutorialSequence.TutorialIndex.None && Utils.IsTutorialCompleted((int)s.tutorialIndex);
	}
}
