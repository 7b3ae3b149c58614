/*
 * Switches the main camera into an X-ray view and back. StartXRay saves the camera's background
 * colour, far clip plane and culling mask plus the scene skybox. It then applies the configured
 * values, removes the skybox, fades sound into slow motion and shows a glow overlay, and EndXRay
 * restores the saved values. The _started flag makes the calls pair up, so a second StartXRay
 * cannot overwrite the saved originals.
 */
using UnityEngine;

public class XRayManager : SingletonOneScene<XRayManager> {
    public float farClipPlane = 2;
    public Color cameraBackgroundColor;
    public GameObject glowEffectPrefab;
    public float soundSlowDownDuration = 0.2f;
    public LayerMask cameraCullingMask;

    void Awake()
    {
        UIRoot root = (UIRoot)FindObjectOfType(typeof(UIRoot));
        _glowEffectInstance = null;
        // The glow overlay is created only when both the prefab and a UI root exist, goes under
        // that root, and starts hidden.
        if (glowEffectPrefab != null && root != null)
        {
            _glowEffectInstance = (GameObject)GameObject.Instantiate(glowEffectPrefab);
            Utils.ParentTo(_glowEffectInstance, root.transform);
            SetGlowEffectVisible(false);
        }
    }

    public void StartXRay()
    {
        if (_started)
            return;
		Camera mainCam = Camera.main;
        _originCameraColor = mainCam.backgroundColor;
        _originFarClipPlane = mainCam.farClipPlane;
        _originalCullingMask = mainCam.cullingMask;
        mainCam.backgroundColor = cameraBackgroundColor;
        mainCam.farClipPlane = farClipPlane;
        mainCam.cullingMask = cameraCullingMask;
        _skyboxMaterial = RenderSettings.skybox;
        RenderSettings.skybox = null;
        SingletonOneScene<SoundManager>.Instance().SlowMotion(soundSlowDownDuration, true);
        SetGlowEffectVisible(true);
        _started = true;
    }

    public void EndXRay()
    {
        if (!_started)
            return;
        Camera mainCam = Camera.main;
        SetGlowEffectVisible(false);
        mainCam.backgroundColor = _originCameraColor;
        mainCam.farClipPlane = _originFarClipPlane;
		mainCam.cullingMask = _originalCullingMask;
		mainCam.Render();
        RenderSettings.skybox = _skyboxMaterial;
        // Sound fades back out of slow motion over the same short duration.
        SingletonOneScene<SoundManager>.Instance().SlowMotion(soundSlowDownDuration, false);
        _started = false;
    }

    private void SetGlowEffectVisible(bool val)
    {
        if (_glowEffectInstance == null)
            return;
        _glowEffectInstance.SetActive(val);
    }

    GameObject _glowEffectInstance;
    Color _originCameraColor;
    float _originFarClipPlane;
    LayerMask _originalCullingMask;
    Material _skyboxMaterial;
    bool _started;
}
