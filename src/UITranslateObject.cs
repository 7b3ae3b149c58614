/*
 * Shifts the target, or this object when no target is set, by a fixed local offset once at Start.
 */
using UnityEngine;

public class UITranslateObject : MonoBehaviour 
{
    public Transform target;
    public Vector3 translate;
	
	// Use this for initialization
	public void Start () 
    {
	    if(target == null)
            target = transform;
        
        target.localPosition += translate;
	}
}
