/*
 * On click, sets the target to the configured active state, and does nothing when no target is
 * assigned.
 */
using UnityEngine;

  [AddComponentMenu("NGUI/Extension/Button Activate Extended")]
public class UIButtonActivateExtended : MonoBehaviour
{
public GameObject target;
public bool state = true;
	
void OnClick ()
{		
    if (target != null) UIUtils.SetActive(target, state);
}
		
}
