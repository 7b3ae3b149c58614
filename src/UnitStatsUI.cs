/*
 * A floating stats panel that follows one unit on screen. Each LateUpdate projects the owner's
 * position, plus a camera-relative offset, from the main camera into the UI camera, scales the
 * panel by its height on screen and snaps it to whole local units. UpdateHealth, UpdateEffort,
 * UpdateCards and UpdateDefence each hand a target to their own SmoothValue, and its callback
 * writes the interpolated number into a label or the health bar clip. Awake must run before the
 * setters because it caches the widgets and creates the smoothers. SetIsEnemy changes the alpha
 * that later SetIsCurrentUnit calls apply, so call it first.
 */
using UnityEngine;

public class UnitStatsUI : MonoBehaviour
{
    public Color allyColor;
    public Color enemyColor;
    public Color healthColor;
    public UILabel health;
    public UILabel effort;
    public UILabel cards;
    public UILabel defence;
    public UITiledSlicedSprite healthBar;
    [HideInInspector]
    public Vector3 offset;

    Unit _owner;
    Camera _uiCamera;
    /// <summary>
    /// Parallel to _widgetsAlpha: the alpha each widget had at Awake is the base for every later
    /// fade, so repeated SetIsCurrentUnit calls never compound.
    /// </summary>
    UIWidget[] _widgets;
    float[] _widgetsAlpha;
    /// <summary>
    /// Clipped width of the health bar at Awake, treated as the width for full health.
    /// </summary>
    int _initClipWidth;
    SmoothValue _healthSmoothValue;
    SmoothValue _effortSmoothValue;
    SmoothValue _cardsSmoothValue;
    SmoothValue _defenceSmoothValue;
    public float valueChangeDuration = 0.5f;
    public float disabledAlpha = 0.3f;
    public float minScale = 0.5f;
    public float maxScale = 1.2f;
    public float highDpiScaleMul = 1;

    /// <summary>
    /// Multiplier on the base alphas while this is the current unit; SetIsEnemy sets it to 0.9 for
    /// enemies and 1.0 otherwise.
    /// </summary>
    float _enabledAlpha = 1.0f;

    void Awake()
    {
        _widgets = GetComponentsInChildren<UIWidget>();
        _widgetsAlpha = new float[_widgets.Length];
        for (int i = 0; i < _widgets.Length; i++) {
            _widgetsAlpha[i] = _widgets[i].color.a;
        }
        UICamera uiCam = (UICamera)FindObjectOfType(typeof(UICamera));
        if (uiCam != null) {
            _uiCamera = uiCam.gameObject.camera;
        }
        if (healthBar != null) {
            _initClipWidth = healthBar.clippedWidth;
        }
        // Only touches the widget arrays, so it can run before the smoothers exist.
        SetIsCurrentUnit(false);

        _healthSmoothValue = gameObject.AddComponent<SmoothValue>();
        _healthSmoothValue.Init(OnHealthValueChange);
        _effortSmoothValue = gameObject.AddComponent<SmoothValue>();
        _effortSmoothValue.Init(OnEffortValueChange);

        _cardsSmoothValue = gameObject.AddComponent<SmoothValue>();
        _cardsSmoothValue.Init(OnCardsValueChange);
        _defenceSmoothValue = gameObject.AddComponent<SmoothValue>();
        _defenceSmoothValue.Init(OnDefenceValueChange);

        _healthSmoothValue.duration = valueChangeDuration;
        _effortSmoothValue.duration = valueChangeDuration;
        _cardsSmoothValue.duration = valueChangeDuration;
        _defenceSmoothValue.duration = valueChangeDuration;
    }

    void LateUpdate()
    {
        // The component switches itself off when it cannot place the panel; SetOwner turns it back
        // on when given a non-null owner.
        if (!HasOwner() || Camera.main == null || _uiCamera == null) {
            enabled = false;
            return;
        }

        Transform camTransform = Camera.main.transform;
        Vector3 pos = _owner.GetTransform().position;
        // Rotating the offset by the camera keeps it fixed relative to the view, not to world
        // axes.
        pos += camTransform.rotation * offset;
        Vector3 viewportPoint = Camera.main.WorldToViewportPoint(pos);
        Vector3 worldSpoint = _uiCamera.ViewportToWorldPoint(viewportPoint);
        Vector3 screenSpoint = _uiCamera.ViewportToScreenPoint(viewportPoint);

        //set ui scale
        float factor = screenSpoint.y / Screen.height;
        float min = minScale;
        float max = maxScale;
        // On devices that need a larger UI, both ends of the scale range grow by the same
        // multiplier.
        if (DeviceInfo.NeedIncreaseUiSize()) {
            min *= highDpiScaleMul;
            max *= highDpiScaleMul;
        }
        // factor = max - (screenY / Screen.height) * min. With min 0.5 and max 1.2, a unit at the
        // bottom of the screen gets scale 1.2 and one at the top gets 0.7, so higher panels are
        // drawn smaller.
        factor *= min;
        factor = max - factor;

        Vector3 scale = transform.localScale;
        scale.x = factor;
        scale.y = factor;
        transform.localScale = scale;

        //set ui position
        transform.position = worldSpoint;
        // After taking the world position, the local position is rounded to whole units and z is
        // flattened to 0.
        Vector3 pixelPos = transform.localPosition;
        pixelPos.x = Mathf.RoundToInt(pixelPos.x);
        pixelPos.y = Mathf.RoundToInt(pixelPos.y);
        pixelPos.z = 0.0f;
        transform.localPosition = pixelPos;
    }

    public void SetOwner(Unit owner)
    {
        _owner = owner;
        if (HasOwner()) {
            enabled = true;
        }
    }

    /// <summary>
    /// Each widget's alpha becomes its Awake alpha times the active multiplier; a base of 0.8 with
    /// disabledAlpha 0.3 gives 0.24.
    /// </summary>
    public void SetIsCurrentUnit(bool val)
    {
        float alpha = val ? _enabledAlpha : disabledAlpha;
        for (int i = 0; i < _widgets.Length; i++) {
            Color c = _widgets[i].color;
            c.a = _widgetsAlpha[i] * alpha;
            _widgets[i].color = c;
        }
    }

    /// <summary>
    /// Replaces only the RGB of every child widget and keeps its alpha. The health label then gets
    /// healthColor multiplied component-wise by the team color.
    /// </summary>
    public void SetIsEnemy(bool val)
    {
        Color targetColor = val ? enemyColor : allyColor;
        for (int i = 0; i < _widgets.Length; i++) {
            Color c = _widgets[i].color;
            c.r = targetColor.r;
            c.g = targetColor.g;
            c.b = targetColor.b;
            _widgets[i].color = c;
        }
        health.color = healthColor * targetColor;
		
		// Takes effect only at the next SetIsCurrentUnit call.
		_enabledAlpha = val ? 0.9f : 1.0f;
    }

    public void SetVisible(bool visible)
    {
        gameObject.SetActive(visible);
        if (visible) {
            // Placing the panel at once avoids showing it for a frame at its old position.
            LateUpdate();
        }
    }

    public void UpdateHealth()
    {
        if (!HasOwner() || health == null || _owner.GetHealth() == null) {
            return;
        }
        Health h = _owner.GetHealth();
        // The label and bar update over valueChangeDuration through OnHealthValueChange, not at
        // once.
        _healthSmoothValue.SetTargetValue(h.health);
    }

    public void UpdateEffort()
    {
        if (!HasOwner()) {
            return;
        }
        _effortSmoothValue.SetTargetValue(_owner.GetEffort());
    }

    public void UpdateCards()
    {
        _cardsSmoothValue.SetTargetValue(_owner.GetHandSize());
    }

    public void UpdateDefence()
    {
        _defenceSmoothValue.SetTargetValue(_owner.defencePoints);
    }

    bool HasOwner()
    {
        return _owner != null;
    }

    /// <summary>
    /// The value is truncated to an int before display. The bar width is proportional to it: an
    /// initial width of 200 at 30 of 120 health gives 0.25, so a clip of 50.
    /// </summary>
    void OnHealthValueChange(float val)
    {
        Health h = _owner.GetHealth();
        int newVal = (int)val;
        health.text = newVal.ToString();
        if (healthBar != null) {
            float progress = (float)newVal / h.maxHealth;
            int clip = (int)(_initClipWidth * progress);
            healthBar.clippedWidth = clip;
        }
    }

    /// <summary>
    /// Same truncation as health, with no bar.
    /// </summary>
    void OnEffortValueChange(float val)
    {
        effort.text = ((int)val).ToString();
    }

    /// <summary>
    /// Cards and defence labels are optional and skipped when unassigned.
    /// </summary>
    void OnCardsValueChange(float val)
    {
        if (cards != null) { 
            cards.text = ((int)val).ToString();
        }
    }

    void OnDefenceValueChange(float val)
    {
        if (defence != null) {
            defence.text = ((int)val).ToString();
        }
    }
}
