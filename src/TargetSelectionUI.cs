/*
 * Marks a unit as a target with one of four images: ally or enemy, each in a normal and a selected
 * form.
 */
using UnityEngine;

public class TargetSelectionUI : MonoBehaviour
{
    public GameObject imageEnemyNormal;
    public GameObject imageEnemySelected;
    public GameObject imageAllyNormal;
    public GameObject imageAllySelected;

    private Unit _target;

    public void SetTarget(Unit unit)
    {
        _target = unit;

        // All images are cleared first, then SetSelected(false) shows the normal image for the
        // target's side; a null target hides the whole marker.
        UIUtils.SetActive(imageAllyNormal, false);
        UIUtils.SetActive(imageAllySelected, false);
        UIUtils.SetActive(imageEnemyNormal, false);
        UIUtils.SetActive(imageEnemySelected, false);

        SetSelected(false);

        UIUtils.SetActive(gameObject, (_target != null));
    }

    public void SetSelected(bool selected)
    {
        if (_target == null)
        {
            return;
        }

        // Uses the ally pair unless the target reports that it is an enemy.
        GameObject normal = imageAllyNormal;
        GameObject selectedObj = imageAllySelected;

        if (IsEnemy())
        {
            normal = imageEnemyNormal;
            selectedObj = imageEnemySelected;
        }

        UIUtils.SetActive(normal, !selected);
        UIUtils.SetActive(selectedObj, selected);
    }

    private bool IsEnemy()
    {
        return _target != null && _target.IsEnemy();
    }
}
