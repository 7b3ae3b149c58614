/*
 * Exposes one registered progress dialog through static calls, so callers can show or hide
 * progress text without holding a reference. Before SetInstance runs, ShowProgress and Hide do
 * nothing.
 */
using UnityEngine;

public class ProgressDialogUI : MonoBehaviour 
{
    public UILabel textLabel;

    /// <summary>
    /// Shared by every static call; a later SetInstance replaces the earlier dialog.
    /// </summary>
    private static ProgressDialogUI     _instance;

    public static void SetInstance(ProgressDialogUI instance)
    {
        _instance = instance;
    }

    public static void ShowProgress(string text, bool doLocalize = true)
    {
        if(_instance == null)
            return;
        
        _instance.Show(doLocalize, text);
    }

    public static void Hide()
    {
        if(_instance == null)
            return;

        _instance.Close();
    }

    public void Show(bool doLocalize, string text)
    {
        if(doLocalize)
            LocalizationUtils.SetLabelText(textLabel, text);
        else
            textLabel.text = text;

        UIUtils.SetActive(gameObject, true);
    }

    public void Close()
    {
        UIUtils.SetActive(gameObject, false);
    }
}
