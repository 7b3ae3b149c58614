/*
 * At start, passes the colliders of this object's direct children to the scene's CameraMovement as
 * level bounds. In the editor, it draws each of them as a red box widened by the camera rig's
 * offset. Start does nothing if no CameraMovement exists, and children without a Collider are
 * skipped.
 */
using UnityEngine;



public class CameraLevelBounds : MonoBehaviour
{
    private void Start()
    {
        CameraMovement cameraMovement = FindObjectOfType(typeof(CameraMovement)) as CameraMovement;
        if (cameraMovement == null)
        {
            return;
        }

        foreach (Transform child in transform)
        {
            Collider collider = child.GetComponent<Collider>();
            if (collider != null)
            {
                cameraMovement.AddLevelBound(collider);
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (Camera.main == null || Camera.main.transform.parent == null)
        {
            return;
        }

        var cameraOffset = Camera.main.transform.parent.position - Camera.main.transform.position;
        foreach (Transform child in transform)
        {
            Collider collider = child.GetComponent<Collider>();
            if (collider != null)
            {
                DrawBound(collider, cameraOffset);
            }
        }
    }

    private void DrawBound(Collider collider, Vector3 cameraOffset)
    {
        if (collider == null)
        {
            return;
        }

        Gizmos.color = Color.red;

        var bounds = collider.bounds;
        var extents = bounds.extents;
        // Widens x and z by the camera's offset from its parent and replaces the height with that
        // offset, then doubles the half-sizes into full sizes. For example, extents (5,1,3) with
        // offset (0,10,-8) draw a 10×20×22 box centered at ground height.
        extents.x += Mathf.Abs(cameraOffset.x);
        extents.z += Mathf.Abs(cameraOffset.z);
        extents.y = Mathf.Abs(cameraOffset.y);

        extents *= 2;

        var center = bounds.center;
        center.y = 0;

        Gizmos.DrawWireCube(center, extents);
    }
}
