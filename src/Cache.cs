/*
 * Keeps a pool of copies of one prefab, and an inactive copy counts as free. GetObject scans
 * round-robin from the last slot it handed out, refills destroyed slots with new inactive copies,
 * and grows the pool when every copy is active. PreLoad fills the pool ahead of use, and Clean
 * destroys every copy.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameObjectCache
{
	public Object _targetObj;
	public List<GameObject> _objList = new List<GameObject>();
	/// <summary>
	/// Starts at -1 so the first scan begins at slot 0.
	/// </summary>
	private int _currentIndex = -1;
	
	public GameObject GetObject()
	{
		for ( int i = 0; i < _objList.Count; ++i )
		{
			++_currentIndex;
			
			if ( _currentIndex >= _objList.Count )
			{
				_currentIndex = 0;
			}
			
			GameObject obj = _objList[ _currentIndex ];

			if ( obj == null )
			{
				obj = GameObject.Instantiate( _targetObj ) as GameObject;
				obj.SetActive( false );
				_objList[ _currentIndex ] = obj;
			}
			
			if ( !obj.activeInHierarchy )
			{
				return obj;
			}
		}
		
		// Reached only when every pooled copy is active; the new copy is returned as instantiated,
		// and the next scan restarts from slot 0.
		GameObject newObj = GameObject.Instantiate( _targetObj ) as GameObject;
		_objList.Add( newObj );
		_currentIndex = -1;
		return newObj;
	}

    public void PreLoad(int count, Transform parent)
    {
        // Tops the pool up to count: with 3 pooled and count 10, seven copies are made; when count
        // is at or below the pool size, none are made.
        count -= _objList.Count;
        for (int i = 0; i < count; ++i)
        {
            GameObject newObj = GameObject.Instantiate(_targetObj) as GameObject;
            _objList.Add(newObj);
            newObj.transform.SetParent(parent);
            newObj.SetActive(false);
        }
    }
	
	public void Clean()
	{
		for ( int i = 0; i < _objList.Count; ++i )
		{
			GameObject obj = _objList[ i ];
			if ( obj != null )
			{
				Object.Destroy( obj );
			}
		}
		
		_objList.Clear();
		_currentIndex = -1;
	}
}

public class ResourceReleaseTimer
{
	public GameObject _object;
	public float _time;
}
