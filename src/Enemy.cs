/*
 * Drives a pooled enemy unit. Initialize builds it from character data and level, and Update runs
 * a state machine over IDLE, MOVE, DASH, SHOT_READY and SHOT. SetStatus applies each state to the
 * NavMeshAgent and CharacterAnimation. Damage lowers HP through SetHP, which also updates the
 * health bar and the dead flag; the killing hit pays the reward, counts the kill and switches to
 * DIE. The DIE coroutine releases the body and deactivates the object after three seconds, so
 * Initialize resets every per-life field when the object is reused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.AI;
using GameSecurity;

public class Enemy : Unit {
	private NavMeshAgent _agent = null;
	public GameObject _hpUI = null;
	public GameObject _hpBar = null;
	private CharacterAnimation _ani = null;
	private CharacterData _characterData = null;
	private UNIT_STATUS _status;
	private SFloat _currentHP;
	private SFloat _maxHP;
	private bool _died = false;
	private bool _isBoss = false;
	private SInt32 _level;
	private SFloat _speed;
	/// <summary>
	/// Set when a dash starts and cleared only once the target is 10 units or more away, so an
	/// enemy dashes at most once per approach.
	/// </summary>
	private bool _dashed = false;

	public Projector _shadow;
	private float _shadowTime = 0.0f;
	private float _checkDistanceTime = 0.0f;
	/// <summary>
	/// Starts at 1 so the first MoveUpdate call already exceeds 0.5 seconds and sets a destination
	/// at once.
	/// </summary>
	private float _moveTime = 1.0f;

	public void Initialize(int id, int lv, bool boss)
	{
		_characterData = DataManager.GetCharacterData(id);
		// Levels below 1 are raised to 1, so power, HP, speed bonus and reward never scale by zero
		// or a negative level.
		if (lv <= 0)
		{
			lv = 1;
		}
		_level = lv;
		_isBoss = boss;
		_dashed = false;

		SetTeam(TEAM.ENEMY);
		ResetBody("Prefab/Zombie/" + _characterData._name);
		_body.transform.localScale = Vector3.one * _characterData._size;
		// A boss takes the BOSS_ARMOR value as a percentage cut in power: power 200 with resist 25
		// gives (int)(200 * 75 / 100) = 150. Bosses are checked first, so a boss with an explosion
		// weapon uses only the boss resist.
		if (boss == true)
		{
			float resist = UserManager.GetSkillValue(SKILL.BOSS_ARMOR);
			ResetWeaponData(_characterData._weaponData, (int)(_characterData.GetPower(lv) * (100.0f - resist) / 100.0f));
		}else if (_characterData._weaponData != null && _characterData._weaponData._special == WEAPON_SPECIAL.EXPLOSION)
		{
			float resist = UserManager.GetSkillValue(SKILL.EXPLOSION_ARMOR);
			ResetWeaponData(_characterData._weaponData, (int)(_characterData.GetPower(lv) * (100.0f - resist) / 100.0f));
		}else
		{
			ResetWeaponData(_characterData._weaponData, _characterData.GetPower(lv));
		}

		// Adds a random bonus of up to 0.02 per level; at level 10 the speed rises by between 0
		// and 0.2.
		_speed = _characterData._speed + Random.Range(0, (float)lv) * 0.02f;

		if (_agent == null)
		{
			_agent = GetComponent<NavMeshAgent>();
		}
		_agent.enabled = true;
		_agent.speed = _speed;
		// Agent radius, shadow size and health bar all follow the character size; a size 2 enemy
		// gets radius 1.6 and its bar at height 6.
		_agent.radius = 0.8f * _characterData._size;
		_shadow.orthographicSize = 0.7f * _characterData._size;
		_shadow.enabled = true;

		_hpUI.transform.localPosition = new Vector3(0, _characterData._size * 3.0f, 0);
		_hpUI.transform.localScale = new Vector3(_characterData._size, _characterData._size, _characterData._size);
		
		if (_ani == null)
		{
			_ani = GetComponent<CharacterAnimation>();
		}
		// The animator is fetched again on each Initialize because ResetBody has loaded a new
		// body.
		_ani.SetAnimator(GetComponentInChildren<Animator>());
		
		EventReceiver ev = GetComponentInChildren<EventReceiver>();
		if (ev)
		{
			ev._hit = EventHit;
		}
		
		_died = false;
		// _maxHP must be set before SetHP, which clamps to it and divides by it.
		_maxHP = _characterData.GetHP(lv);
		SetHP(_maxHP);
		SetStatus(UNIT_STATUS.IDLE);
	}

	public override float GetSizeRadius() { return _agent.radius; }

	public void SetPosition(Vector3 pos)
	{
		if (_agent)
		{
			_agent.Warp(pos);
		}
	}

	public void SetRandomStartingPosition(Vector3 center)
	{
		float rotate = Random.Range(0f, 360f);

		center.x += (Mathf.Cos(Mathf.Deg2Rad * rotate) * 2.5f);
		center.z += (Mathf.Sin(Mathf.Deg2Rad * rotate) * 2.5f);
		center.y += 3.0f;

		SetPosition(center);
	}

	/// <summary>
	/// HP above the maximum is clamped, and the bar's x scale is the HP fraction. The bar shows
	/// once HP is at or below 99 percent and hides at full HP or at zero. HP at or below zero marks
	/// the unit dead.
	/// </summary>
	public void SetHP(float hp)
	{
		if (hp > _maxHP)
		{
			hp = _maxHP;
		}
		_currentHP = hp;
		float per = hp / _maxHP;
		_hpBar.transform.localScale = new Vector3(per, 1, 1);

		if (hp > 0)
		{
			_died = false;
			if (per <= 0.99f)
			{
				if (_hpUI.activeInHierarchy == false)
				{
					_hpUI.SetActive(true);
				}
			}else{
				if (_hpUI.activeInHierarchy == true)
				{
					_hpUI.SetActive(false);
				}
			}
		}else{
			_died = true;
			if (_hpUI.activeInHierarchy == true)
			{
				_hpUI.SetActive(false);
			}
		}
	}

	public override bool IsLive()
	{
		return !_died;
	}

	/// <summary>
	/// DASH reuses the MOVE animation with the agent at ten times base speed. Because animation
	/// speed follows agent speed, the clip also plays ten times faster. SHOT_READY keeps moving
	/// with the MOVE animation; only SHOT stops the agent.
	/// </summary>
	public override void SetStatus(UNIT_STATUS s)
	{
		_status = s;
		switch(_status)
		{
		case UNIT_STATUS.IDLE:
			_ani.SetAnimation(UNIT_STATUS.IDLE, _characterData._weaponData._ani);
			break;
		case UNIT_STATUS.MOVE:
			_body.transform.localPosition = Vector3.zero;
			if (_agent.isActiveAndEnabled == true)
			{
				_agent.Resume();
			}
			_agent.speed = _speed;
			_ani.SetAnimation(UNIT_STATUS.MOVE, _characterData._weaponData._ani, _agent.speed);
			break;
		case UNIT_STATUS.DASH:
			_body.transform.localPosition = Vector3.zero;
			if (_agent.isActiveAndEnabled == true)
			{
				_agent.Resume();
			}
			_agent.speed = _speed * 10.0f;
			_ani.SetAnimation(UNIT_STATUS.MOVE, _characterData._weaponData._ani, _agent.speed);
			break;
		case UNIT_STATUS.SHOT_READY:
			_agent.speed = _speed;
			if (_agent.isActiveAndEnabled == true)
			{
				_agent.Resume();
			}
			_ani.SetAnimation(UNIT_STATUS.MOVE, _characterData._weaponData._ani);
			break;
		case UNIT_STATUS.SHOT:
			if (_agent.isActiveAndEnabled == true)
			{
				_agent.Stop();
			}
			_ani.SetAnimation(UNIT_STATUS.SHOT, _characterData._weaponData._ani);
			break;
		case UNIT_STATUS.DIE:
			if  (_isBoss)
			{
				ObjectManager.RemoveBoss(this);
			}
			
			if (_agent)
			{
				// Disabling the agent stops the corpse, and the isActiveAndEnabled checks in other
				// states then skip it.
				_agent.enabled = false;
			}
			_ani.SetAnimation(UNIT_STATUS.DIE, 0);
			StartCoroutine(Die());
			_shadow.enabled = false;
			break;
		}
	}

	/// <summary>
	/// Repaths toward the target at most every half second instead of every frame.
	/// </summary>
	private void MoveUpdate()
	{
		_moveTime += Time.deltaTime;
		if (_moveTime > 0.5f)
		{
			_moveTime = 0;
			if (_agent.isActiveAndEnabled == true)
			{
				_agent.SetDestination(_target.transform.position);
			}
		}
	}

	/// <summary>
	/// Once a second there is a one-in-five chance to update the shadow: off when PlayScene._fps is
	/// under 30, on otherwise. Across many enemies this spreads the switching out over time.
	/// </summary>
	private void AutoShadowEnable()
	{
		_shadowTime += Time.deltaTime;
		if (_shadowTime >= 1)
		{
			_shadowTime = 0;
			
			int s = Random.Range(0, 5);
			if (s == 0)
			{
				if (PlayScene._fps < 30)
				{
					_shadow.enabled = false;
				}else{
					_shadow.enabled = true;
				}
			}
		}
	}

	/// <summary>
	/// Returns true only on the frame the 1.5 second timer elapses while the target is 80 units or
	/// more away (6400 is 80 squared).
	/// </summary>
	private bool CheckFarDistance()
	{
		_checkDistanceTime += Time.deltaTime;
		if (_checkDistanceTime > 1.5f)
		{
			_checkDistanceTime = 0.0f;
			if ((_target.transform.position - this.transform.position).sqrMagnitude >= 6400.0f)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Each state looks up a target first and drops to IDLE if there is none; leaving attack range
	/// from SHOT_READY or SHOT falls back to MOVE. DIE has no case, so a dying enemy only updates
	/// its shadow.
	/// </summary>
	void Update()
	{
		AutoShadowEnable();
		switch(_status)
		{
		case UNIT_STATUS.IDLE:
			FindTarget();
			if (_target == null)
			{
				return;
			}
				
			if (CheckAttackRange()) 
			{
				SetStatus(UNIT_STATUS.SHOT_READY);
			}else{
				SetStatus(UNIT_STATUS.MOVE);		
			}
			break;
		case UNIT_STATUS.MOVE: 
			FindTarget();
			if (_target == null) 
			{
				SetStatus(UNIT_STATUS.IDLE);
				return;
			}

			// A non-boss that falls far behind is warped to a random regen point, 2.5 units out at
			// a random angle and 3 units up. If no point exists it waits for a later frame.
			if (_isBoss == false && CheckFarDistance())
			{
				RegenPoint r = ObjectManager.GetRandomRegenPoint();
				if (r == null)
				{
					return;
				}
				SetRandomStartingPosition(r.transform.position);
			} else if (CheckAttackRange()) 
			{
				SetStatus(UNIT_STATUS.SHOT_READY);
			}else{
				if (_agent)
				{
					// A dash weapon starts a dash when the target comes within the weapon's
					// distance. It can dash again only after the target gets 10 units away (100 is
					// 10 squared).
					if (_weaponData._special == WEAPON_SPECIAL.DASH)
					{
						Vector3 d = _target.transform.position - this.transform.position;
						if (_dashed == false)
						{
							if (d.sqrMagnitude < _weaponData._distance * _weaponData._distance)
							{
								SetStatus(UNIT_STATUS.DASH);
								_dashed = true;
							}
						}else{
							if (d.sqrMagnitude >= 100)
							{
								_dashed = false;
							}
						}
					}
					MoveUpdate();
				}
				return;
			}
			break;
		case UNIT_STATUS.DASH:
			FindTarget();
			if (_target == null) 
			{
				SetStatus(UNIT_STATUS.IDLE);
				return;
			}
			
			if (_isBoss == false && CheckFarDistance())
			{
				RegenPoint r = ObjectManager.GetRandomRegenPoint();
				if (r == null)
				{
					return;
				}
				SetRandomStartingPosition(r.transform.position);
			} else if (CheckAttackRange()) 
			{
				SetStatus(UNIT_STATUS.SHOT_READY);
			}else{
				MoveUpdate();
				return;
			}
			break;
		case UNIT_STATUS.SHOT_READY: 
			FindTarget();
			if (_target == null) 
			{
				SetStatus(UNIT_STATUS.IDLE);
				return;
			}

			if (CheckAttackRange() == false) 
			{
				SetStatus(UNIT_STATUS.MOVE);
				return;
			}

			MoveUpdate();
			// An exploding enemy damages its target and removes itself at once. It skips Damage
			// and DIE, so no reward or kill is counted; a boss leaves its slot here instead.
			if ( _weaponData._special == WEAPON_SPECIAL.EXPLOSION)
			{
				GameObject obj = ResourceManager.Load(_weaponData._damageEffect, null, transform.position);
				obj.transform.rotation = transform.rotation;
				if ( _weaponData._damageSound)
				{
					SoundManager.PlayEffect( _weaponData._damageSound );
				}
				
				ResourceManager.ReleaseAtTime(obj, 3);
				_targetUnit.Damage(_power);
				if (_isBoss)
				{
					ObjectManager.RemoveBoss(this);
				}
				Release();
			}else{
				// Enemies that do not explode leave the actual shooting to UpdateShot in the base
				// class.
				UpdateShot();
				return;
			}
			break;
		case UNIT_STATUS.SHOT: 
			FindTarget();
			if (_target == null) 
			{
				SetStatus(UNIT_STATUS.IDLE);
				return;
			}
			
			if (CheckAttackRange() == false) 
			{
				SetStatus(UNIT_STATUS.MOVE);
				return;
			}
			break;
		}
	}

	private IEnumerator Die()
	{
		yield return new WaitForSeconds(3.0f);
		Release();
	}

	public override void Damage(float d)
	{
		if (!IsLive()) return;
		SetHP(_currentHP - d);
		if (_currentHP <= 0.0f)
		{
			// A die weapon fires one last shot through SingleShot before the unit dies.
			if (_characterData._dieWeaponData != null)
			{
				SingleShot(_characterData._dieWeaponData);				
			}

			// Reward is the character reward times level. A boss multiplies it by RICH_BOSS only
			// when that value is above 1: a reward of 50 at level 4 is 200, and with 1.5 it
			// becomes 300.
			int reward =  _characterData._reward * _level;
			if (_isBoss)
			{
				float r = UserManager.GetSkillValue(SKILL.RICH_BOSS);
				if (r > 1.0f)
				{
					reward = (int)(reward * r);
				}
				UserManager._bossKillCount++;
			}else{
				// Ids above 200 count as special kills and also show a reward popup 3 units ahead
				// in z, released after two seconds.
				if (_characterData._id > 200)
				{
					UserManager._specialKillCount++;
				}else{
					UserManager._normalKillCount++;
				}
			}

			if (UserManager._isPerfect)
			{
				UserManager._perfectKill += 1;
			}

			ObjectManager.AddPoint(reward);

			SetStatus(UNIT_STATUS.DIE);
			if (_characterData._id > 200)
			{
				GameObject ui = ResourceManager.Load("UI/RewardUI", null, this.transform.position + new Vector3(0, 0, 3));
				ui.GetComponent<BattleRewardUI>().Initialize(reward);
				ResourceManager.ReleaseAtTime(ui, 2);
			}
			PlayScene.AddEnemyProcessTime(0.2f);
			SoundManager.PlayEffect("Sound/zs" + Random.Range(1,11).ToString());
		}
	}

	/// <summary>
	/// Returns the body to ResourceManager and deactivates the object for reuse through Initialize.
	/// Clearing _body makes a later call skip the body release.
	/// </summary>
	public void Release()
	{
		if (_body)
		{
			ResourceManager.Release(_body);
			_body = null;
		}
		this.gameObject.SetActive(false);
	}
}
