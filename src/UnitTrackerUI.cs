/*
 * An edge-of-screen arrow that points toward the current unit when that unit is outside the main
 * camera's view. Each Update projects the unit into the viewport and hides the arrow if the unit
 * is on screen. Otherwise it pushes the direction from screen centre out to the screen border,
 * maps that point into the UI camera, keeps the image inside the UI root's half-extents and
 * rotates the arrow toward the unit. OnGoToUnit centres the camera on the unit and stops tracking
 * until the camera stops moving. Only the image and arrow objects are toggled, so Update keeps
 * running while hidden.
 */
using UnityEngine;

public class UnitTrackerUI : MonoBehaviour
{
    public UISprite image;
    public GameObject directionRoot;

    Camera _uiCamera;
    UIRoot _uiRoot;

    /// <summary>
    /// Set by OnGoToUnit. While it is true and the camera is moving, Update does nothing.
    /// </summary>
    bool _waitCameraMove = false;

    void Awake()
    {
        UICamera uiCam = (UICamera)FindObjectOfType(typeof(UICamera));
        _uiRoot = (UIRoot)FindObjectOfType(typeof(UIRoot));
        // Both the UI camera and UIRoot are needed to place the arrow; without either the
        // component disables itself.
        if (uiCam != null && (_uiRoot != null)) {
            _uiCamera = uiCam.gameObject.camera;
        }
        else {
            enabled = false;
        }

        SetVisible(false);
    }

    void Update()
    {
        CameraMovement camMove = SingletonOneScene<GameLogic>.Instance().GetCameraMovement();
        // Once the camera stops, or there is no camera movement object, the wait ends and the flag
        // is cleared.
        if ((_waitCameraMove && camMove != null) && camMove.IsMove()) {
            return;
        }
        _waitCameraMove = false;

        Unit u = SingletonOneScene<GameLogic>.Instance().GetCurrentUnit();
        if (u == null || u.IsDead()) {
            SetVisible(false);
            return;
        }
        Vector3 point = u.GetTransform().position;
        Vector3 viewportPoint = Camera.main.WorldToViewportPoint(point);
        // A viewport point within 0..1 on both axes is already on screen, so no indicator is
        // needed.
        if (viewportPoint.x >= 0.0f && viewportPoint.x <= 1.0f && viewportPoint.y >= 0.0f && viewportPoint.y <= 1.0f) {
            SetVisible(false);
            return;
        }
        // Negative z means the unit is behind the camera, where the projection comes out mirrored,
        // so x and y flip sign.
        if (viewportPoint.z < 0.0f) {
            viewportPoint.x *= -1.0f;
            viewportPoint.y *= -1.0f;
        }
        float x = viewportPoint.x * Camera.main.pixelWidth;
        float y = viewportPoint.y * Camera.main.pixelHeight;
        Vector2 edgePoint = ProjectToEdge(x, y);
        // Angle in degrees from screen centre to the border point; it becomes the arrow's z
        // rotation below.
        float angle = CalculateAngle(Camera.main.pixelWidth * 0.5f, Camera.main.pixelHeight * 0.5f, edgePoint.x, edgePoint.y);
        // The border point goes back to viewport space and is clamped to 0..1 before mapping into
        // the UI camera.
        viewportPoint = Camera.main.ScreenToViewportPoint(edgePoint);
        viewportPoint.x = Mathf.Clamp01(viewportPoint.x);
        viewportPoint.y = Mathf.Clamp01(viewportPoint.y);
        Vector3 uiPoint = _uiCamera.ViewportToWorldPoint(viewportPoint);

        if (image != null) {
			transform.position = uiPoint;
			Vector3 pixelPos = transform.localPosition;
			pixelPos.x = Mathf.RoundToInt(pixelPos.x);
			pixelPos.y = Mathf.RoundToInt(pixelPos.y);
			pixelPos.z = 0.0f;
			
			// The clamp area starts as the UI camera's pixel rect. When UIRoot adjusts pixel size,
			// it is rescaled to the root's active height; a 2048×1536 rect with activeHeight 768
			// becomes 1024×768. Halving gives bounds around the local origin.
			Rect rect = _uiCamera.pixelRect;
			float clampWidth = rect.width;
			float clampHeight = rect.height;
			float pixelSizeAdjustment = _uiRoot.pixelSizeAdjustment;
			if (pixelSizeAdjustment != 1.0f && clampHeight > 1.0f) {
				float ratio = _uiRoot.activeHeight / clampHeight;
				clampWidth *= ratio;
				clampHeight *= ratio;
			}
			clampWidth *= 0.5f;
			clampHeight *= 0.5f;
			// Keeps the centre at least one full image width or height inside each bound. With
			// clampWidth 512 and width 40, x = -500 becomes -472.
			if ((pixelPos.x - image.width) < -clampWidth) {
				pixelPos.x = -clampWidth + image.width;
			}
			if ((pixelPos.x + image.width) > clampWidth) {
				pixelPos.x = clampWidth - image.width;
			}
			if ((pixelPos.y - image.height) < -clampHeight) {
				pixelPos.y = -clampHeight + image.height;
			}
			if ((pixelPos.y + image.height) > clampHeight) {
				pixelPos.y = clampHeight - image.height;
			}
			pixelPos.x = Mathf.RoundToInt(pixelPos.x);
			pixelPos.y = Mathf.RoundToInt(pixelPos.y);
			transform.localPosition = pixelPos;

            if (directionRoot != null) {
                Quaternion arrowRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, angle));
                directionRoot.transform.rotation = arrowRotation;
            }
            // Reached only when an image is assigned; without one the indicator stays hidden.
            SetVisible(true);
        }
    }

    /// <summary>
    /// Extends the ray from screen centre through (x2, y2) to the screen border. If the slope is
    /// steeper than height over width, the ray meets the top or bottom edge; otherwise it meets a
    /// side. For 800×600 and a point at (450, 900): dx 50, dy 600, steep, arrowT = 300/600 = 0.5,
    /// result (425, 600). A zero dx gives an infinite slope and takes the top/bottom branch.
    /// </summary>
    Vector2 ProjectToEdge(float x2, float y2)
    {
        Camera cam = Camera.main;
        float clampDistanceX = cam.pixelWidth * 0.5f;
        float clampDistanceY = cam.pixelHeight * 0.5f;
        float aspectRatio = cam.pixelHeight / cam.pixelWidth;
        // Inset from the border; at 0 the point lies on the edge.
        float paddingArrow = 0.0f;

        float dx = x2 - cam.pixelWidth * 0.5f;
        float dy = y2 - cam.pixelHeight * 0.5f;
        float slope = dy / dx;
        Vector2 screenPos = new Vector2(0.0f, 0.0f);
        float arrowT = 0.0f;

        if (slope > aspectRatio || slope < -aspectRatio) {
            arrowT = (clampDistanceY - paddingArrow) / dy;
            // Flipping arrowT keeps it positive, so dx * arrowT keeps the sign of dx.
            if (dy < 0.0f) {
                screenPos.y = paddingArrow;
                arrowT *= -1.0f;
            }
            else {
                screenPos.y = cam.pixelHeight - paddingArrow;
            }
            screenPos.x = clampDistanceX + dx * arrowT;
        }
        else {
            arrowT = (clampDistanceX - paddingArrow) / dx;
            if (dx < 0.0f) {
                screenPos.x = paddingArrow;
                arrowT *= -1.0f;
            }
            else {
                screenPos.x = cam.pixelWidth - paddingArrow;
            }
            screenPos.y = clampDistanceY + dy * arrowT;
        }
        return screenPos;
    }

    /// <summary>
    /// Atan gives -90..90 degrees. Adding 180 when dx is negative covers the left half, so dx -1,
    /// dy 1 gives -45 + 180 = 135.
    /// </summary>
    float CalculateAngle(float x1, float y1, float x2, float y2)
    {
        float dx = x2 - x1;
        float dy = y2 - y1;

        float atanRad = Mathf.Atan(dy / dx);
        float atanDeg = atanRad * 180.0f / Mathf.PI;

        if (dx < 0.0f) {
            atanDeg += 180.0f;
        }

        return atanDeg;
    }

    void OnGoToUnit()
    {
        Unit u = SingletonOneScene<GameLogic>.Instance().GetCurrentUnit();
        SingletonOneScene<GameLogic>.Instance().CenterCameraOnObject(u.gameObject, false, true, true, false);
        SetVisible(false);
        // Set after hiding so Update does not bring the arrow back during the camera pan.
        _waitCameraMove = true;
    }

    /// <summary>
    /// Toggles only the image and arrow children, not this object.
    /// </summary>
    void SetVisible(bool visible)
    {
        if (image != null) {
            image.gameObject.SetActive(visible);
        }
        if (directionRoot != null) {
            directionRoot.SetActive(visible);
        }
    }
}
