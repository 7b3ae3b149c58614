/*
 * Shows a message popup with raw or localized text, and Close hides it again.
 */
using UnityEngine;

public class PopupMessageUI : MonoBehaviour 
{
    public UILabel textLabel;

    public void ShowDialog(bool doLocalize, string text)
    {
        if(doLocalize)
            LocalizationUtils.SetLabelText(textLabel, text);
        else
            textLabel.text = text;
        
        // Hiding first turns every call into a fresh activation, so the popup is re-shown even
        // when it is already open.
        UIUtils.SetActive(gameObject, false);
        UIUtils.SetActive(gameObject, true);
    }

    public void Close()
    {
        UIUtils.SetActive(gameObject, false);
    }
}
