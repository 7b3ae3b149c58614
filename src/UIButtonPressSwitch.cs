/*
 * While pressed the target takes `state`, and on release it takes the opposite.
 */
using UnityEngine;

public class UIButtonPressSwitch : MonoBehaviour 
{
	  public GameObject target;
	  public bool state = true;
	  
public void OnPress(bool isPressed)
{
	  UIUtils.SetActive(target, isPressed ? state : !state);
}

}
