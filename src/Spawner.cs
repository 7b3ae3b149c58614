/*
 * A quest object that creates units from a configured list, can place them on configured cells,
 * and draws editor gizmos for its spawn points. Awake decides once whether spawning is possible
 * and disables the component, so it acts only through calls to Spawn and the camera-rotation
 * accessors. Spawn copies a unit prefab by index and, when a cell index is given, places the copy
 * on that cell unless the cell is busy. The gizmo methods treat each child transform as a spawn
 * point and match it to the cell that contains it.
 */
using System;
using UnityEngine;

using SelroVan.AI;
using static SelroVan.ServerUnit;

using Random = UnityEngine.Random;

using QuestObjects;

public class Spawner : QuestObject
{
    /// <summary>
    /// Cell and facing for one spawn point; the facing is drawn as a gizmo arrow.
    /// </summary>
    [Serializable]
    public class SpawnCell
    {
        public Cell cell;
        public Direction direction;
    }

    /// <summary>
    /// Unit prefab to copy, together with its data type id.
    /// </summary>
    [Serializable]
    public class SpawnUnit
    {
        public UnitsTypes.DataType dataId;
        public Unit unit;

        public SpawnUnit()
        {
        }

        public SpawnUnit(UnitsTypes.DataType dataId, Unit unit)
        {
            this.dataId = dataId;
            this.unit = unit;
        }
    }

    public int unitsQuestObjectId;
    public int spawnUnitsCount;

    public SpawnCell[] spawnCells;
    public SpawnUnit[] spawnUnits;

    public int team = 0;
    public bool spawnOnStart = true;
    public bool spawnPlayer = false;
    public bool playTrackOnSpawn = true;
    public bool playSpawnAnimation = true;
    public Brain.BehaviorType aiBehavior;

    /// <summary>
    /// A negative value means no camera rotation; any other value is snapped down to a multiple of
    /// 90 degrees.
    /// </summary>
    public int cameraRotationAngle = -1;

    private bool _canSpawn;


    /// <summary>
    /// Spawning is allowed when both arrays are assigned or spawnPlayer is set. Clearing enabled
    /// stops Unity from running per-frame callbacks such as Update on this component.
    /// </summary>
    private void Awake()
    {
        _canSpawn = ((spawnCells != null && spawnUnits != null) || spawnPlayer);
        enabled = false;
    }

    /// <summary>
    /// Returns a new instance of the prefab at spawnUnits[unitIndex], or null when spawning is
    /// disabled, an index is out of range or the cell is busy; a null prefab throws. A cellIndex of
    /// -1 leaves the unit unplaced, and a busy cell destroys the copy before returning null.
    /// </summary>
    public Unit Spawn(int unitIndex, int cellIndex = -1)
    {
        if (!_canSpawn)
            return null;

        if (cellIndex >= spawnCells.Length || unitIndex < 0 || unitIndex >= spawnUnits.Length)
        {
            Debug.LogError("Spawner: Out of bound " + name + " :  cellIndex: " + cellIndex + " unitIndex: " + unitIndex);
            return null;
        }

        var unit = spawnUnits[unitIndex].unit;

        if (unit == null)
            throw new Exception("Spawner: " + name + " missing unit prefab!");

        var newUnitGo = (GameObject) Instantiate(unit.gameObject);
        var newUnit = newUnitGo.GetComponent<Unit>();

        if (cellIndex != -1)
        {
            var cell = spawnCells[cellIndex].cell;

            if (cell.isBusy)
            {
                Debug.LogError("Spawner: Cell is busy " + cell.name + " unitIndex " + unitIndex);
                Destroy(newUnitGo);
                return null;
            }

            newUnit.SetCell(cell);
        }

        return newUnit;
    }

    public bool HasCameraRotation()
    {
        return cameraRotationAngle >= 0;
    }

    public float GetCameraRotationAngle()
    {
        if (!HasCameraRotation())
            return 0f;

        // Integer division snaps the angle down: 135 becomes 1 * 90 = 90, and 359 becomes 270.
        return (cameraRotationAngle / 90) * 90f;
	}

    /// <summary>
    /// Draws each child as a sphere: red when no spawn cell contains it, magenta when one does, or
    /// blue instead of magenta when spawnPlayer is set, plus a yellow arrow for that cell's
    /// direction. A warning icon marks a spawner whose child count differs from its cell count.
    /// </summary>
    private void OnDrawGizmos()
    {
        var cellRadius = 0.3f;
        var spawnPlayerColor = Color.magenta;
        if (spawnPlayer)
            spawnPlayerColor = Color.blue;

        var defaultColor = Color.red;

        foreach (Transform tr in transform)
        {
            var color = defaultColor;
            SpawnCell spawnCell = null;

            if (spawnCells != null)
            {
                foreach (var sc in spawnCells)
                {
                    var cell = sc.cell;

                    if (cell != null && cell.IsInside(tr.position))
                    {
                        color = spawnPlayerColor;
                        spawnCell = sc;
                        break;
                    }
                }
            }

            Gizmos.color = color;
            Gizmos.DrawSphere(tr.position, cellRadius);

            if (spawnCell != null)
            {
                Gizmos.color = Color.yellow;

                var dir = Vector3.forward;

                // Up, and any other value, keeps the forward arrow.
                switch (spawnCell.direction)
                {
                    case Direction.Down:
                        dir = Vector3.back;
                        break;

                    case Direction.Left:
                        dir = Vector3.left;
                        break;

                    case Direction.Right:
                        dir = Vector3.right;
                        break;
                }

                dir*= 2f;
                DrawArrow.ForGizmo(tr.position, dir, 0.5f, 20f);
            }
        }

        if (HasCameraRotation())
        {
            Vector3 spawnPos = transform.position;
            spawnPos.y += 2.5f;

            Gizmos.color = Color.gray;
            Gizmos.DrawSphere(spawnPos, cellRadius);

            // The camera arrow starts on the diagonal between right and forward and is then turned
            // by the snapped angle.
            Vector3 rotDir = new Vector3(0.5f, 0f, 0.5f);
            Quaternion targetRotation = Quaternion.Euler(new Vector3(0f, GetCameraRotationAngle(), 0f));
            rotDir = targetRotation * rotDir;

            Gizmos.color = Color.red;
            rotDir *= 3f;

            DrawArrow.ForGizmo(spawnPos, rotDir, 0.5f, 20f);
        }

        if (spawnCells == null || transform.childCount != spawnCells.Length)
            Gizmos.DrawIcon(transform.position, "WarningIcon");
    }

    /// <summary>
    /// When the spawner is selected, outlines every child spawn point with a larger wire sphere.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (spawnCells == null)
            return;

        Gizmos.color = Color.yellow;
        var cellRadius = 0.5f;

        foreach (Transform tr in transform)
        {
            Gizmos.DrawWireSphere(tr.position, cellRadius);
        }
    }
}
