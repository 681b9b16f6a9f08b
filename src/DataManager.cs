/*
 * Reads six JSON tables from Resources/Data into lists and dictionaries on one persistent
 * component and serves them through static getters. Initialize must run before any getter, because
 * the getters read _instance without creating it. Load fills the weapon table first, since
 * character rows resolve their weapon names through GetWeaponData; the other tables do not depend
 * on each other. Each field goes through GetNumber, GetString or GetBool, which turn absent or
 * mistyped values into defaults, and asset paths go through LoadObject or LoadSound. The getters
 * return the stored collections themselves, so every caller shares, and can change, the loaded
 * data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

//========================================
// 게임 데이터 매니저
// Loads the tables in Resources/Data (JSON arrays of rows, read with LitJson) once and hands out
// their rows. A key missing from a row reads as 0, "" or false; a missing path loads nothing.
//========================================
public class DataManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first Initialize and read directly by every static getter; it is null until then.
	/// </summary>
	private static DataManager _instance = null;

	/// <summary>
	/// The list and the name dictionary hold the same WeaponData objects: a later row with a
	/// repeated name replaces the earlier one in the dictionary, but both stay in the list.
	/// </summary>
	private List<WeaponData> _weaponList = new List<WeaponData>();
	private Dictionary<string, WeaponData> _weaponDic = new Dictionary<string, WeaponData>();
	/// <summary>
	/// Keyed by the row's id, so a repeated id keeps only the last row.
	/// </summary>
	private Dictionary<int, CharacterData> _characterDic = new Dictionary<int, CharacterData>();
	private Dictionary<int, BossData> _bossDic = new Dictionary<int, BossData>();
	private Dictionary<int, SkillData> _skillDic = new Dictionary<int, SkillData>();
	private List<MissionData> _missionList = new List<MissionData>();
	private Dictionary<int, ShopData> _shopDic = new Dictionary<int, ShopData>();

	//--------------------------------
	// 씬에 영향을 받지 않게 함
	//--------------------------------
	public void Awake()
	{
		// Keeps the loaded tables alive across scene changes, because Load runs only once.
		DontDestroyOnLoad(gameObject);
	}

	//--------------------------------
	// Loads every table; later calls do nothing because _instance is already set.
	//--------------------------------
	public static void Initialize()
	{
		if(_instance == null)
		{
			// Reuses a DataManager already present in the scene before making a new GameObject for
			// it.
			_instance = FindObjectOfType(typeof(DataManager)) as DataManager;
			if(_instance == null)
			{
				_instance = (new GameObject("DataManager", typeof(DataManager))).GetComponent<DataManager>();
			}

			// Reached only while _instance was null, so the tables are loaded once.
			_instance.Load();
		}
	}

	//--------------------------------
	private void Load()
	{
		// 무기 (kept in table order for the armory and the inventory sort)
		JsonData table = LoadTable("weapons");
		for(int i = 0; i < table.Count; ++i)
		{
			JsonData row = table[i];
			WeaponData d = new WeaponData();
			d._name = GetString(row, "name");
			// The type text must match a WEAPON_TYPE name exactly, for example "RANGE"; Enum.Parse
			// is case sensitive here.
			d._type = (WEAPON_TYPE)Enum.Parse(typeof(WEAPON_TYPE), GetString(row, "type"));
			d._special = WEAPON_SPECIAL.NONE;
			// When special is absent or not a string, GetString returns string.Empty, so _special
			// keeps NONE; only non-empty text is parsed.
			if(GetString(row, "special").Length > 0)
			{
				d._special = (WEAPON_SPECIAL)Enum.Parse(typeof(WEAPON_SPECIAL), GetString(row, "special"));
			}
			// GetNumber returns every number as a double, so one helper fills int, long and float
			// fields; for example, "power": 12 reads 12.0 and casts back to 12.
			d._power = (int)GetNumber(row, "power");
			d._powerStep = (int)GetNumber(row, "power_step");
			d._distance = (float)GetNumber(row, "distance");
			d._time = (float)GetNumber(row, "time");
			d._speed = (float)GetNumber(row, "speed");
			d._count = (int)GetNumber(row, "count");
			d._gap = (float)GetNumber(row, "gap");
			d._halfTime = (float)GetNumber(row, "half_time");
			d._radius = (float)GetNumber(row, "radius");
			d._curve = (float)GetNumber(row, "curve");
			d._randomDistance = (float)GetNumber(row, "random_distance");
			d._randomRotate = (float)GetNumber(row, "random_rotate");
			d._damageTime = (float)GetNumber(row, "damage_time");
			d._targetOnly = GetBool(row, "target_only");
			d._ani = (int)GetNumber(row, "ani");
			d._buyCost = (long)GetNumber(row, "buy_cost");
			d._buyCostStep = (long)GetNumber(row, "buy_cost_step");
			d._upgradeCost = (long)GetNumber(row, "upgrade_cost");
			d._upgradeCostStep = (long)GetNumber(row, "upgrade_cost_step");
			// Each path is loaded once per row at startup; a row without the key stores null.
			d._prefab = LoadObject(row, "prefab");
			d._bullet = LoadObject(row, "bullet");
			d._trail = LoadObject(row, "trail");
			d._damageEffect = LoadObject(row, "damage_effect");
			d._shotSound = LoadSound(row, "shot_sound");
			d._damageSound = LoadSound(row, "damage_sound");

			_weaponList.Add(d);
			_weaponDic[d._name] = d;
		}

		// 캐릭터 (weapons are named in the row, so weapons load first)
		table = LoadTable("characters");
		for(int i = 0; i < table.Count; ++i)
		{
			JsonData row = table[i];
			CharacterData d = new CharacterData();
			d._id = (int)GetNumber(row, "id");
			d._name = GetString(row, "name");
			d._round = (int)GetNumber(row, "round");
			d._size = (float)GetNumber(row, "size");
			d._speed = (float)GetNumber(row, "speed");
			d._reward = (int)GetNumber(row, "reward");
			d._power = (int)GetNumber(row, "power");
			d._powerStep = (int)GetNumber(row, "power_step");
			d._hp = (int)GetNumber(row, "hp");
			d._hpStep = (int)GetNumber(row, "hp_step");
			// Looked up in the weapon dictionary filled above; a name with no matching weapon
			// stores null.
			d._weaponData = GetWeaponData(GetString(row, "weapon"));
			d._dieWeaponData = GetWeaponData(GetString(row, "die_weapon"));

			_characterDic[d._id] = d;
		}

		// 단계 보스
		table = LoadTable("bosses");
		for(int i = 0; i < table.Count; ++i)
		{
			JsonData row = table[i];
			// Read with the indexer instead of GetValue, so every boss row needs a boss array;
			// each element is cast straight to int.
			JsonData ids = row["boss"];
			BossData d = new BossData();
			d._boss = new int[ids.Count];
			for(int j = 0; j < ids.Count; ++j)
			{
				d._boss[j] = (int)ids[j];
			}

			// Keyed by step, the value GetBossData looks up; a row without step lands at 0.
			_bossDic[(int)GetNumber(row, "step")] = d;
		}

		// 스킬
		table = LoadTable("skills");
		for(int i = 0; i < table.Count; ++i)
		{
			JsonData row = table[i];
			SkillData d = new SkillData();
			d._id = (int)GetNumber(row, "id");
			d._max = (int)GetNumber(row, "max");
			d._value = (float)GetNumber(row, "value");
			d._valueStep = (float)GetNumber(row, "value_step");
			d._cost = (long)GetNumber(row, "cost");
			d._costStep = (long)GetNumber(row, "cost_step");

			_skillDic[d._id] = d;
		}

		// 미션
		table = LoadTable("missions");
		for(int i = 0; i < table.Count; ++i)
		{
			JsonData row = table[i];
			MissionData d = new MissionData();
			d._id = (int)GetNumber(row, "id");
			d._type = GetString(row, "type");
			d._name = GetString(row, "name");
			d._count = (int)GetNumber(row, "count");
			d._reward = (long)GetNumber(row, "reward");

			_missionList.Add(d);
		}

		// 상점
		table = LoadTable("shop");
		for(int i = 0; i < table.Count; ++i)
		{
			JsonData row = table[i];
			ShopData d = new ShopData();
			d._pID = GetString(row, "pid");
			d._cost = (int)GetNumber(row, "cost");
			d._value = (int)GetNumber(row, "value");
			d._bonus = (int)GetNumber(row, "bonus");

			// Keyed by the row's index field, not by its position in the file.
			_shopDic[(int)GetNumber(row, "index")] = d;
		}
	}

	//--------------------------------
	// Table reading
	//--------------------------------
	private static JsonData LoadTable(string name)
	{
		TextAsset asset = Resources.Load<TextAsset>("Data/" + name);
		// The asset's text must be a JSON array, because Load reaches the rows by position.
		return JsonMapper.ToObject(asset.text);
	}

	private static JsonData GetValue(JsonData row, string key)
	{
		// A missing key gives null, which the typed readers below turn into their default.
		if(!row.ContainsKey(key))
			return null;

		return row[key];
	}

	private static double GetNumber(JsonData row, string key)
	{
		JsonData v = GetValue(row, key);
		if(v == null) return 0;
		// Tries int, then long, then double; anything else, such as a quoted "5" or a bool, reads
		// 0. A number too large for int, for example 3000000000, is held as long and comes back
		// whole.
		if(v.IsInt) return (int)v;
		if(v.IsLong) return (long)v;
		if(v.IsDouble) return (double)v;
		return 0;
	}

	private static string GetString(JsonData row, string key)
	{
		JsonData v = GetValue(row, key);
		// A value of another JSON type, for example a number, reads as empty rather than as its
		// text.
		if(v == null || !v.IsString) return string.Empty;
		return (string)v;
	}

	private static bool GetBool(JsonData row, string key)
	{
		JsonData v = GetValue(row, key);
		if(v == null || !v.IsBoolean) return false;
		return (bool)v;
	}

	private static UnityEngine.Object LoadObject(JsonData row, string key)
	{
		string path = GetString(row, key);
		if(path.Length == 0) return null;
		return Resources.Load(path);
	}

	private static AudioClip LoadSound(JsonData row, string key)
	{
		string path = GetString(row, key);
		if(path.Length == 0) return null;
		return Resources.Load<AudioClip>(path);
	}

	//--------------------------------
	// 무기
	//--------------------------------
	public static WeaponData GetWeaponData(string name)
	{
		WeaponData d;
		// Needs Initialize to have run first; an unknown name returns null instead of throwing.
		if(_instance._weaponDic.TryGetValue(name, out d))
			return d;
		return null;
	}

	// Every weapon in table order, sold or not.
	public static List<WeaponData> GetWeaponList()
	{
		return _instance._weaponList;
	}

	//--------------------------------
	// 캐릭터
	//--------------------------------
	public static Dictionary<int, CharacterData> GetCharacterDic()
	{
		return _instance._characterDic;
	}

	public static CharacterData GetCharacterData(int id)
	{
		CharacterData d;
		if(_instance._characterDic.TryGetValue(id, out d))
			return d;
		return null;
	}

	//--------------------------------
	// 단계 보스: null past the last step
	//--------------------------------
	public static BossData GetBossData(int step)
	{
		BossData d;
		if(_instance._bossDic.TryGetValue(step, out d))
			return d;
		return null;
	}

	//--------------------------------
	// 스킬
	//--------------------------------
	public static SkillData GetSkillData(int id)
	{
		SkillData d;
		if(_instance._skillDic.TryGetValue(id, out d))
			return d;
		return null;
	}

	public static Dictionary<int, SkillData> GetSkillDic()
	{
		return _instance._skillDic;
	}

	//--------------------------------
	// 미션
	//--------------------------------
	public static List<MissionData> GetMissionList()
	{
		return _instance._missionList;
	}

	//--------------------------------
	// 상점: by index 1 to 3, or by product id
	//--------------------------------
	public static ShopData GetShopData(int index)
	{
		ShopData d;
		if(_instance._shopDic.TryGetValue(index, out d))
			return d;
		return null;
	}

	public static ShopData GetShopData(string productID)
	{
		// Scans the shop rows and returns the first one whose pid matches; no match returns null.
		foreach(ShopData d in _instance._shopDic.Values)
		{
			if(d._pID == productID)
				return d;
		}
		return null;
	}
}
