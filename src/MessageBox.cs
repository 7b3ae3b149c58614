/*
 * Shows a message dialog with a text and up to three buttons, each shown only when given a text,
 * and runs the action tied to the clicked button. A static instance, set by SetInstance and
 * cleared on destroy, lets ShowMessage, HideMessage and SetAlertIconVisible work from anywhere and
 * do nothing when no instance is set.
 */
using System;
using UnityEngine;

public class MessageBox : MonoBehaviour {
	
	public UILabel textLabel;
	public ButtonReference leftButton;
	public ButtonReference middleButton;
	public ButtonReference rightButton;
	public GameObject alertIcon;

	/// <summary>
	/// An action is replaced only when its button gets a text, so a hidden button keeps an older
	/// action that can no longer be clicked.
	/// </summary>
	private Action _leftAction;
	private Action _rightAction;
	private Action _middleAction;

	// инстанс компонента. используется для вызова методов ShowMessage, HideMessage
	private static MessageBox _instance;

	public static void SetInstance(MessageBox instance) {
		_instance = instance;
	}
	
	public void OnDestroy() {
		// Destroying any MessageBox clears the shared instance, not only the registered one.
		_instance = null;
	}

	public static bool IsExists() {
		return _instance != null;
	}

	public static bool IsShowing() {
		return _instance != null && _instance.gameObject.activeSelf;
	}

	public void Show(string text, string middleButtonText = null, Action middleAction = null, string leftButtonText = null, Action leftAction = null, string rightButtonText = null, Action rightAction = null) {
		// This overload always localizes the text.
		Show(true, text, middleButtonText, middleAction, leftButtonText, leftAction, rightButtonText, rightAction);
		SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(gameObject);
	}

    public void Show(bool doLocalize, string text, string middleButtonText = null, Action middleAction = null, string leftButtonText = null, Action leftAction = null, string rightButtonText = null, Action rightAction = null) {
		if (textLabel != null) {
            if (doLocalize) {
                LocalizationUtils.SetLabelText(textLabel, text);
            } else {
                textLabel.text = text;
            }
		}

		if (middleButton != null) {
			// A null text hides the button; an empty string still shows it.
			middleButton.instance.SetVisible(middleButtonText != null);
			if (middleButtonText != null) {
				middleButton.instance.SetText(middleButtonText);
				_middleAction = middleAction;
			}
		}

		if (leftButton != null) {
			leftButton.instance.SetVisible(leftButtonText != null);
			if (leftButtonText != null) {
				leftButton.instance.SetText(leftButtonText);
				_leftAction = leftAction;
			}
		}

		if (rightButton != null) {
			rightButton.instance.SetVisible(rightButtonText != null);
			if (rightButtonText != null) {
				rightButton.instance.SetText(rightButtonText);
				_rightAction = rightAction;
			}
		}

		if (alertIcon != null) {
			// Every Show hides the alert icon; call SetAlertIconVisible after Show to display it.
			alertIcon.SetActive(false);
		}

		UIUtils.SetActive(gameObject, true);
		SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(gameObject);
	}

	public void Close() {
		UIUtils.SetActive(gameObject, false);
	}

	public void OnButtonClick(GameObject button) {
		// Closing before running the action lets the action reopen this same box without it being
		// hidden right after.
		Close();

		// IsChildOf also matches the button's own transform; middle, left and right are checked in
		// that order, and the first match wins.
		if (middleButton != null && button.transform.IsChildOf(middleButton.transform)) {
			if (_middleAction != null) {
				_middleAction();
			}
			return;
		}
		
		if (leftButton != null && button.transform.IsChildOf(leftButton.transform)) {
			if (_leftAction != null) {
				_leftAction();
			}
			return;
		}
		
		if (rightButton != null && button.transform.IsChildOf(rightButton.transform)) {
			if (_rightAction != null) {
				_rightAction();
			}
			return;
		}
	}

	// статический метод отображения диалога с определённым содержимым. по сути - в качестве замены Dialog.show()
	public static void ShowMessage(string text, string middleButtonText = null, Action middleAction = null, string leftButtonText = null, Action leftAction = null, string rightButtonText = null, Action rightAction = null) {
		// Without a registered instance the call is silently dropped.
		if (_instance == null) {
			return;
		}
		_instance.Show(text, middleButtonText, middleAction, leftButtonText, leftAction, rightButtonText, rightAction);
	}

    public static void ShowMessage(bool doLocalize, string text, string middleButtonText = null, Action middleAction = null, string leftButtonText = null, Action leftAction = null, string rightButtonText = null, Action rightAction = null) {
		if (_instance == null) {
			return;
		}
		_instance.Show(doLocalize, text, middleButtonText, middleAction, leftButtonText, leftAction, rightButtonText, rightAction);
	}

	public static void SetAlertIconVisible(bool visible) {
		// Needs both a registered instance and an assigned icon; otherwise nothing happens.
		if (_instance != null && _instance.alertIcon != null) {
			_instance.alertIcon.SetActive(visible);
		}
	}

	// статический метод скрытия диалога. Аналог Dialog.dismiss()
	public static void HideMessage() {
		if (_instance == null) {
			return;
		}
		_instance.Close();
	}
}
