/*
 * Keeps one child copy of the prefab under this object, built in Awake or on the first read of
 * instance. Init builds only when no live instance is stored, and it clears existing children
 * first, so the child is rebuilt only after it has been destroyed.
 */
using UnityEngine;

public class ObjectReference : MonoBehaviour 
{
    private GameObject _instance;

#pragma warning disable 0414  
    public GameObject prefab;
#pragma warning restore

    public GameObject instance 
    { 
        get 
        { 
            Init();
            return _instance; 
        } 
    }
	
	private void Awake () 
    {
	    Init();
	}
    
    public void Init()
    {
        if(_instance != null)
            return;

        Utils.DestroyChildren(transform);
        _instance = UpdateInstance();
    }

    public GameObject UpdateInstance()
    {
        if(prefab == null)
            return null;

        // Parents the copy with an identity local transform and this object's layer. The result is
        // not stored here, so calling this directly adds an extra child.
        GameObject instance = (GameObject)Instantiate(prefab.gameObject);
        instance.name = name;
        instance.transform.parent = transform;

        instance.transform.localPosition = Vector3.zero;
        instance.transform.localRotation = Quaternion.identity;
        instance.transform.localScale = Vector3.one;

        Utils.SetLayerRecursively(instance, gameObject.layer);

        return instance;
    }
}
