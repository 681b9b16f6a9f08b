/*
 * Holds player progress in static fields and one persistent singleton, and saves and loads it as
 * XML through Util's file helpers. Initialize must run before the other static members, since most
 * of them dereference _instance. It finds or creates the object, then calls Load; if no save
 * exists it sets _first and calls Clear. Save writes the same elements Load reads: info
 * attributes, mounted slots, inventory, skill levels with last-used times, mission counters and
 * claimed mission ids. The cloud methods run coroutines that show loading UI and pass the
 * encrypted save file through PlatformManager. They report results with popups and OnLoadFinish.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using GameSecurity;

//========================================
// 게임의 사용자 데이터를 관리하는 매니저
//========================================
public class UserManager : MonoBehaviour
{
    /// <summary>
    /// Key passed to PlatformManager for cloud save and load; a loaded result is written to disk
    /// only when its key matches.
    /// </summary>
    private static string KEY = "com.ixlara.sixkillers.key";
    /// <summary>
    /// Local file read and written by Load, Save and the cloud handlers.
    /// </summary>
    private static string SAVE_FILE = "save_v1.dat";

    //--------------------------------
    // 싱글턴 인스턴스
    //--------------------------------
    private static UserManager _instance = null;

    /// <summary>
    /// Of these statics, only _tutorial, _review, _playCount, _normalClear, _normalClearPopup,
    /// _lastADTime, _adLevel and _maxRound pass through Save and Load; the rest exist only in
    /// memory.
    /// </summary>
    public static bool _tutorial;
    public static bool _first;
    public static bool _review;
    public static int _playCount;
    public static bool _normalClear;
    public static bool _normalClearPopup;
    public static SInt64 _lastPoint;
    public static SInt32 _normalKillCount;
    public static SInt32 _specialKillCount;
    public static SInt32 _bossKillCount;
    public static float _playTime;
    public static SInt32 _perfectKill;
    public static bool _isPerfect;
    public static SInt64 _lastADTime;
    public static SInt32 _adLevel;
    public static SInt32 _maxRound;
    /// <summary>
    /// Invoked when a cloud-load popup is dismissed: true after success, false after failure or no
    /// save found.
    /// </summary>
    public static Action<bool> OnLoadFinish;
    private SInt64 _food;

    // 스킬
    private Dictionary<SKILL, SInt32> _skillLevel = new Dictionary<SKILL, SInt32>();
    /// <summary>
    /// Last use per skill, in whole seconds from UseSkill.
    /// </summary>
    private Dictionary<SKILL, SInt64> _skillUsedTime = new Dictionary<SKILL, SInt64>();

    /// <summary>
    /// Six equip slots, matched to the "index" attribute in the save; null means empty.
    /// </summary>
    private InventoryData[] _playerWeaponData = new InventoryData[6];
    /// <summary>
    /// Holds unequipped weapons only; SetPlayerWeaponData moves entries between this list and the
    /// slots.
    /// </summary>
    private List<InventoryData> _inventoryList = new List<InventoryData>();

    // 미션
    private Dictionary<string, long> _missionRawData = new Dictionary<string, long>();
    /// <summary>
    /// Ids of missions whose reward has been claimed.
    /// </summary>
    private List<int> _missionGetList = new List<int>();

    //--------------------------------
    // 게임 플레이 시작 전에 이 함수를 
    // 호출하여 UserManager를 Load 또는 Initialize
    //--------------------------------
    public static void Initialize()
    {
        // Only the first call does anything; later calls return at once.
        if( _instance == null )
        {
            //이미 Hierarchy에 Instance가 있는지 찾아본다.
            _instance = FindObjectOfType(typeof(UserManager)) as UserManager;
            //없다면 새로 생성한다.
            if( _instance == null )
            {
                _instance = (new GameObject("UserManager",typeof(UserManager))).GetComponent<UserManager>();
            }

            // Load fails only when the file read returns null. Load has already called Clear by
            // then, and _first marks a fresh player.
            if( !Load() )
            {
                _first = true;
                Clear();
            }
        }
    }

    //--------------------------------
    private void Start()
    {
        _lastPoint = 0;
    }

    //--------------------------------
    // 씬에 영향을 받지 않게 함
    //--------------------------------
    public void Awake()
    {
        // Keeps this object across scene loads, so the data in memory outlives each scene.
        GameObject.DontDestroyOnLoad(gameObject);
    }

    //--------------------------------
    public static void Clear()
    {
        _tutorial = true;
        _review = false;
        _playCount = 0;
        _normalClear = false;
        _normalClearPopup = false;
        _lastADTime = 0;
        _adLevel = 1;
        _maxRound = 1;
        // Starting food equals the level-0 buy cost of the "SMG" weapon.
        _instance._food = DataManager.GetWeaponData("SMG").GetBuyCost(0);

        _instance._skillLevel.Clear();
        for(int i = 0; i < _instance._playerWeaponData.Length; ++i)
        {
            _instance._playerWeaponData[i] = null;
        }

        _instance._inventoryList.Clear();
    }

    //--------------------------------
    public static bool Load()
    {
        // 리셋
        Clear();

        // 파일 Read
        string xmlString = Util.ReadStringFromFile(SAVE_FILE);
        if( xmlString == null ) 
        {
            Debug.Log("load fail");
            return false;
        }

        XmlDocument doc = new XmlDocument();
        // With no resolver, no external resources are fetched while parsing.
        doc.XmlResolver = null;
        doc.LoadXml(xmlString);

        // 저장 데이터
        XmlElement root = doc["save"];

        // 정보
        XmlElement info = root["info"];
        _instance._food = Convert.ToInt64(info.GetAttribute("food"));
        // food and tut are read without a HasAttribute check, unlike the optional attributes
        // below.
        _tutorial = Convert.ToBoolean(info.GetAttribute("tut"));
        if(info.HasAttribute("review")) _review = Convert.ToBoolean(info.GetAttribute("review"));
        if(info.HasAttribute("play")) _playCount = Convert.ToInt32(info.GetAttribute("play"));
        if(info.HasAttribute("clear")) _normalClear = Convert.ToBoolean(info.GetAttribute("clear"));
        if(info.HasAttribute("clear_pop")) _normalClearPopup = Convert.ToBoolean(info.GetAttribute("clear_pop"));
        if(info.HasAttribute("ad_time")) _lastADTime = Convert.ToInt64(info.GetAttribute("ad_time"));
        if(info.HasAttribute("ad_lv")) _adLevel = Convert.ToInt32(info.GetAttribute("ad_lv"));
        if(info.HasAttribute("max_round")) _maxRound = Convert.ToInt32(info.GetAttribute("max_round"));

        // 무기 장착
        XmlElement mount = root["mount"];
        foreach(XmlElement w in mount.ChildNodes)
        {
            int index = Convert.ToInt32(w.GetAttribute("index"));
            string weaponName = w.GetAttribute("name");
            int lv = Convert.ToInt32(w.GetAttribute("lv"));

            WeaponData wd = DataManager.GetWeaponData(weaponName);
            if(wd != null)
            {
                InventoryData inven = new InventoryData();
                inven._weaponData = wd;
                inven._level = lv;

                // An unknown weapon name leaves that slot empty.
                _instance._playerWeaponData[index] = inven;
            }
            else
            {
                _instance._playerWeaponData[index] = null;
            }
        }

        // 인벤토리 무기 리스트
        XmlElement wlist = root["inven_list"];

        _instance._inventoryList.Clear();

        foreach(XmlElement w in wlist.ChildNodes)
        {
            string weaponName = w.GetAttribute("name");
            int lv = Convert.ToInt32(w.GetAttribute("lv"));
            // A level below 1 is raised to 1; empty names and unknown weapons are skipped.
            if( lv <= 0 ) { lv = 1; }

            if(weaponName.Length == 0) continue;

            WeaponData wd = DataManager.GetWeaponData(weaponName);

            if(wd == null) continue;

            InventoryData inven = new InventoryData();
            inven._weaponData = wd;
            inven._level = lv;

            _instance._inventoryList.Add(inven);
        }

        // 스킬 리스트
        XmlElement slist = root["skill_list"];

        _instance._skillLevel.Clear();

        foreach(XmlElement s in slist.ChildNodes)
        {
            int skillID = Convert.ToInt32(s.GetAttribute("id"));
            int skillLevel = Convert.ToInt32(s.GetAttribute("lv"));
            long time = 0;

            if(s.HasAttribute("time")) time = Convert.ToInt64(s.GetAttribute("time"));
            if( skillLevel <= 0 ) { skillLevel = 1; }

            // Ids of 0 or below are skipped. A time is stored only when positive, so skills never
            // used have no entry.
            if(skillID > 0) 
            {
                _instance._skillLevel[(SKILL)skillID] = skillLevel;
                if(time > 0) _instance._skillUsedTime[(SKILL)skillID] = time;
            }
        }

        // 미션 로우 데이터 리스트
        XmlElement mlist = root["mission_raw_list"];

        _instance._missionRawData.Clear();

        // The mission lists are optional; when an element is absent its collection stays empty.
        if(mlist != null)
        {
            foreach(XmlElement m in mlist.ChildNodes)
            {
                string missionType = m.GetAttribute("type");
                int count = Convert.ToInt32(m.GetAttribute("n"));

                _instance._missionRawData[missionType] = count;
            }
        }

        // 미션 보상 리스트
        XmlElement wrlist = root["mission_clear_list"];

        _instance._missionGetList.Clear();

        if(wrlist != null)
        {
            foreach(XmlElement g in wrlist.ChildNodes)
            {
                int missionId = Convert.ToInt32(g.GetAttribute("id"));
                if(missionId > 0) _instance._missionGetList.Add(missionId);
            }
        }

        Debug.Log("load success");

        return true;
    }

    //--------------------------------
    public static void Save()
    {
        XmlDocument doc = new XmlDocument();
        XmlElement root = doc.CreateElement("save");
        doc.AppendChild(root);

        // 정보
        XmlElement info = (XmlElement)root.AppendChild(doc.CreateElement("info"));
        info.SetAttribute("food", _instance._food.ToString());
        info.SetAttribute("tut", _tutorial.ToString());
        info.SetAttribute("review", _review.ToString());
        info.SetAttribute("play", _playCount.ToString());
        info.SetAttribute("clear", _normalClear.ToString());
        info.SetAttribute("clear_pop", _normalClearPopup.ToString());
        info.SetAttribute("ad_time", _lastADTime.ToString());
        info.SetAttribute("ad_lv", _adLevel.ToString());
        info.SetAttribute("max_round", _maxRound.ToString());

        // 장착 무기
        XmlElement mount = (XmlElement)root.AppendChild(doc.CreateElement("mount"));
        for(int i = 0; i < _instance._playerWeaponData.Length; ++i)
        {
            InventoryData data = _instance._playerWeaponData[i];
            // Empty slots are not written, so on Load they stay null after Clear.
            if(data == null) continue;

            XmlElement w = (XmlElement)mount.AppendChild(doc.CreateElement("slot"));
            w.SetAttribute("index", i.ToString());
            w.SetAttribute("name", data._weaponData._name);
            w.SetAttribute("lv", data._level.ToString());
        }

        // 인벤토리 무기 리스트
        XmlElement wlist = (XmlElement)root.AppendChild(doc.CreateElement("inven_list"));
        for(int i = 0; i < _instance._inventoryList.Count; ++i)
        {
            InventoryData data = _instance._inventoryList[i];
            if(data == null) continue;

            XmlElement w = (XmlElement)wlist.AppendChild(doc.CreateElement("item"));
            w.SetAttribute("name", data._weaponData._name);
            w.SetAttribute("lv", data._level.ToString());
        }

        // 스킬 리스트
        XmlElement slist = (XmlElement)root.AppendChild(doc.CreateElement("skill_list"));
        foreach(SKILL s in _instance._skillLevel.Keys)
        {
            int lv = _instance._skillLevel[s];
            // Level 0 skills are left out. A skill with no use record is written with time 0,
            // which Load ignores.
            if(lv <= 0) continue;
            XmlElement ss = (XmlElement)slist.AppendChild(doc.CreateElement("skill"));
            ss.SetAttribute("id", ((int)s).ToString());
            ss.SetAttribute("lv", lv.ToString());
            long time = 0;
            if(_instance._skillUsedTime.ContainsKey(s)) time = _instance._skillUsedTime[s];
            ss.SetAttribute("time", time.ToString());
        }

        // 미션 로우 데이터 리스트
        XmlElement mlist = (XmlElement)root.AppendChild(doc.CreateElement("mission_raw_list"));
        foreach(string t in _instance._missionRawData.Keys)
        {
            int count = (int)_instance._missionRawData[t];
            // Counters of zero or less are left out.
            if(count <= 0) continue;
            XmlElement m = (XmlElement)mlist.AppendChild(doc.CreateElement("raw"));
            m.SetAttribute("type", t);
            m.SetAttribute("n", count.ToString());
        }

        // 미션 보상 리스트
        XmlElement wrlist = (XmlElement)root.AppendChild(doc.CreateElement("mission_clear_list"));
        for(int i = 0; i < _instance._missionGetList.Count; ++i)
        {
            int id = _instance._missionGetList[i];
            if(id <= 0) continue;

            XmlElement w = (XmlElement)wrlist.AppendChild(doc.CreateElement("clear"));
            w.SetAttribute("id", id.ToString());
        }

        // 파일 Write
        Util.WriteStringToFile(doc.OuterXml, SAVE_FILE);
    }

    //--------------------------------
    // 빵 개수
    //--------------------------------
    public static void SetFood(int v)
    {
        _instance._food = v;
    }

    //--------------------------------
    public static long GetFood()
    {
        return _instance._food;
    }

    //--------------------------------
    public static bool UseFood(long v)
    {
        // Food is deducted only when there is enough. With 100, UseFood(150) returns false and
        // leaves 100; UseFood(60) leaves 40.
        if(_instance._food >= v)
        {
            _instance._food -= v;
            return true;
        }
        return false;
    }

    //--------------------------------
    public static void AddFood(long v)
    {
        _instance._food += v;
    }

    //--------------------------------
    // 플레이어 무기
    //--------------------------------
    public static InventoryData GetPlayerWeaponData(int index)
    {
        return _instance._playerWeaponData[index];
    }
    /// <summary>
    /// Swaps a weapon into a slot: the previous one goes back to the inventory and the new one is
    /// removed from it by reference. Passing null unequips the slot.
    /// </summary>
    public static void SetPlayerWeaponData(int index, InventoryData data)
    {
        // 원래 장착중이었던 놈은 Inventory에 넣기
        if(_instance._playerWeaponData[index] != null)
        {
            InventoryData before = _instance._playerWeaponData[index];
            _instance._inventoryList.Add(before);
        }

        // 새로 갱신하는 놈은 Inventory에서 빼기
        if(data != null)
        {
            _instance._inventoryList.Remove(data);
        }

        _instance._playerWeaponData[index] = data;
    }

    //--------------------------------
    // 인벤토리
    //--------------------------------
    public static List<InventoryData> GetInventoryList()
    {
        // Returns the live list, so caller changes are what Save writes.
        return _instance._inventoryList;
    }
    public static void AddInventoryData(WeaponData w, int lv)
    {
        InventoryData d = new InventoryData();
        d._weaponData = w;
        d._level = lv;

        _instance._inventoryList.Add(d);
    }

    //--------------------------------
    // 무기 개수 (장착중인 걸 포함해서)
    //--------------------------------
    public static int GetWeaponCount(WeaponData data)
    {
        // Matches by WeaponData reference across both the slots and the inventory.
        int ret = 0;

        // 장착중인 무기 개수
        for(int i = 0; i < _instance._playerWeaponData.Length; ++i)
        {
            if(_instance._playerWeaponData[i] == null) continue;
            if(_instance._playerWeaponData[i]._weaponData != data) continue;

            ret++;
        }

        // 인벤토리중인 무기 개수
        for(int i = 0; i < _instance._inventoryList.Count; ++i)
        {
            InventoryData d = _instance._inventoryList[i];
            if(d == null) continue;
            if(d._weaponData != data) continue;

            ret++;
        }

        return ret;
    }

    //--------------------------------
    // 스킬
    //--------------------------------
    public static float GetSkillValue(SKILL s)
    {
        SkillData d = DataManager.GetSkillData((int)s);
        if(d == null) return 0;

        // A skill never upgraded has level 0, which is passed to GetValue.
        int lv = GetSkillLevel(s);

        return d.GetValue(lv);
    }

    //--------------------------------
    public static int GetSkillLevel(SKILL s)
    {
        if(_instance._skillLevel.ContainsKey(s))
        {
            return _instance._skillLevel[s];
        }
        return 0;
    }

    //--------------------------------
    public static void SetSkillLevel(SKILL s, int lv)
    {
        _instance._skillLevel[s] = lv;
    }

    //--------------------------------
    public static void UpgradeSkill(SKILL s)
    {
        // A missing entry counts from 0, so the first upgrade gives level 1.
        int lv = 0;
        if(_instance._skillLevel.ContainsKey(s))
        {
            lv = _instance._skillLevel[s];
        }

        lv++;

        _instance._skillLevel[s] = lv;
    }

    //--------------------------------
    // 스킬을 사용했을 때
    //--------------------------------
    public static void UseSkill(SKILL s)
    {
        // Dividing Ticks by 10,000,000 turns 100-nanosecond units into whole seconds of local
        // time.
        _instance._skillUsedTime[s] = DateTime.Now.Ticks / 10000000;
    }

    //--------------------------------
    // 스킬을 마지막으로 사용한 시간
    //--------------------------------
    public static long GetSkillLastUsedTime(SKILL s)
    {
        if(_instance._skillUsedTime.ContainsKey(s))
        {
            return _instance._skillUsedTime[s];
        }
        return 0;
    }

    //--------------------------------
    // 미션 완료 후 보상금을 획득
    //--------------------------------
    public static void AddMissionGetList(int id)
    {
        _instance._missionGetList.Add(id);
    }

    //--------------------------------
    public static bool IsMissionGetReward(int id)
    {
        if(_instance._missionGetList.Contains(id)) return true;
        return false;
    }

    //--------------------------------
    // 미션용 카운트
    //--------------------------------
    public static int GetMissionRawData(string type, string name)
    {
        // "weapon_buy" isn't stored in the counters; it reports how many of that weapon are owned
        // now, equipped ones included.
        if(type.Equals("weapon_buy"))
        {
            WeaponData data = DataManager.GetWeaponData(name);
            if(data != null)
            {
                return GetWeaponCount(data);
            }
            return 0;
        }

        if(!_instance._missionRawData.ContainsKey(type)) return 0;
        return (int)_instance._missionRawData[type];
    }
    /// <summary>
    /// Adds count (default 1) to the existing value, or starts the counter at count.
    /// </summary>
    public static void AddMissionRawData(string type, long count=1)
    {
        if(_instance._missionRawData.ContainsKey(type))
        {
            count += _instance._missionRawData[type];
        }

        _instance._missionRawData[type] = count;
    }
    /// <summary>
    /// Keeps the larger value: with 7 stored, 5 leaves 7 and 9 sets 9.
    /// </summary>
    public static void NewRecordMissionRawData(string type, long count)
    {
        long last = 0;
        if(_instance._missionRawData.ContainsKey(type))
        {
            last = _instance._missionRawData[type];
        }

        if(last < count) last = count;

        _instance._missionRawData[type] = last;
    }

    //--------------------------------
    // 클라우드에 저장
    //--------------------------------
    public static void SaveToCloud()
    {
        _instance.StartCoroutine(_instance.WaitForCloudSave());
    }
    public static void LoadFromCloud()
    {
        _instance.StartCoroutine(_instance.WaitForCloudLoad());
    }
    private IEnumerator WaitForCloudLoad()
    {
        PopupManager.EnableLoadingUI();

        // The request is delayed three seconds, then to the end of a frame, while the loading UI
        // shows.
        yield return new WaitForSeconds(3);
        yield return new WaitForEndOfFrame();
        // The handler is attached before the request and detaches itself when the result arrives.
        PlatformManager.LoadResult += CloudLoadResult;
        PlatformManager.Load(KEY);
    }

    private void CloudLoadResult(string key, string data, bool error, bool found)
    {
        Debug.Log("CloudLoadResult : " + (!error).ToString());
        PopupManager.DisableLoadingUI();
        PlatformManager.LoadResult -= CloudLoadResult;
        if(!error)
        {
            if(key.Equals(KEY))
            {
                // The received data goes straight to the save file. Fields in memory are not
                // reloaded here.
                Util.WriteEncryToFile(data, SAVE_FILE);
            }
            PopupManager.OKPopup(1, "cloud_load_success", LoadSuccessPopupCallback);
        }
        else
        {
            // found tells a failed load apart from having no cloud save.
            if(found)
            {
                PopupManager.OKPopup(0, "cloud_load_failure", LoadFailurePopupCallback);
            }
            else
            {
                PopupManager.OKPopup(0, "cloud_load_notfound", LoadFailurePopupCallback);
            }
        }
    }

    private IEnumerator WaitForCloudSave()
    {
        PopupManager.EnableLoadingUI();

        yield return new WaitForEndOfFrame();
        PlatformManager.SaveResult += CloudSaveResult;
        // Sends the save file's encrypted contents, the counterpart of WriteEncryToFile in the
        // load handler.
        PlatformManager.Save(KEY, Util.ReadEncryFromFile(SAVE_FILE));
    }

    private void CloudSaveResult(bool success)
    {
        Debug.Log("CloudSaveResult : " + success.ToString());
        PopupManager.DisableLoadingUI();
        PlatformManager.SaveResult -= CloudSaveResult;
        if(success)
        {
            PopupManager.OKPopup( -1 , "cloud_save_success", null );
        }
        else
        {
            PopupManager.OKPopup( -1 , "cloud_save_failure", null );
        }
    }

    private void LoadSuccessPopupCallback(int id, string buttonName)
    {
        if(OnLoadFinish != null) OnLoadFinish(true);
    }

    private void LoadFailurePopupCallback(int id, string buttonName)
    {
        if(OnLoadFinish != null) OnLoadFinish(false);
    }
}
