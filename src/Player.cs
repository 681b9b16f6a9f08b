/*
 * Runs the player unit. Initialize equips the inventory weapon, or a default pistol, sets team and
 * animation, and hooks the hit event. Play fires through the base UpdateShot while moving or ready
 * to shoot. Damage drains the shared SP pool first and passes only the overflow to HP. On death
 * the body is swapped for a zombie model after a short delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Player : Unit {
	private InventoryData _invenData;
	private CharacterAnimation _ani;
	private UNIT_STATUS _status;
	public GameObject _shadow;

	void Start () {
	
	}

	public void Initialize(InventoryData inven)
	{
		_invenData = inven;
		_currentShotTime = 0.0f;
		_ani = GetComponent<CharacterAnimation>();
		_ani.SetAnimator(GetComponentInChildren<Animator>());
		
		SetTeam(TEAM.PLAYER);

		if (_invenData != null)
		{
			ResetWeaponData(_invenData._weaponData, _invenData._weaponData.GetPower(_invenData._level));
		}else{
			WeaponData d = DataManager.GetWeaponData("Default_Pistol");	
			ResetWeaponData(d, d.GetPower(1));
		}

		EventReceiver ev = GetComponentInChildren<EventReceiver>();
		if (ev)
		{
			ev._hit = EventHit;
		}

		_shadow.SetActive(true);
		SetStatus(UNIT_STATUS.IDLE);
	}

	public override void SetStatus(UNIT_STATUS s)
	{
		_status = s;
		int ani = 0;
		if (_weaponData != null)
		{
			ani = _weaponData._ani;
		}

		switch(_status)
		{
		case UNIT_STATUS.DIE:
			_ani.SetAnimation(UNIT_STATUS.DIE, 0);
			_shadow.SetActive(false);
			StartCoroutine(CreateZombie());
			break;
		default:
			_ani.SetAnimation(_status, ani);
			break;
		}
	}

	private IEnumerator CreateZombie()
	{
		yield return new WaitForSeconds(Random.Range(1.5f, 2.0f));
		ResourceManager.Load("Prefab/Effect/FX_Hit_Virus", null, this.transform.position);
		ResetBody("Prefab/Zombie/Businessman");
		_shadow.SetActive(true);
	}

	/// <summary>
	/// Drone weapons never fire here, and target-only weapons need a target found first.
	/// </summary>
	public void Play()
	{
		if (_weaponData == null)
		{
			return;
		}

		if (_weaponData._type == WEAPON_TYPE.DRONE)
		{
			return;
		}

		if (_weaponData._targetOnly)
		{
			FindTarget();
			if (_target == null)
			{
				return;
			}
		}

		switch(_status)
		{
		case UNIT_STATUS.MOVE:
		case UNIT_STATUS.SHOT_MOVE:
		case UNIT_STATUS.SHOT_READY:
			UpdateShot();
			break;
		}
	}

	public override void Damage(float d)
	{
		UserManager._isPerfect = false;
		// With SP 30 and damage 50, sp becomes -20, so SP is set to 0 and HP loses 20. With damage
		// 10, SP drops to 20 and HP is unchanged. Every hit clears UserManager._isPerfect, even
		// one SP fully absorbs.
		float sp = ObjectManager.GetCurrentSP() - d;
		if (sp >= 0)
		{
			d = 0.0f;
		}else{
			d = -sp;
			sp = 0;
		}
		
		ObjectManager.SetCurrentSP(sp);
		ObjectManager.SetCurrentHP(ObjectManager.GetCurrentHP() - d);
	}
}
