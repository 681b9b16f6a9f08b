using System.Collections.Generic;
using UnityEngine;

//========================================
// Game data rows, filled by DataManager from src/Resources/Data/*.json.
// A value that grows with level is base + step × level, both from the table.
//========================================

//--------------------------------
// 무기
//--------------------------------
public class WeaponData
{
	public string _name;                // key for strings.json (_name and _name + "_info") and saves
	public WEAPON_TYPE _type;
	public WEAPON_SPECIAL _special;

	public int _power;                  // base power, shown in the armory
	public int _powerStep;              // power per level
	public float _distance;             // range; for DASH the distance at which the dash starts
	public float _time;                 // fire interval in seconds
	public float _speed;                // bullet speed
	public int _count;                  // shots per fire, 2 or more for bursts and volleys
	public float _gap;                  // seconds between burst shots
	public float _halfTime;             // seconds between the two volleys
	public float _radius;               // area damage radius
	public float _curve;                // arc height of a lobbed shot
	public float _randomDistance;       // extra random range for untargeted shots
	public float _randomRotate;         // random spread in degrees for untargeted shots
	public float _damageTime;           // how long a poison puddle lasts
	public bool _targetOnly;            // fires only at a found target
	public int _ani;                    // animator weapon type; 10 and 12 fire on the hit event

	public long _buyCost;               // price of the first copy; 0 means not on sale
	public long _buyCostStep;           // price added per copy owned
	public long _upgradeCost;
	public long _upgradeCostStep;

	public Object _prefab;              // held model, drone or light saber
	public Object _bullet;              // bullet model, or the chain/flame/mine object
	public Object _trail;
	public Object _damageEffect;
	public AudioClip _shotSound;
	public AudioClip _damageSound;

	public int GetPower(int level)
	{
		return _power + _powerStep * level;
	}

	// count is the number of copies already owned.
	public long GetBuyCost(int count)
	{
		return _buyCost + _buyCostStep * count;
	}

	public long GetUpgradeCost(int level)
	{
		return _upgradeCost + _upgradeCostStep * level;
	}
}

//--------------------------------
// 캐릭터 (좀비): id below 200 normal, 200-299 special, 300 and up boss
//--------------------------------
public class CharacterData
{
	public int _id;
	public string _name;                // body prefab Prefab/Zombie/<_name>
	public int _round;                  // first round it appears in
	public float _size;
	public float _speed;
	public int _reward;                 // points per kill, times the level
	public int _power;
	public int _powerStep;
	public int _hp;
	public int _hpStep;
	public WeaponData _weaponData;
	public WeaponData _dieWeaponData;   // fired once on death, or null

	public int GetPower(int level)
	{
		return _power + _powerStep * level;
	}

	public int GetHP(int level)
	{
		return _hp + _hpStep * level;
	}
}

//--------------------------------
// 단계 보스 (every tenth round)
//--------------------------------
public class BossData
{
	public int[] _boss;                 // three character ids
}

//--------------------------------
// 스킬: _id is a SKILL value; level 0 means not learned
//--------------------------------
public class SkillData
{
	public int _id;
	public int _max;
	public float _value;
	public float _valueStep;
	public long _cost;
	public long _costStep;

	public float GetValue(int level)
	{
		return _value + _valueStep * level;
	}

	// Cost of going from level to level + 1.
	public long GetCost(int level)
	{
		return _cost + _costStep * level;
	}
}

//--------------------------------
// 미션
//--------------------------------
public class MissionData
{
	public int _id;
	public string _type;                // counter name in UserManager
	public string _name;                // weapon name for weapon_buy, else ""
	public int _count;
	public long _reward;                // food
}

//--------------------------------
// 상점 (food packs)
//--------------------------------
public class ShopData
{
	public string _pID;                 // store product id
	public int _cost;                   // whole dollars; shown as _cost - 1 + ".99"
	public int _value;
	public int _bonus;
}

//--------------------------------
// 보유 무기
//--------------------------------
public class InventoryData
{
	public WeaponData _weaponData;
	public int _level;
}

//--------------------------------
// Skills by id.
//--------------------------------
public class SkillDataSort : IComparer<SkillData>
{
	public int Compare(SkillData a, SkillData b)
	{
		return a._id.CompareTo(b._id);
	}
}

//--------------------------------
// Inventory by the weapon's place in the table, then by level, highest first.
//--------------------------------
public class InventoryDataSort : IComparer<InventoryData>
{
	public int Compare(InventoryData a, InventoryData b)
	{
		List<WeaponData> list = DataManager.GetWeaponList();
		int result = list.IndexOf(a._weaponData).CompareTo(list.IndexOf(b._weaponData));
		if(result != 0)
			return result;

		return b._level.CompareTo(a._level);
	}
}
