/*
 * Acts as a mine once Initialize gives it weapon data. Each frame it looks for a target within 2
 * units; when it finds one it deals area damage over the weapon radius, plays its effect and
 * sound, and returns itself to ResourceManager.
 */
using UnityEngine;

public class Mine : MonoBehaviour {
	private WeaponData _data;
	private int _power = 0;

	public void Initialize(WeaponData data, int power)
	{
		_data = data;
		_power = power;
	}

	public void Release()
	{
		// Clearing _data stops Update until the next Initialize when the object is reused.
		_data = null;
		_power = 1;
		ResourceManager.Release(gameObject);
	}

	// Update is called once per frame
	void Update ()
	{
		if (_data == null)
		{
			return;
		}

		Unit u = ObjectManager.FindTarget(TEAM.PLAYER, transform.position, 2.0f, true);
		if (u != null &&  Vector3.Distance(u.transform.position, transform.position) <= 2.0f)
		{
			ObjectManager.DamageToRadius(transform.position, _data._radius, _power, TEAM.PLAYER);
			
			if (_data._damageEffect != null)
			{
				GameObject obj = ResourceManager.Load(_data._damageEffect, null, transform.position);
				ResourceManager.ReleaseAtTime(obj, 3.0f);
			}
			
			if (_data._damageSound != null)
			{
				SoundManager.PlayEffect(_data._damageSound);
			}
			Release();
		}
	}
}
