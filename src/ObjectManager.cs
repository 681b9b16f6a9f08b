/*
 * Runs one play session: it spawns and pools enemies at regen points around the player, tracks the
 * boss slots, keeps the shared HP, SP, score and speed values, moves the player and camera, and
 * answers target and area-damage queries for both teams. One instance registers itself in Awake,
 * and the static methods all go through that reference, so they can only be called after Awake has
 * run. Awake builds the pool and gathers regen points, and Start then reads skill values, fills
 * the spawn lists through InitStage and places the first wave.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ObjectManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and shared by every static method below; nothing here checks it for null.
    /// </summary>
    private static ObjectManager _instance = null;

    [SerializeField]
    private GameObject _camera;

    [SerializeField]
    private CharacterController _playerController;

    public GameObject _playerRoot;

    /// <summary>
    /// Six player units, run every frame in Update and searched as targets whenever the enemy team
    /// is the one asking.
    /// </summary>
    public Player[] _playerList = new Player[6];

    /// <summary>
    /// Fixed pool of 500 enemies made in Awake; CreateEnemy hands out inactive entries instead of
    /// instantiating at runtime.
    /// </summary>
    private Enemy[] _enemyList = new Enemy[500];

    static public Object _healEffect;
    static public Object _berserkerEffect;
    static public Object _hardSkinEffect;

    // 스테이터스
    static public GameSecurity.SInt64 _currentPoint;        // 얻은 점수

    static public GameSecurity.SFloat _currentHP;               // 현재 체력
    static public GameSecurity.SFloat _maxHP;                  // 최대 체력

    static public GameSecurity.SFloat _currentSP;               // 현재 특수 게이지
    static public GameSecurity.SFloat _maxSP;                  // 최대 특수 게이지
    static public GameSecurity.SFloat _addSP;                  // 특수 게이지 회복 증가량

    /// <summary>
    /// Filled in Start from the sniper-support skill level; SniperSupport does nothing while the
    /// flag is false.
    /// </summary>
    private bool _enableSniperSupport;
    private GameSecurity.SInt32 _sniperSupportPower;
    /// <summary>
    /// Seconds added up by SniperSupport; the 5-second period is subtracted rather than reset, so
    /// any overshoot carries into the next shot.
    /// </summary>
    private float _sniperSupportTime;
    private WeaponData	_sniperWeaponData;

    static public GameSecurity.SFloat _playerSpeed;       // 이동 스피드

    /// <summary>
    /// Three boss slots, filled by the boss generators by index and cleared by InitStage and
    /// RemoveBoss.
    /// </summary>
    private Enemy[] _boss = new Enemy[3];
    /// <summary>
    /// Per-round pools of special (ids 200-299) and boss (ids 300 and up) character data, rebuilt
    /// by InitStage.
    /// </summary>
    private List<CharacterData> _specialZombieList = new List<CharacterData>();
    private List<CharacterData> _bossZombieList = new List<CharacterData>();

    void Awake()
    {
        _instance = this;

        // Must come before Start, which passes these points to GenerateStartingEnemy.
        _regenList = _regenRoot.GetComponentsInChildren<RegenPoint>();

        ResourceManager.PreLoad("Prefab/Zombie/Businessman", 100);
        ResourceManager.PreLoad("Prefab/Zombie/Farmer", 30);
        ResourceManager.PreLoad("Prefab/Zombie/FarmersDaughter", 30);
        ResourceManager.PreLoad("Prefab/Zombie/AirportWorker", 30);
        ResourceManager.PreLoad("Prefab/Zombie/Streetman", 30);
        ResourceManager.PreLoad("Prefab/Zombie/Trucker", 30);
        ResourceManager.PreLoad("Prefab/Zombie/Soldier", 30);
        ResourceManager.PreLoad("Prefab/Zombie/Robber", 30);

        // 미리 만들어 놓고 비활성화
        for (int i = 0; i < _enemyList.Length; ++i)
        {
            // Each pooled enemy is parented under this object and deactivated at once, so
            // CreateEnemy treats it as free.
            GameObject enemyObj = GameObject.Instantiate(Resources.Load("Prefab/Enemy"), transform) as GameObject;
            _enemyList[i] = enemyObj.GetComponent<Enemy>();
            _enemyList[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < _playerList.Length; ++i)
        {
            InventoryData inventory = UserManager.GetPlayerWeaponData(i);
            // Player i gets the weapon inventory stored for slot i, so list order matches the
            // saved slot order.
            _playerList[i].Initialize(inventory);
        }
    }

    void Start()
    {
        // These effect objects sit in static fields so other code can read them without holding
        // this instance.
        _healEffect = ResourceManager.LoadObject("Prefabs/Effect/FX_Skill_Heal");
        _berserkerEffect = ResourceManager.LoadObject("Prefabs/Effect/FX_Skill_Berserker");
        _hardSkinEffect = ResourceManager.LoadObject("Prefabs/Effect/FX_Skill_Skin");

        _currentPoint = 0;

        // hp
        _maxHP = UserManager.GetSkillValue(SKILL.PLAYER_HP) + 100;
        // Both values start equal, so the session begins at full HP; a skill value of 20 gives 120
        // out of 120.
        _currentHP = _maxHP;
        // speed
        _playerSpeed = UserManager.GetSkillValue(SKILL.PLAYER_SPEED) * 0.1f + 3;

	// sp
	_maxSP = UserManager.GetSkillValue( SKILL.S_MAX ) + 10;
	// SP also starts full; maximum is the skill value plus 10, and _addSP is the skill value plus
	// 0.1.
	_currentSP = _maxSP;
	// sp recover
	_addSP = UserManager.GetSkillValue( SKILL.S_ADD ) + 0.1f;

        _sniperWeaponData = DataManager.GetWeaponData("Sniper");

	// With the skill off, power still gets a value of 1, while the false flag keeps SniperSupport
	// from firing.
	if ( UserManager.GetSkillLevel( SKILL.SNIPER_SUPPORT ) > 0 ) {
	    _enableSniperSupport = true;
	    _sniperSupportPower = (int)UserManager.GetSkillValue( SKILL.SNIPER_SUPPORT );
	} else {
	    _enableSniperSupport = false;
	    _sniperSupportPower = 1;
	}

        // 시야각
        Camera[] cameras = _camera.GetComponentsInChildren<Camera>();
        for (int i = 0; i < cameras.Length; ++i)
        {
            // Each camera under the rig gets the same widened view; a VIEW skill value of 25 gives
            // 60 + 10 = 70 degrees.
            cameras[i].fieldOfView = 60 + UserManager.GetSkillValue(SKILL.VIEW) * 0.4f;
        }

        // Must come before any special or boss spawn, because those pick from the lists this
        // fills.
        InitStage();

        // 시작 몬스터 생성
        GenerateStartingEnemy(_instance._playerController.transform.position, 15, 70, 20);

    }

    /// <summary>
    /// Needs to be called once per frame, since it adds Time.deltaTime; it fires one sniper shot
    /// every 5 seconds at the closest living enemy within 20 units of the player root.
    /// </summary>
    static public void SniperSupport()
    {
	if ( _instance._enableSniperSupport == false ) {
	    return;
	}

	_instance._sniperSupportTime += Time.deltaTime;
	if ( _instance._sniperSupportTime >= 5.0f ) {
		_instance._sniperSupportTime -= 5.0f;
		// 자동으로 저격지원
		Unit unit = FindTarget( TEAM.PLAYER, _instance._playerRoot.transform.position, 20 );
		if ( unit != null ) {
			if (_instance._sniperWeaponData._shotSound != null) {
				SoundManager.PlayEffect(_instance._sniperWeaponData._shotSound);
			}

			// The bullet spawns offset above and beside the target, then flies toward it, so the
			// shot seems to come from a distant sniper.
			Vector3	pos	= unit.transform.position + new Vector3(10,20,5);
			GameObject obj = ResourceManager.Load( "Prefab/Bullet", null, pos );
			Bullet	bullet	= obj.GetComponent<Bullet>();

	                bullet.Initialize( TEAM.PLAYER, unit, Vector3.zero, _instance._sniperSupportPower, _instance._sniperWeaponData );
		}
	}
    }

    void Update()
    {
        // Drives every player unit every frame; Play is called even for units that may be dead.
        for (int i = 0; i < _playerList.Length; ++i)
        {
            _playerList[i].Play();
        }

    }

    /// <summary>
    /// Rebuilds the special and boss candidate lists for the current real round and empties all
    /// boss slots. A character is used only if its _round is not above the round and its id is at
    /// least 200.
    /// </summary>
    static public void InitStage()
    {
        Dictionary<int, CharacterData> characterDic = DataManager.GetCharacterDic();

        _instance._specialZombieList.Clear();
        _instance._bossZombieList.Clear();
        foreach (CharacterData characterData in characterDic.Values)
        {
            // Characters unlocked in later rounds are skipped, so the pools grow as the rounds go
            // up.
            if (characterData._round > PlayScene.GetRealRound())
                continue;

            if (characterData._id < 200)
                continue;

            // 특수 몬스터
            if (characterData._id < 300)
                _instance._specialZombieList.Add(characterData);
            else // 보스 몬스터
                _instance._bossZombieList.Add(characterData);
        }

        // Slots are only nulled here; any enemy they pointed to stays active in the pool.
        for (int i = 0; i < _instance._boss.Length; ++i)
            _instance._boss[i] = null;
    }

    static public Vector3 GetPlayerCenterPosition()
    {
        return _instance._playerController.transform.position;
    }

    /// <summary>
    /// Spawns up to count normal enemies at distinct regen points whose distance from center lies
    /// between min and max. Start uses 15 to 70 and 20 enemies.
    /// </summary>
    static public void GenerateStartingEnemy(Vector3 center, float min, float max, int count)
    {
        List<RegenPoint> tempRegenPointList = new List<RegenPoint>();

        // Squared so the check can use sqrMagnitude without a square root; 15 and 70 become 225
        // and 4900.
        min *= min;
        max *= max;

        for (int i = 0; i < _instance._regenList.Length; ++i)
        {
            RegenPoint point = _instance._regenList[i];
            if (point == null)
            {
                continue;
            }

            Vector3 tempVec = point.transform.position - center;
            float distance = tempVec.sqrMagnitude;
            if (distance < min)
                continue;

            if (distance > max)
                continue;

            tempRegenPointList.Add(point);
        }

        for (int i = 0; i < count; ++i)
        {
            if (tempRegenPointList.Count == 0)
                break;

            // Picked points are removed below, so no point gets two enemies; if fewer points
            // qualify than count, the loop ends early.
            RegenPoint point = tempRegenPointList[Random.Range(0, tempRegenPointList.Count)];
            if (point == null)
            {
                continue;
            }

            GenerateNormalEnemy(point.transform.position);
            tempRegenPointList.Remove(point);
        }
    }

    static int _currentIndex;

    public GameObject _regenRoot;
    public RegenPoint[] _regenList;

    private Vector3 _pointOriginPos = new Vector3(0, 0, 0);
    List<RegenPoint> _randomRegenlist = new List<RegenPoint>();
    /// <summary>
    /// Returns a random regen point 60 to about 70.7 units from the player, or null if none lies in
    /// that band. The candidate list is cached and rebuilt only when it is empty or the player has
    /// moved at least 10 units (100 squared) from where it was last built.
    /// </summary>
    static public RegenPoint GetRandomRegenPoint()
    {
        // 새로운 좌표를 계산합니다.
        if (_instance._randomRegenlist.Count == 0 ||
            (_instance._pointOriginPos - _instance._playerController.transform.position).sqrMagnitude >= 100)
        {
            _instance._randomRegenlist.Clear();
            Vector3 center = _instance._playerController.transform.position;
            _instance._pointOriginPos = center;

            for (int i = 0; i < _instance._regenList.Length; ++i)
            {
                RegenPoint point = _instance._regenList[i];
                if (point == null)
                {
                    continue;
                }

                Vector3 tempVec = point.transform.position - center;
                float distance = tempVec.sqrMagnitude;
                // 3600 and 5000 are squared distances, that is 60 units and about 70.7 units.
                if (distance < 3600)
                    continue;

                if (distance > 5000)
                    continue;

                _instance._randomRegenlist.Add(point);
            }
        }

        // An empty band leaves the cache empty, so the next call scans all points again.
        if (_instance._randomRegenlist.Count == 0)
        {
            return null;
        }

        return _instance._randomRegenlist[Random.Range(0, _instance._randomRegenlist.Count)];
    }

    // 일반
    static public void GenerateNormalEnemy()
    {
        RegenPoint point = GetRandomRegenPoint();
        if (point == null)
        {
            return;
        }

        GenerateNormalEnemy(point.transform.position);
    }

    /// <summary>
    /// Takes a pooled enemy and places it at pos; if the pool is full nothing spawns.
    /// </summary>
    static public void GenerateNormalEnemy(Vector3 pos)
    {
        Enemy enemy = CreateEnemy();
        if (enemy == null)
        {
            return;
        }

        int rand = Random.Range(0, 5);

	rand = 101;

        // The final argument false marks the enemy as a normal unit, and the round passed in is
        // the current real round.
        enemy.Initialize(rand, PlayScene.GetRealRound(), false);

        // 리젠 위치 셋팅
        enemy.SetRandomStartingPosition(pos);

    }


    /// <summary>
    /// Spawns count copies of one randomly chosen special type, all at a single regen point. It
    /// relies on InitStage having filled the special list.
    /// </summary>
    static public void GenerateSpecial(int count)
    {
        RegenPoint point = GetRandomRegenPoint();
        if (point == null)
        {
            return;
        }

        CharacterData rand = _instance._specialZombieList[Random.Range(0, _instance._specialZombieList.Count)];
        if (rand == null)
        { 
            return;
        }


        for (int i = 0; i < count; ++i)
        {
            Enemy enemy = CreateEnemy();
            // Stops at the first full-pool result, so fewer than count may appear.
            if (enemy == null)
                return;

            enemy.Initialize(rand._id, PlayScene.GetRealRound(), false);

            // 리젠 위치 셋팅
            enemy.SetRandomStartingPosition(point.transform.position);
        }
    }

    // 패턴
    static public void GeneratePattern(int count)
    {
        // The int overload of Random.Range excludes its upper bound, so only the two cases below
        // can occur.
        int rand = Random.Range(0, 2);
        switch (rand)
        {
            // 한방향에서 리젠
            case 0:
                // Every enemy in this wave uses the same point, so the whole group comes from one
                // direction.
                RegenPoint point = GetRandomRegenPoint();
                if (point == null)
                {
                    return;
                }

                for (int i = 0; i < count; ++i)
                {
                    GenerateNormalEnemy(point.transform.position);
                }
                break;

            // 모든 방향에서 리젠
            case 1:
                for (int i = 0; i < count; ++i)
                {
                    // Asks for a fresh point for each enemy; the choice comes from the cached band
                    // list, so the same point can come up more than once.
                    point = GetRandomRegenPoint();
                    if (point == null)
                    {
                        return;
                    }

                    GenerateNormalEnemy(point.transform.position);
                }
                break;
        }
    }

    /// <summary>
    /// Coroutine that spawns count normal enemies at pos, gapTime seconds apart, and stops early
    /// once player HP reaches 0.
    /// </summary>
    private IEnumerator CreateEnemyTimer(Vector3 pos, int count, float gapTime)
    {
        for ( int i = 0; i < count; ++i )
        {
            GenerateNormalEnemy(pos);
            if (GetCurrentHP() <= 0)
                break;
            yield return new WaitForSeconds(gapTime);
        }
    }

    // 보스
    static public void GenerateRandomBoss(int count)
    {
        // Enemy i goes into boss slot i, so count maps onto slot indices 0, 1, 2.
        for (int i = 0; i < count; ++i)
        { 
            Enemy enemy = CreateEnemy();
            if (enemy == null)
                break;

            CharacterData rand = _instance._bossZombieList[Random.Range(0, _instance._bossZombieList.Count)];
            if (rand == null)
                continue;

            RegenPoint point = GetRandomRegenPoint();
            if (point == null)
            {
                continue;
            }

            // 몬스터 파라매터 셋팅
            enemy.Initialize(rand._id, PlayScene.GetRealRound(), true);

            // 리젠 위치 셋팅
            enemy.SetRandomStartingPosition(point.transform.position);

            _instance._boss[i] = enemy;
        }
    }

    /// <summary>
    /// Fills each boss slot with the character listed for that slot in the boss data for step;
    /// slots whose character or regen point cannot be found keep their old value.
    /// </summary>
    static public void GenerateStepBoss(int step)
    {
        // 보스 가져와서
        BossData bossData = DataManager.GetBossData(step);

        // 없으면 리턴
        if (bossData == null)
            return;

        // bossData._boss needs an id for each boss slot.
        for (int i = 0; i < _instance._boss.Length; ++i)
        { 
            Enemy enemy = CreateEnemy();
            if (enemy == null)
                break;

            CharacterData rand = DataManager.GetCharacterData(bossData._boss[i]);
            if (rand == null)
                continue;

            // 리젠 제한
            RegenPoint point = GetRandomRegenPoint();
            if (point == null)
            {
                continue;
            }

            // 몬스터 파라매터 셋팅
            enemy.Initialize(rand._id, PlayScene.GetRealRound(), true);

            // 리젠 위치 셋팅
            enemy.SetRandomStartingPosition(point.transform.position);

            _instance._boss[i] = enemy;
        }
    }

    /// <summary>
    /// Clears only the first slot that holds e; called with an enemy not in any slot, it changes
    /// nothing.
    /// </summary>
    static public void RemoveBoss(Enemy e)
    {
        for (int i = 0; i < _instance._boss.Length; ++i )
        {
            if (e == _instance._boss[i])
            {
                _instance._boss[i] = null;
                return;
            }
        }
    }

    static public Enemy GetBoss(int i)
    {
        return _instance._boss[i];
    }

    /// <summary>
    /// Vector from player to boss, not normalised; the slot must hold a boss, so check with
    /// CheckBoss first.
    /// </summary>
    static public Vector3 GetBossDirection(int i)
    {
        // 보스
        return _instance._boss[i].transform.position - _instance._playerController.transform.position;
    }

    /// <summary>
    /// A slot counts as a live boss only if it is set, its object is active and IsLive holds.
    /// </summary>
    static public bool CheckBoss(int i)
    {
        if (_instance._boss[i] == null)
            return false;

        if (_instance._boss[i].gameObject.activeInHierarchy == false)
            return false;

        if (_instance._boss[i].IsLive() == false)
            return false;

        return true;
    }

    /// <summary>
    /// Returns false as soon as one slot holds an active living boss, so it also returns true when
    /// every slot is empty.
    /// </summary>
    static public bool CheckBossDied()
    {
        for (int i = 0; i < _instance._boss.Length; ++i)
        {
            if (_instance._boss[i] == null)
                continue;

            if (_instance._boss[i].gameObject.activeInHierarchy == false)
                continue;

            if (_instance._boss[i].IsLive())
                return false;
        }

        return true;
    }

    /// <summary>
    /// A move vector shorter than 0.1 (squared 0.01) puts every player in SHOT_READY, and anything
    /// longer puts them in SHOT_MOVE, and then the controller and camera move.
    /// </summary>
    static public void Move(Vector3 d)
    {
        // 공격 상태 변경	
        if (d.sqrMagnitude < 0.01f)
        {
            for (int i = 0; i < _instance._playerList.Length; ++i)
            {
                _instance._playerList[i].SetStatus(UNIT_STATUS.SHOT_READY);
            }
        }
        else
        {
            for (int i = 0; i < _instance._playerList.Length; ++i)
            {
                _instance._playerList[i].SetStatus(UNIT_STATUS.SHOT_MOVE);
            }
        }

        // SimpleMove takes a speed and applies gravity itself; with speed 3.5, input (1,0,0) moves
        // at 3.5 units per second.
        _instance._playerController.SimpleMove(d * _playerSpeed);
        // The camera rig is snapped to the controller every move, so it follows the player with no
        // offset or smoothing.
        _instance._camera.transform.position = _instance._playerController.transform.position;
    }

    static public GameObject GetPlayerRoot()
    {
        return _instance._playerRoot;
    }

    static public Unit GetPlayer(int index)
    {
        return _instance._playerList[index];
    }

    static public float GetHPRate()
    {
        return _currentHP / _maxHP;
    }

    /// <summary>
    /// Clamps hp into 0..max before storing; any value at or below 0 ends the game through
    /// PlayScene._gameover.
    /// </summary>
    static public void SetCurrentHP(float hp)
    {
        if (hp < 0)
        {
            hp = 0.0f;
        }
        else if (hp > _maxHP)
        {
            // With 80 of 100 HP, HealHP(30) asks for 110 and stores 100.
            hp = _maxHP;
        }

        _currentHP = hp;

        if (hp == 0)
        {
            PlayScene._gameover = true;
        }
    }

    static public float GetCurrentHP()
    {
        return _currentHP;
    }

    static public float GetMaxHP()
    {
        return _maxHP;
    }

    static public void HealHP(float hp)
    {
        SetCurrentHP(_currentHP + hp);
    }

    static public float GetSPRate()
    {
        return _currentSP / _maxSP;
    }

    /// <summary>
    /// Same clamp as HP, but running out of SP has no further effect.
    /// </summary>
    static public void SetCurrentSP(float sp)
    {
        if (sp < 0)
        {
            sp = 0;
        }
        else if (sp > _maxSP)
        {
            sp = _maxSP;
        }

        _currentSP = sp;
    }

    static public float GetCurrentSP()
    {
        return _currentSP;
    }

    static public float GetMaxSP()
    {
        return _maxSP;
    }

    static public void HealSP(float sp)
    {
        SetCurrentSP(_currentSP + sp);
    }

    static public int GetPoint()
    {
        return (int)_currentPoint;
    }

    /// <summary>
    /// Points are ignored once the mode is CLEAR, END or RESULT, so the score is frozen on the end
    /// screens.
    /// </summary>
    static public void AddPoint(int p)
    {
        switch (PlayScene._mode)
        {
            case PLAY_MODE.CLEAR:
            case PLAY_MODE.END:
            case PLAY_MODE.RESULT:
                break;
            default:
                _currentPoint += p;
                break;
        }
    }

    static public void SetPoint(int p)
    {
        _currentPoint = p;
    }

    /// <summary>
    /// Round-robin search of the pool starting after the last slot handed out; the first inactive
    /// enemy is activated and returned. All 500 slots are checked once before null is returned.
    /// </summary>
    static public Enemy CreateEnemy()
    {
        for (int i = 0; i < _instance._enemyList.Length; ++i)
        {
            // The static index persists across calls, so new spawns take the next free slot
            // instead of always starting at slot 0.
            ++_currentIndex;
            if (_currentIndex >= _instance._enemyList.Length)
            {
                _currentIndex = 0;
            }

            Enemy enemy = _instance._enemyList[_currentIndex];
            if (enemy.gameObject.activeInHierarchy == false)
            {
                enemy.gameObject.SetActive(true);
                return enemy;
            }
        }

        Debug.Log("Error : Enemy is full");
        return null;
    }

    // 적 갯수 
    static public int GetEnemyCount()
    {
        // Counts only pooled enemies that are both active and alive, so dying enemies still shown
        // on screen are not counted.
        int count = 0;
        for (int i = 0; i < _instance._enemyList.Length; ++i)
        {
            Unit unit = _instance._enemyList[i];
            if (unit == null)
            {
                continue;
            }

            if (unit.gameObject.activeInHierarchy == false)
            {
                continue;
            }
            if (unit.IsLive() == false)
                continue;


            ++count;
        }

        return count;
    }

    /// <summary>
    /// For PLAYER every player unit gets the status, whether alive or not; any other team changes
    /// only active living enemies.
    /// </summary>
    static public void ChangeAllUnitStatus(TEAM team, UNIT_STATUS s)
    {
        switch (team)
        {
            case TEAM.PLAYER:
                for (int i = 0; i < _instance._playerList.Length; ++i)
                {
                    _instance._playerList[i].SetStatus(s);
                }
                break;

            default:
                for (int i = 0; i < _instance._enemyList.Length; ++i)
                {
                    Unit unit = _instance._enemyList[i];
                    if (unit == null)
                    {
                        continue;
                    }

                    if (unit.gameObject.activeInHierarchy == false)
                    {
                        continue;
                    }

                    if (unit.IsLive() == false)
                    {
                        continue;
                    }

                    unit.SetStatus(s);
                }
                break;
        }
    }

    /// <summary>
    /// Nearest living unit of the opposing team by plain squared distance, with no range limit;
    /// null if none qualifies.
    /// </summary>
    static public Unit FindNearTarget(TEAM parentTeam, Vector3 pos)
    {
        Unit[] targetList;
        if (parentTeam == TEAM.PLAYER)
            targetList = _instance._enemyList;
        else
            targetList = _instance._playerList;

        float minDistance = -1;
        Unit minUnit = null;
        for (int i = 0; i < targetList.Length; ++i)
        {
            Unit targetUnit = targetList[i];
            if (targetUnit == null)
                continue;

            if (targetUnit.gameObject.activeInHierarchy == false)
                continue;

            if (targetUnit.IsLive() == false)
                continue;

            float distance = (targetUnit.transform.position - pos).sqrMagnitude;

            // minUnit == null handles the first candidate, since -1 would otherwise win every
            // comparison.
            if (minUnit == null || minDistance > distance)
            {
                minUnit = targetUnit;
                minDistance = distance;
            }
        }

        return minUnit;
    }

    /// <summary>
    /// Nearest opposing unit whose IsLive equals live, checked against radius after its size is
    /// taken off. Passing live = false finds active units that are already dead.
    /// </summary>
    static public Unit FindTarget(TEAM parentTeam, Vector3 pos, float radius, bool live = true )
    {
        Unit[] targetList;
        if (parentTeam == TEAM.PLAYER)
            targetList = _instance._enemyList;
        else
            targetList = _instance._playerList;

        float unitRadius;
        float minDistance = -1;
        Unit minUnit = null;
        for (int i = 0; i < targetList.Length; ++i)
        {
            Unit targetUnit = targetList[i];
            if (targetUnit == null)
                continue;

            if (targetUnit.gameObject.activeInHierarchy == false)
                continue;

            if (targetUnit.IsLive() != live)
                continue;

            unitRadius = targetUnit.GetSizeRadius();
            // Squared centre distance minus squared size radius: a unit 5 away with radius 3 gives
            // 25 - 9 = 16, read below as 4.
            float distance = (targetUnit.transform.position - pos).sqrMagnitude - (unitRadius * unitRadius);

            if (minUnit == null || minDistance > distance)
            {
                minUnit = targetUnit;
                minDistance = distance;
            }
        }

        // With no candidate minDistance stays -1, its square root is NaN, the test is false and
        // null minUnit is returned. A unit whose size overlaps pos also gives a negative value and
        // is returned.
        if (Mathf.Sqrt(minDistance) > radius)
        {
            return null;
        }

        return minUnit;
    }

    /// <summary>
    /// Same search limited to a cone: units more than angle degrees off direction are skipped, so
    /// angle is the half-width of the cone.
    /// </summary>
    static public Unit FindTarget(TEAM parentTeam, Vector3 pos, Vector3 direction, float angle, float radius)
    {
        Unit[] targetList;
        if (parentTeam == TEAM.PLAYER)
            targetList = _instance._enemyList;
        else
            targetList = _instance._playerList;

        float unitRadius;
        float minDistance = -1;
        Unit minUnit = null;
        for (int i = 0; i < targetList.Length; ++i)
        {
            Unit targetUnit = targetList[i];
            if (targetUnit == null)
                continue;

            if (targetUnit.gameObject.activeInHierarchy == false)
                continue;

            if (targetUnit.IsLive() == false)
                continue;

            Vector3 targetVector = (targetUnit.transform.position - pos);

            // Vector3.Angle works in full 3D and returns 0 to 180 degrees, so height differences
            // also widen the angle.
            float fAngle = Vector3.Angle(direction, targetVector);
            if (fAngle > angle)
                continue;

            unitRadius = targetUnit.GetSizeRadius();
            float distance = targetVector.sqrMagnitude - (unitRadius * unitRadius);

            if (minUnit == null || minDistance > distance)
            {
                minUnit = targetUnit;
                minDistance = distance;
            }
        }

        if (Mathf.Sqrt(minDistance) > radius)
        {
            return null;
        }

        return minUnit;
    }

    /// <summary>
    /// Like the radius search, but skips units already in ignoreList, so repeated calls can walk on
    /// to fresh targets.
    /// </summary>
    static public Unit FindTarget(TEAM parentTeam, Vector3 pos, float radius, List<Unit> ignoreList )
    {
        Unit[] targetList;
        if (parentTeam == TEAM.PLAYER)
            targetList = _instance._enemyList;
        else
            targetList = _instance._playerList;

        float unitRadius;
        float minDistance = -1;
        Unit minUnit = null;
        for (int i = 0; i < targetList.Length; ++i)
        {
            Unit targetUnit = targetList[i];
            if (targetUnit == null)
                continue;

            if (targetUnit.gameObject.activeInHierarchy == false)
                continue;


            if (targetUnit.IsLive() == false)
                continue;

            if (ignoreList.Contains(targetUnit) == true)
                continue;

	    unitRadius = targetUnit.GetSizeRadius();
            float distance = (targetUnit.transform.position - pos).sqrMagnitude - (unitRadius * unitRadius);

            if (minUnit == null || minDistance > distance)
            {
                minUnit = targetUnit;
                minDistance = distance;
            }
        }

        if (Mathf.Sqrt(minDistance) > radius)
        {
            return null;
        }

        return minUnit;
    }

    /// <summary>
    /// Applies damage to opposing units whose flat distance, minus their size, falls within radius.
    /// An enemy-team blast hurts at most the first player found in list order.
    /// </summary>
    static public void DamageToRadius(Vector3 pos, float radius, float damage, TEAM parentTeam)
    {
        Unit[] targetList;
        if (parentTeam == TEAM.ENEMY)
            targetList = _instance._playerList;
        else
            targetList = _instance._enemyList;


	float unitRadius;
        // Compared against squared distance minus squared size; radius 4 and a unit of size 1 at
        // 4.1 gives 16.81 - 1 = 15.81, which is within 16.
        float damageRadius = radius * radius;
        for (int i = 0; i < targetList.Length; ++i)
        {
            Unit targetUnit = targetList[i];
            if (targetUnit == null)
                continue;

            if (targetUnit.gameObject.activeInHierarchy == false)
                continue;

            if (targetUnit.IsLive() == false)
                continue;

	    unitRadius = targetUnit.GetSizeRadius();
            Vector3 targetVector = targetUnit.transform.position - pos;
            // Height is dropped, so the blast covers a vertical cylinder instead of a sphere.
            targetVector.y = 0;

            float distance = targetVector.sqrMagnitude - (unitRadius * unitRadius);
            if (distance > damageRadius)
                continue;

            targetUnit.Damage(damage);
            // Ends the loop after one hit, so enemy area attacks never damage more than one player
            // unit.
            if ( parentTeam == TEAM.ENEMY ) {
                break;
            }
        }
    }
}
