/*
 * Scrolls a credits label upward each frame, then hides itself and puts the label back at the
 * origin once the label has scrolled past the screen.
 */
using UnityEngine;

public class CreditsUI : MonoBehaviour
{
    [Range(0.5f, 10.0f)]
    public float scrollSpeed;

    public UILabel text;

    private Transform textTransform;
    private Vector2 screenSize;

    public void Close()
    {
        UIUtils.SetActive(gameObject, false);
        textTransform.localPosition = Vector3.zero;
    }

    public void Update()
    {
        if (textTransform == null)
        {
            textTransform = text.transform;
            screenSize = UIUtils.GetScreenSize();
        }

        textTransform.localPosition += new Vector3(0.0f, scrollSpeed);

        // Example: a label height of 800 and a screen height of 600 at speed 2 closes after about
        // 700 frames.
        if (textTransform.localPosition.y > text.height + screenSize.y)
            Close();
    }
}
