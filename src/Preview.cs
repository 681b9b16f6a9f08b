/*
 * Shows the weapon for one player slot on a preview body. It rebuilds whenever UserManager returns
 * a different inventory entry for _playerIndex.
 */
using UnityEngine;

public class Preview : MonoBehaviour {
	public int _playerIndex = 0;
	public GameObject _body;
	private InventoryData _invenData = null;
	private GameObject _weapon = null;
	private CharacterAnimation _ani = null;

	// Use this for initialization
	void Start () {
		ResetBody();
	}

	void Update()
	{
		// Compares against the entry last shown; any other result from UserManager triggers
		// ResetBody.
		if (_invenData != UserManager.GetPlayerWeaponData(_playerIndex))
		{
			ResetBody();
		}
	}

	private void ResetBody()
	{
		if (_weapon != null)
		{
			ResourceManager.Release(_weapon);
			_weapon = null;	
		}

		_invenData = UserManager.GetPlayerWeaponData(_playerIndex);
		WeaponData d = null;
		if (_invenData == null)
		{
			d = DataManager.GetWeaponData("Default_Pistol");	
		}else{
			d = _invenData._weaponData;
		}

		// Drones are parented to this object and get null weapon data, so their Update neither
		// moves nor fires. Other weapons attach to Hand_Right_jnt under _body and are skipped if
		// that joint is missing.
		if (d._prefab != null)
		{
			if (d._type == WEAPON_TYPE.DRONE)
			{
				_weapon = ResourceManager.Load(d._prefab, transform, Vector3.zero);
				Drone drone = _weapon.GetComponent<Drone>();
				if (drone != null)
				{
					drone.Initialize(null, this.gameObject, 0.0f, 0);
				}
			}else{
				Transform t = Util.FindDepthChild(_body.transform, "Hand_Right_jnt");
				if (t != null)
				{
					_weapon = ResourceManager.Load(d._prefab, t, Vector3.zero);
					Weapon w = _weapon.GetComponent<Weapon>();
					if (w != null)
					{
						w.Initialize(d);
					}
				}
			}
		}
		
		_ani = GetComponent<CharacterAnimation>();
		_ani.SetAnimator(GetComponentInChildren<Animator>());
		// The idle pose uses the shown weapon's animation index, which is the default pistol's
		// when the slot is empty.
		_ani.SetAnimation(UNIT_STATUS.IDLE, d._ani);
	}
}
