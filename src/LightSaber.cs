/*
 * Deals continuous damage along a blade. Every 0.05 seconds it raycasts from this object to
 * _lightEnd and damages each living unit hit that is not on the parent team. Nothing is damaged
 * until Initialize sets the weapon data.
 */
using UnityEngine;
using GameSecurity;

public class LightSaber : MonoBehaviour {
	[SerializeField]
	private GameObject _lightEnd;
	private float _damageTime = 0.05f;
	private float _currentDamageTime = 0.0f;
	private SFloat _power;
	private TEAM _parentTeam;
	private WeaponData _data = null;
	// Use this for initialization
	void Start ()
	{
	
	}
	
	public void Initialize(TEAM parentTeam, float power, WeaponData data)
	{
		_power = power;
		_parentTeam = parentTeam;
		_data = data;
	}

	// Update is called once per frame
	void Update ()
	{
		_currentDamageTime += Time.deltaTime;
		if (_currentDamageTime >= _damageTime)
		{
			// Keeping the remainder carries leftover time forward; a long frame still runs only
			// one tick.
			_currentDamageTime -= _damageTime;
			Damage();
		}
	}

	private void Damage()
	{
		if (_data == null)
		{
			return;
		}

		Vector3 d = _lightEnd.transform.position - transform.position;
		Ray ray = new Ray(transform.position, d);
		// RaycastAll returns every collider along the blade, so several units can be hit in one
		// tick.
		RaycastHit[] hits = Physics.RaycastAll(ray, d.magnitude);

		for (int i = 0; i < hits.Length; i++) 
		{
			GameObject target = hits[i].collider.gameObject;
			if (target == null)
			{
				continue;
			}
			Unit u = target.GetComponent<Unit>();

			if (u == null)
			{
				continue;
			}

			if (u._team == _parentTeam)
			{
				continue;
			}

			if (!u.IsLive()) continue;
			// Scaling by the interval makes power damage per second: power 100 deals 5 per tick.
			u.Damage(_power * _damageTime);
			
			if (_data._damageEffect != null)
			{
				GameObject obj = ResourceManager.Load(_data._damageEffect, null, hits[i].point);
				ResourceManager.ReleaseAtTime(obj, 3.0f);
			}
		}
	}
}
