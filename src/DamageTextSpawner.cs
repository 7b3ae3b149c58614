/*
 * Queues floating combat texts for one unit and shows them one at a time, spaced by spawnPause.
 * When a prefab and a UIRoot exist, Start builds a HUD text under the UI root that follows a
 * marker above this object; otherwise a FloatingText prefab copy is used. Update shows automatic
 * entries, damage first, and switches itself off when the queue is empty. Manual entries wait
 * until ManualSpawn is called with their unit id, and an optional listener hears about each entry
 * taken from the queue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DamageTextSpawner : MonoBehaviour
{
    public float spawnPause = 0.2f;
    public FloatingText textEffect;
    public HUDText hudText;
    public float hudTextOffest = 2.5f;

    private List<SpawnText> _textSpawnQueue = new List<SpawnText>();
    private HUDText _hudTextInstance;
    private HUDTextColorTemplate _colorTemplate;
    private float _timer;
    private bool _visible = true;
    private bool _manualSpawn;
    private IListener _listener;

    /// <summary>
    /// One queued popup. val must be an int for Damage, Flame, Defence, ActionPoint, Effort and
    /// Cards, because GetText casts it; None and Heal accept any object.
    /// </summary>
    public class SpawnText
    {
        public IconType icon;
        public object val;
        public int unitId;
        public bool manualSpawn;

        public enum IconType
        {
            None,
            Damage,
            Heal,
            Flame,
            Effort,
            Defence,
            Cards,
            ActionPoint,
        }

        public SpawnText(IconType icon = IconType.None, object val = null, int unitId = -1)
        {
            this.icon = icon;
            this.val = val;
            this.unitId = unitId;
        }

        /// <summary>
        /// Builds NGUI markup: a prefix character for the icon, wrapped in the template's icon
        /// color, then a color code for the number, with the negative color for negative ints, then
        /// the value. Example: Defence 3 gives the prefix then "+3".
        /// </summary>
        public string GetText(HUDTextColorTemplate colorTemplate = null)
        {
            if (val == null) return string.Empty;

            // Positive buff values get a leading plus; damage, flame and heal never do.
            bool addPlus = (icon == IconType.Defence || icon == IconType.ActionPoint || icon == IconType.Effort || icon == IconType.Cards) && (int)val > 0;

            string text = string.Empty;
            switch (icon)
            {
                case IconType.Damage:
                    text += "& ";
                    break;
                case IconType.Heal:
                    text += "* ";
                    break;
                case IconType.Flame:
                    text += "# ";
                    break;
                case IconType.Effort:
                    text += "÷ ";
                    break;
                case IconType.Defence:
                    text += "~ ";
                    break;
                case IconType.Cards:
                    text += "½ ";
                    break;
                case IconType.ActionPoint:
                    text += "¼ ";
                    break;
            }

            HUDTextColorTemplate.ColorTemplate newTemplate;

            if (colorTemplate != null)
            {
                // Templates are matched by icon; no template leaves the text uncolored.
                newTemplate = colorTemplate.templates.Find(t => t.type == icon);

                if (newTemplate != null)
                {
                    text = "[" + NGUIText.EncodeColor(newTemplate.iconColor) + "]" + text + "[-]";

                    if ((val.GetType() == typeof(int)) && (int)val < 0)
                    {
                        text = text + "[" + NGUIText.EncodeColor(newTemplate.negativeTextColor) + "]";
                    }
                    else
                    {
                        text = text + "[" + NGUIText.EncodeColor(newTemplate.textColor) + "]";
                    }
                }
            }

            // int.MinValue marks a miss for damage and flame values.
            if (icon == IconType.Damage || icon == IconType.Flame)
            {
                text += ((int)val == int.MinValue) ? "MISS" : val.ToString();
                return text;
            }

            text = text + (addPlus ? "+" : string.Empty) + val;
            return text;
        }
    }

    void Start()
    {
        // Stays off until Add queues something, so Update does not run while idle.
        enabled = false;
        var UICamera = (UIRoot)FindObjectOfType(typeof (UIRoot));
        if (hudText != null && UICamera != null)
        {
            _hudTextInstance = (HUDText)Instantiate(hudText);
            Utils.ParentTo(_hudTextInstance.gameObject, UICamera.gameObject.transform);
            // Small screens scale the HUD text by 1.5 on every axis.
            if (ApplicationWrapper.IsSmallScreen)
            {
                float modifier = 1.5f;
                _hudTextInstance.transform.localScale = new Vector3(modifier, modifier, modifier);
            }
            // An empty child placed hudTextOffest above this object is the follow target for the
            // HUD text.
            var marker = new GameObject();
            Utils.ParentTo(marker, transform);
            Vector3 pos = Vector3.zero;
            pos.y = hudTextOffest;
            marker.transform.localPosition = pos;

            var followTarget = _hudTextInstance.GetComponent<UIFollowTarget>();
            if (followTarget != null)
            {
                followTarget.target = marker.transform;
            }
            _colorTemplate = _hudTextInstance.GetComponent<HUDTextColorTemplate>();
        }
    }

    private void OnDestroy()
    {
        // The HUD text lives under the UI root, not this object, so it is destroyed here by hand.
        if (_hudTextInstance != null)
        {
            Destroy(_hudTextInstance.gameObject);
        }
    }

    void Update()
    {
        // Switches off when nothing is queued or no textEffect is set, even if a HUD text exists.
        if (_textSpawnQueue.Count == 0 || textEffect == null)
        {
            enabled = false;
            return;
        }

        _timer += Time.deltaTime;
        if (_timer > spawnPause)
        {
            _timer = 0;
            // Takes the first automatic entry; if it isn't damage but a damage entry is queued,
            // the first automatic damage entry is taken instead. Either search can return -1,
            // which Spawn ignores.
            int index = _textSpawnQueue.FindIndex(text => !text.manualSpawn);

            if (index != -1)
            {
                if (_textSpawnQueue[index].icon != SpawnText.IconType.Damage && _textSpawnQueue.Find(obj => obj.icon == SpawnText.IconType.Damage) != null)
                {
                    index = _textSpawnQueue.FindIndex(text => !text.manualSpawn && text.icon == SpawnText.IconType.Damage);
                }
            }

            Spawn(index);
        }
    }

    public void SetListener(IListener listener)
    {
        _listener = listener;
    }

    public void Add(SpawnText text)
    {
        if (text == null) return;

        _textSpawnQueue.Add(text);
        enabled = true;
        if (_textSpawnQueue.Count == 1)
        {
            _timer = spawnPause; // spawn first popup quickly
        }
    }

    /// <summary>
    /// Applies the flag only to queued entries with a matching unit id; the default -1 matches
    /// entries created without a unit id. Entries added later keep their own flag.
    /// </summary>
    public void SetManulSpawn(bool val, int unitId = -1)
    {
        _manualSpawn = val;

        foreach (SpawnText spawnText in _textSpawnQueue)
        {
            if (spawnText.unitId == unitId)
            {
                spawnText.manualSpawn = val;
            }
        }
    }

    public bool IsManualSpawn()
    {
        return _manualSpawn;
    }

    /// <summary>
    /// Drops all pending texts and leaves manual mode.
    /// </summary>
    public void Clear()
    {
        _manualSpawn = false;
        _textSpawnQueue.Clear();
    }

    // spawn next text forced
    public void ManualSpawn(int unitId = -1)
    {
        // The oldest manual entry for this unit; none found gives -1, which Spawn ignores.
        int index = _textSpawnQueue.FindIndex(text => text.manualSpawn && text.unitId == unitId);
        Spawn(index);
    }

    private void Spawn(int index)
    {
        // An out-of-range index, including -1 from a failed search, does nothing.
        if (index < 0 || index >= _textSpawnQueue.Count) return;

        SpawnText entry = _textSpawnQueue[index];

        ForceSpawn(entry.GetText(_colorTemplate));
        // The entry is removed and the listener told even when ForceSpawn drew nothing because the
        // spawner is hidden.
        _textSpawnQueue.RemoveAt(index);

        if (_listener != null)
        {
            _listener.OnSpawnText();
        }
    }

    public void SpawnNormalText(string text)
    {
        // Bypasses the queue and shows the text at once, with no icon prefix.
        if (!_visible || string.IsNullOrEmpty(text)) return;

        var textObj = new SpawnText(SpawnText.IconType.None, text);
        ForceSpawn(textObj.GetText(_colorTemplate));
    }

    private void ForceSpawn(string text)
    {
		if (!_visible) return;
        // The HUD text is preferred; otherwise a FloatingText copy is set up with an offset from
        // this object to the top corner of its collider bounds.
        if (_hudTextInstance != null)
        {
            _hudTextInstance.Add(text, Color.white, 0.5f);
        }
        else if (textEffect)
        {
            GameObject newObject = Instantiate(textEffect.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
            FloatingText floatingText = newObject.GetComponent<FloatingText>();

            floatingText.Prepare(text, transform, collider.bounds.max - transform.position);
        }
    }

    public void SetVisible(bool visible)
    {
        // While hidden, no text is drawn, but Update still takes queued entries off the queue.
        _visible = visible;
        if (_hudTextInstance != null)
        {
            _hudTextInstance.gameObject.SetActive(visible);
        }
    }

    public int GetQueueCount()
    {
        return _textSpawnQueue.Count;
    }

    public interface IListener
    {
        void OnSpawnText();
    }
}
