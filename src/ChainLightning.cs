/*
 * Groups Lightning lines drawn between pairs of objects and removes them together after a timer.
 * Initialize resets the list and lifetime, AddLine loads one Lightning child per pair, and Update
 * counts down, then releases every line and itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChainLightning : MonoBehaviour
{
    /// <summary>
    /// Prefab for each line; a loaded object without a Lightning component is not tracked, so it is
    /// not released by the timer.
    /// </summary>
    public Object _lightingObj;

    /// <summary>
    /// Remaining lifetime in seconds. A negative value passed to Initialize makes Update skip the
    /// countdown entirely.
    /// </summary>
    private float _time;
    private List<Lightning> _lightningList = new List<Lightning>();

    //--------------------------------
    public void Initialize(float time)
    {
        _lightningList.Clear();
        _time = time;
    }

    //--------------------------------
    public void AddLine(GameObject start, GameObject end)
    {
        GameObject newObj = ResourceManager.Load(_lightingObj, transform, Vector3.zero);
        Lightning l = newObj.GetComponent<Lightning>();

        if(l != null)
        {
            l.SetStart(start);
            l.SetEnd(end);

            _lightningList.Add(l);
        }
    }

    //--------------------------------
    void Update()
    {
        if(_time < 0) return;

        _time -= Time.deltaTime;

        if(_time <= 0)
        {
            for(int i = 0; i < _lightningList.Count; ++i)
            {
                Lightning l = _lightningList[i];
                // Lines are released before this object so none is left parented to a pooled
                // group.
                ResourceManager.Release(l.gameObject);
            }

            _lightningList.Clear();

            ResourceManager.Release(gameObject);
        }
    }
}
