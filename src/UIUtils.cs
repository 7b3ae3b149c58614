/*
 * Static helpers for NGUI widgets. They toggle objects through an optional show/hide component,
 * start and reset tweens, measure widget sizes and depths, format cash and time labels, and spring
 * clipped scroll views so an object is centred or in view. The helpers share no state and work
 * only on what is passed in. Several build on others: UpdateCashLabel uses PlayTweens, and the
 * visibility helpers end in MakeBoundVisibleInScrollView.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIUtils
{
    public static void SetActive(GameObject obj, bool active, bool force = false)
    {
        if(obj == null)
            return;

        // When activating, an inactive object is switched on before anything else, so the
        // UIShowHide path always starts from an active object.
        if(!obj.activeSelf && active)
        {
            NGUITools.SetActive(obj, true);
        }

        UIShowHide showHideComponent = obj.GetComponent<UIShowHide>();
        if(showHideComponent != null)
        {
            // The component's isActivated flag, not activeSelf, decides whether a call is
            // redundant. For example, an active object flagged hidden still gets SetShow(true);
            // force skips this check.
            if(showHideComponent.isActivated == active && !force)
                return;

            showHideComponent.SetShow(active);
        }
        else
        {
            // Without a show/hide component, activeSelf is compared and NGUITools toggles the
            // object directly.
            if(obj.activeSelf == active && !force)
                return;

            NGUITools.SetActive(obj, active);
        }
    }

    public static bool PlayTweener(GameObject obj, bool forward, bool reset = false)
    {
        if(obj == null)
            return false;

        // Only the first UITweener on the object itself is played; PlayTweens handles several.
        UITweener tweener = obj.GetComponent<UITweener>();
        if(tweener != null)
        {
            PlayTweener(tweener, forward, reset);
        }

        return tweener != null;
    }

    /// <summary>
    /// Plays every tweener on the object, or in its whole hierarchy when allTweens is set.
    /// Returns false when there is none.
    /// </summary>
    public static bool PlayTweens(GameObject obj, bool forward = true, bool reset = false, bool allTweens = false)
    {
        if(obj == null)
            return false;

        // With allTweens, descendants are included as well; by Unity's default, inactive ones are
        // left out.
        UITweener[] tweeners = allTweens ? obj.GetComponentsInChildren<UITweener>() : obj.GetComponents<UITweener>();
        if(tweeners != null && tweeners.Length > 0)
        {
            foreach(UITweener tweener in tweeners)
            {
                PlayTweener(tweener, forward, reset);
            }
        }
        return tweeners != null && tweeners.Length > 0;
    }
	
    public static bool IsTweensPlay(GameObject obj)
    {
        if(obj == null)
            return false;

		// An enabled tweener counts as playing. The loop stops at the first enabled one and checks
		// only the object itself, not its children.
		bool playing = false;
        UITweener[] tweeners = obj.GetComponents<UITweener>();
        if(tweeners != null && tweeners.Length > 0)
        {
            foreach(UITweener tweener in tweeners)
            {
				playing = tweener.enabled;
				if(playing)
					break;
            }
        }
        return playing;
    }
	
    public static void ResetTween(GameObject obj, bool forward)
    {
        if(obj == null)
            return;

        UITweener tweener = obj.GetComponent<UITweener>();
        if(tweener != null)
        {
            // Play sets the direction, ResetToBeginning snaps to that direction's start, and
            // disabling stops the tweener, leaving it at the start pose without animating.
            tweener.Play(forward);
            tweener.ResetToBeginning();
            tweener.enabled = false;
        }
    }

    public static void ResetTweens(GameObject obj, bool forward = true, bool includeChildren = false)
    {
        if(obj == null)
            return;

        // Resets every tweener the same way as ResetTween, optionally including children.
        UITweener[] tweeners = includeChildren ? obj.GetComponentsInChildren<UITweener>() : obj.GetComponents<UITweener>();
        if(tweeners != null && tweeners.Length > 0)
        {
            foreach(UITweener tweener in tweeners)
            {
                tweener.Play(forward);
                tweener.ResetToBeginning();
                tweener.enabled = false;
            }
        }
    }

    public static Vector2 GetWidgetWidthHeight(GameObject obj)
    {
        // Width and height maxima are taken separately and may come from different widgets. For
        // example, widgets of 100x20 and 40x60 give (100, 60); no widgets gives zero.
        UIWidget[] widgets = obj.GetComponentsInChildren<UIWidget>();
        Vector2 v = Vector2.zero;

        foreach (UIWidget w in widgets)
        {
            if (w.width > v.x)
                v.x = w.width;
            if (w.height > v.y)
                v.y = w.height;
        }

        return v;
    }

    public static void IncreaseWidgetDepth(GameObject obj, int depth)
    {
        // Zero returns early; a negative value moves every widget's depth down.
        if(depth == 0)
            return;
        
        List<UIWidget> widgets = Utils.GetComponentsInChildren<UIWidget>(obj.transform);
        foreach(UIWidget w in widgets)
        {
            w.depth += depth;
        }
    }

    public static void SetCliping(UIPanel panel, float percent, float startClippingCeneterY)
    {
    }

    public static void PlayTweener(UITweener tweener, bool forward, bool reset = false)
    {
        if(tweener == null)
            return;

        // With reset, the first Play fixes the direction so ResetToBeginning rewinds to that
        // direction's start, and the second Play runs from there.
        if (reset)
        {
            tweener.Play(forward);
            tweener.ResetToBeginning();
        }

        tweener.Play(forward);
    }

    public static Transform GetScrollViewCenterObject(UIScrollView scrollView, Transform trans)
    {
        Vector3[] corners = scrollView.panel.worldCorners;
        // NGUI worldCorners run bottom-left, top-left, top-right, bottom-right, so averaging
        // indices 0 and 2 gives the panel centre.
        Vector3 center = (corners[2] + corners[0]) * 0.5f;

        float minDist = float.MaxValue;
        Transform resultTrans = null;

        // Only direct children of trans are compared, by squared world distance. Ties keep the
        // earlier child, and no children returns null.
        for(int i = 0, imax = trans.childCount; i < imax; i++)
        {
            Transform childTrans = trans.GetChild(i);
            float distSqr = (childTrans.position - center).sqrMagnitude;

            if(distSqr < minDist)
            {
                minDist = distSqr;
                resultTrans = childTrans;
            }
        }

        return resultTrans;
    }

    public static int GetDepthSize(GameObject widget)
    {
        // Both bounds start at 0, so 0 is always inside the range. For example, depths 3 and 7
        // give 7, while depths -2 and 5 give 7.
        int min = 0;
        int max = 0;
        CalculateMinMaxDepth(widget.transform, ref min, ref max);

        return max - min;
    }

    private static void CalculateMinMaxDepth(Transform t, ref int minDepth, ref int maxDepth)
    {
        UIWidget w = t.GetComponent<UIWidget>();

        if (w != null)
        {
            if (w.depth > maxDepth)
                maxDepth = w.depth;
            if (w.depth < minDepth)
                minDepth = w.depth;
        }

        // Visits every descendant, active or not.
        foreach (Transform child in t)
        {
            CalculateMinMaxDepth(child, ref minDepth, ref maxDepth);   
        }
    }

    public static void UpdateCashLabel(UILabel label, int cash, bool withEffect, int cashIndex = -1)
    {
        // A cashIndex of -1 means the label holds a plain integer. Any other value goes through
        // Utils' cash conversion, both to read the old amount and to write the new one.
        int originCash = 0;
        // An empty or hidden label has no old amount to compare. It is rewritten without an
        // effect, and originCash stays 0.
        if(string.IsNullOrEmpty(label.text) || !label.gameObject.activeInHierarchy)
        {
            withEffect = false;
        }
        else
        {
            if(cashIndex == -1)
                originCash = int.Parse(label.text);
            else
                originCash = Utils.StringToCash(label.text);
            
            // An unchanged amount leaves the text and the tween untouched.
            if(cash == originCash)
                return;
        }

        if(cashIndex == -1)
            label.text = cash.ToString();
        else
            label.text = Utils.CashToString(cash, cashIndex);
        
        if(!withEffect)
            return;
        
        TweenColor tweenColor = label.GetComponent<TweenColor>();
        if(tweenColor != null)
        {
            // An increase tints towards yellow and a decrease towards red; for example, 50 to 80
            // picks yellow.
            tweenColor.to = cash > originCash ? Color.yellow : Color.red;
        }
        // Restarts the label's own tweens from the beginning, not those of its children.
        PlayTweens(label.gameObject, true, true);
    }

    public static Vector2 GetScreenSize()
    {
        // Expects a UIRoot in the scene. It converts the screen to UIRoot virtual pixels, rounding
        // up: activeHeight 640 on a 720x1280 screen gives a factor of 0.5 and a size of (360,
        // 640).
        UIRoot uiRoot = (UIRoot)UnityEngine.Object.FindObjectOfType(typeof(UIRoot));
        float pixelSizeAdjustment = (float)uiRoot.activeHeight / Screen.height;
        return new Vector2(Mathf.Ceil(Screen.width * pixelSizeAdjustment), Mathf.Ceil(Screen.height * pixelSizeAdjustment));
    }

    // time in milliSec
    public static string CreateTimeLabel(long time, bool withHours = false)
    {
        // Milliseconds are truncated to whole seconds, and only the seconds are zero-padded. For
        // example, 3725999 ms gives "62:05", or "1:2:05" with hours.
        time /= 1000;
        int H = 0;
        if(withHours)
        {
            H = (int)time / 3600;
            time -= H * 3600;
        }
        long minutes = time / 60;
        long second = time % 60;

        return (withHours ? H + ":" : string.Empty) + minutes + ":" + ((second) < 10 ? "0" : string.Empty) + second;
    }

    public static void UpdateTimeLabel(UILabel label, UISprite icon, long timeToRest)
    {
        label.text = UIUtils.CreateTimeLabel(timeToRest);

        // Centres the icon and label pair around x=0 using half their combined width. For example,
        // an icon 40 wide and a label 60 wide put the icon at -50 and the label at 50.
        int halfWidth = ((icon.width + label.width)) / 2;
        Vector3 pos = icon.transform.localPosition;
        pos.x = -halfWidth;
        icon.transform.localPosition = pos;
        pos = label.transform.localPosition;
        pos.x = halfWidth;
        label.transform.localPosition = pos;
    }

    public static void CeneterScrollViewOnObject(UIScrollView view, GameObject obj, float springStrength = 10f)
    {
        if(view == null || obj == null)
            return;

        UIPanel panel = view.panel;
        if (panel != null && panel.clipping != UIDrawCall.Clipping.None)
        {
            // Negating the object's position in panel space gives the panel offset that brings it
            // to the panel origin. Locked axes keep the current panel position, and SpringPanel
            // animates towards the target.
            Vector3 constraint = -panel.cachedTransform.InverseTransformPoint(obj.transform.position);
            if (!view.canMoveHorizontally) constraint.x = panel.cachedTransform.localPosition.x;
            if (!view.canMoveVertically) constraint.y = panel.cachedTransform.localPosition.y;
            SpringPanel.Begin(panel.cachedGameObject, constraint, springStrength, 0f);
        }
    }

    public static void MakeObjectVisibleInScrollView(UIScrollView view, GameObject obj, float springStrength = 10f)
    {
        if(view == null || obj == null)
            return;

        UIPanel panel = view.panel;
        if (panel != null && panel.clipping != UIDrawCall.Clipping.None)
        {
            // Bounds are measured in the scroll view's local space and then passed to
            // MakeBoundVisibleInScrollView.
            Bounds bound = NGUIMath.CalculateRelativeWidgetBounds(view.transform, obj.transform);
            MakeBoundVisibleInScrollView(view, bound, springStrength);
        }
    }

    public static void MakeObjectsVisibleInScrollView(UIScrollView view, List<GameObject> objects, float springStrength = 10f)
    {
        if(view == null || objects == null || objects.Count == 0)
            return;

        UIPanel panel = view.panel;
        if (panel != null && panel.clipping != UIDrawCall.Clipping.None)
        {
            // Starts from the first object's bounds and grows them to enclose the rest, so the
            // scroll aims at the whole group at once.
            Bounds bound = NGUIMath.CalculateRelativeWidgetBounds(view.transform, objects[0].transform);
            for(int i = 1; i < objects.Count; i++)
            {
                Bounds objectBound = NGUIMath.CalculateRelativeWidgetBounds(view.transform, objects[i].transform);
                bound.Encapsulate(objectBound);
            }
            MakeBoundVisibleInScrollView(view, bound, springStrength);
        }
    }

    public static void MakeBoundVisibleInScrollView(UIScrollView view, Bounds bound, float springStrength = 10f)
    {
        if(view == null)
            return;

        UIPanel panel = view.panel;
        if (panel != null && panel.clipping != UIDrawCall.Clipping.None)
        {
            // The offset is the shift that brings the bounds inside the clipped area; axes the
            // view cannot move along are zeroed.
            Vector3 constraint = panel.CalculateConstrainOffset(bound.min, bound.max);

            if (!view.canMoveHorizontally) constraint.x = 0f;
            if (!view.canMoveVertically) constraint.y = 0f;

            // Offsets of one unit or less are ignored; for example, (0.6, 0.6) has a magnitude of
            // about 0.85 and does nothing. Larger targets are rounded to whole units.
            if (constraint.magnitude > 1)
            {
                Vector3 newPos = view.transform.localPosition + constraint;
                newPos.x = Mathf.Round(newPos.x);
                newPos.y = Mathf.Round(newPos.y);
                SpringPanel.Begin(panel.gameObject, newPos, springStrength, 0f);
            }
        }
    }

    public static void ForceGridReposition(UIGrid grid)
    {
        if(grid == null)
            return;

        // Smooth animation and panel keeping are switched off only for this Reposition, so
        // children snap into place at once. The grid's own settings are then restored.
        bool animateSmoothly = grid.animateSmoothly;
        bool keepWithinPanel = grid.keepWithinPanel;

        grid.animateSmoothly    = false;
        grid.keepWithinPanel    = false;

        grid.Reposition();

        grid.animateSmoothly    = animateSmoothly;
        grid.keepWithinPanel    = keepWithinPanel;
    }

    public static void SetFixedFontScaleRecursively(GameObject obj, float fixedScale)
    {
        if(obj == null)
            return;
        
        // Only labels on each object itself are set here; the recursion over transform children
        // covers the rest of the hierarchy, inactive objects included.
        UILabel[] labels = obj.GetComponents<UILabel>();
        foreach(UILabel label in labels)
            UILabel.SetFixedFontScale(label, fixedScale);
        
        foreach(Transform child in obj.transform)
            SetFixedFontScaleRecursively(child.gameObject, fixedScale);
    }
}
