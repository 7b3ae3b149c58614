/*
 * Marks a box-shaped area as one step terrain: it registers with SoundManager on Start, and
 * Contains tests the collider's world-space bounds.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class TerrainStepSoundBox : MonoBehaviour
{
    public SoundManager.TerrainType terrainType;

    private void Start()
    {
        SoundManager.Instance().RegisterStepSoundBox(this);
    }

    public bool Contains(Vector3 position)
    {
        var bounds = collider.bounds;
        return bounds.Contains(position);
    }
}
