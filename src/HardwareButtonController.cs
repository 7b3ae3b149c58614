/*
 * Keeps a stack of back handlers. Each frame it first drops inactive dialogs and handlers without
 * an action. On a Cancel press it pops the newest entry and either hides its dialog or runs its
 * action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The device back button: each press runs the newest subscribed handler (or closes the newest
/// subscribed dialog), then drops it.
/// </summary>
public class HardwareButtonController : SingletonCrossScene<HardwareButtonController>
{
	private class Handler
	{
		public string screen;
		public Action action;
		public GameObject dialog;
	}

	private readonly List<Handler> _handlers = new List<Handler>();

	public void Init()
	{
		Reset();
	}

	public void Reset()
	{
		_handlers.Clear();
	}

	public void Subscribe(Action action)
	{
		// Subscribing the same action again moves it to the top instead of adding a second entry;
		// a screen or dialog likewise replaces its earlier entry.
		Unsubscribe(action);
		_handlers.Add(new Handler { action = action });
	}

	public void Subscribe(string screen, Action action)
	{
		_handlers.RemoveAll(h => h.screen == screen);
		_handlers.Add(new Handler { screen = screen, action = action });
	}

	public void Subscribe(GameObject dialog)
	{
		_handlers.RemoveAll(h => h.dialog == dialog);
		_handlers.Add(new Handler { dialog = dialog });
	}

	public void Unsubscribe(Action action)
	{
		_handlers.RemoveAll(h => h.action == action);
	}

	private void Update()
	{
		_handlers.RemoveAll(h => h.dialog != null ? !h.dialog.activeInHierarchy : h.action == null);
		if (_handlers.Count == 0 || !Input.GetButtonDown("Cancel"))
			return;
		Handler top = _handlers[_handlers.Count - 1];
		_handlers.RemoveAt(_handlers.Count - 1);
		if (top.dialog != null)
			top.dialog.SetActive(false);
		else
			top.action();
	}
}
