/*
 * Keeps reusable instances of a prefab, which may be a GameObject or a Component, inactive under a
 * container created beneath a given transform. The constructor creates size instances up front.
 * Get dequeues one, creating it first when the queue is empty, and activates it. Return
 * deactivates the instance, moves it back under the container, resets its layer and queues it
 * again. GetGameObject resolves the GameObject for either kind.
 */
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class ObjectsPool<T> where T : Object
{
	private readonly T _prefab;
	private readonly UnityEngine.GameObject _gameObjectsContainer;
	private readonly bool _isComponent;
	private readonly Queue<T> _pool = new Queue<T>();

	public ObjectsPool(UnityEngine.Transform whereToStoreContainer, int size, T prefab)
	{
		// Decides how GetGameObject casts instances.
		_isComponent = typeof(T).IsSubclassOf(typeof(UnityEngine.Component));

		_gameObjectsContainer = new UnityEngine.GameObject("_gameObjectsPool_" + prefab.name);
		_gameObjectsContainer.ParentTo(whereToStoreContainer);
		// Pooled objects take this layer on creation and on return.
		_gameObjectsContainer.layer = whereToStoreContainer.gameObject.layer;

		_prefab = prefab;

		for (int i = 0; i < size; ++i)
		{
			_pool.Enqueue(CreateNew());
		}
	}

	public T Get()
	{
		// An empty pool grows instead of failing, so Get always returns an instance.
		if (_pool.Count == 0)
		{
			_pool.Enqueue(CreateNew());
		}
		T instance = _pool.Dequeue();
		GetGameObject(instance).SetActive(true);
		return instance;
	}

	public void Return(T instance)
	{
		// The duplicate check scans the whole queue; a repeated return is logged and ignored.
		if (_pool.Contains(instance))
		{
			UnityEngine.Debug.LogError("Attemt to return instance already in pool");
			return;
		}
		UnityEngine.GameObject instanceObject = GetGameObject(instance);
		instanceObject.SetActive(false);
		// Get does not reparent, so a retrieved instance stays under the container until the
		// caller moves it.
		instanceObject.transform.parent = _gameObjectsContainer.transform;
		instanceObject.SetLayerRecursively(_gameObjectsContainer.layer);
		_pool.Enqueue(instance);
	}

	private T CreateNew()
	{
		T instance = (T) Object.Instantiate(_prefab);
		UnityEngine.GameObject instanceObject = GetGameObject(instance);
		instanceObject.SetActive(false);
		instanceObject.transform.parent = _gameObjectsContainer.transform;
		instanceObject.SetLayerRecursively(_gameObjectsContainer.layer);
		return instance;
	}

	private UnityEngine.GameObject GetGameObject(T instance)
	{
		Object o = instance;
		return _isComponent ? ((UnityEngine.Component) o).gameObject : (UnityEngine.GameObject) o;
	}
}
