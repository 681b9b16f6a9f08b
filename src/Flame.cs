/*
 * Damages units from a flame particle system. Every 0.2 seconds it sphere-checks each live
 * particle and damages each living unit of another team once per tick. When the burn time runs out
 * it stops emitting and releases itself three seconds later.
 */
using UnityEngine;
using System.Collections.Generic;
using GameSecurity;

public class Flame : MonoBehaviour {
	private ParticleSystem _ps;
	private float _time;
	private TEAM _parentTeam;
	private SFloat _power;
	private ParticleSystem.Particle[] _particleList;
	private float _damageTime;
	/// <summary>
	/// Damage per tick is power times this delay, so power works as damage per second; power 50
	/// deals 10 per tick.
	/// </summary>
	private float _damageDelay = 0.2f;
	private WeaponData _data = null;
	private List<Unit> _damagedUnit = new List<Unit>();
	
	void Start () {
		_ps = GetComponent<ParticleSystem>();
	}
	
	void Update ()
	{
		_damageTime -= Time.deltaTime;
		if (_damageTime <= 0)
		{
			_damageTime = _damageDelay;
			Damage();
		}

		if (_time <= 0) return;
		_time -= Time.deltaTime;
		if (_time <= 0)
		{
			_ps.Stop();

			ResourceManager.ReleaseAtTime(this.gameObject, 3.0f);
			return;
		}
	}

	public void Initialize(float time, TEAM parentTeam, float power, WeaponData data)
	{
		_time = time;
		_parentTeam = parentTeam;
		_data = data;
		_ps = GetComponent<ParticleSystem>();
		_ps.Play();
		if (_particleList == null)
		{
			// The buffer holds 200 particles, so GetParticles reads at most that many; later
			// Initialize calls reuse the same buffer.
			_particleList = new ParticleSystem.Particle[200];
		}
		_damageTime = _damageDelay;
		_power = power;
	}
	
	private void AddDamageUnit(Unit u)
	{
		if (u._team == _parentTeam) return;
		if (!u.IsLive()) return;
		if (_damagedUnit.Contains(u))
		{
			return;
		}

		_damagedUnit.Add(u);
		u.Damage(_power * _damageDelay);
		if (_data._damageEffect != null)
		{
			GameObject obj = ResourceManager.Load(_data._damageEffect, u.transform, Vector3.zero);
			ResourceManager.ReleaseAtTime(obj, 1.0f);
		}
	}

	private void Damage()
	{
		// Clearing each tick lets a unit be hit again on the next tick, but only once within a
		// tick however many particles touch it.
		_damagedUnit.Clear();
		int num = _ps.GetParticles(_particleList);
		for (int i = 0; i < num; i++)
		{
			ParticleSystem.Particle p = _particleList[i];
	
			Collider[] cols = Physics.OverlapSphere(p.position, 1.0f);
			if (cols.Length > 0) 
			{
				for (int c = 0; c < cols.Length; c++)
				{
					Unit u = cols[c].gameObject.GetComponent<Unit>();
					if (u != null)
					{
						AddDamageUnit(u);
					}
				}
			}
		}
	}
}
