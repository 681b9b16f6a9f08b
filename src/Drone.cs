/*
 * Orbits a drone around a parent at a fixed radius and fires at the nearest target on a timer
 * taken from its weapon data. Each shot is a bullet spawned at the shot point. Initialize must run
 * first, and Update does nothing while the weapon data is null.
 */
using UnityEngine;

public class Drone : MonoBehaviour {
	private WeaponData _data = null;
	public GameObject _shotPoint = null;
	private GameObject _parent = null;
	private float _attackTime = 0.0f;
	private int _power = 0;
	private float _moveTime = 0.0f;
	private Vector3 _originPos;

	public void Initialize(WeaponData data, GameObject parent, float len, int power)
	{
		_data = data;
		_parent = parent;
		_attackTime = 0.0f;
		_power = power;
		
		if (_shotPoint == null)
		{
			_shotPoint = this.gameObject;
		}
		// The starting offset keeps its direction from the parent but is rescaled to length len.
		_originPos = this.transform.position - parent.transform.position;
		_originPos = _originPos.normalized * len;
	}

	void Update()
	{
		if (_data == null)
		{
			return;
		}

		_moveTime += Time.deltaTime;

		// At 60 degrees per second, 6 seconds is one full turn, so wrapping keeps the angle within
		// 0 to 360.
		if (_moveTime >= 6.0f)
		{
			_moveTime -= 6.0f;
		}

		Vector3 temp = Quaternion.Euler(0.0f, 60.0f*_moveTime, 0.0f) * _originPos;
		this.transform.localPosition = temp + _parent.transform.position;

		_attackTime += Time.deltaTime;
		if (_attackTime >= _data._time)
		{
			// Subtracting keeps the leftover time, which keeps the firing rate even across uneven
			// frames.
			_attackTime -= _data._time;

			Unit u = ObjectManager.FindTarget(TEAM.PLAYER, this.transform.position, _data._distance, true);
			if (u != null)
			{
				Attack(u);
			}
		}
	}

	private void Attack(Unit u)
	{
		if (_data._shotSound != null)
		{
			SoundManager.PlayEffect(_data._shotSound);
		}

		GameObject obj = Instantiate(Resources.Load("Prefab/Bullet")) as GameObject;
		obj.transform.position = _shotPoint.transform.position;
		obj.GetComponent<Bullet>().Initialize(TEAM.PLAYER, u, Vector3.zero, _power, _data);
	}
}
