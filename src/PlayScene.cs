/*
 * Runs one game as a state machine over PLAY_MODE. READY advances the round, RUN_NORMAL spawns the
 * round's enemy quota, and RUN_BOSS spawns a boss, then moves to READY or CLEAR once it dies. END
 * and CLEAR settle rewards before showing the result or clear screen. Update drives each frame: it
 * refreshes the FPS and enemy-progress UI, freezes time while paused, calls Play for the current
 * state and applies the resulting _timeScale to Time.timeScale. The round range comes from the
 * static SetStageRound, which the lobby calls before loading; the static _gameover flag ends the
 * game.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public enum PLAY_MODE
{
	READY,
	RUN_NORMAL,
	RUN_BOSS,
	BOSS_DEAD,
	CLEAR,
	END,
	RESULT
}

public class PlayScene : MonoBehaviour
{
	/// <summary>
	/// Entries 0, 1 and 2 mark speeds 1, 2 and 4; SetSpeed leaves them untouched for any other
	/// value.
	/// </summary>
	[SerializeField] private GameObject[] 	_speedUI = new GameObject[3];

	[SerializeField] private GameObject 	_roundUI;
	[SerializeField] private GameObject 	_bossAlertUI;
	[SerializeField] private CanvasGroup 	_grayUI;
	[SerializeField] private Text 			_frameUI;
	[SerializeField] private ResultUI 		_clearUI;
	[SerializeField] private GameObject 	_pauseUI;
	[SerializeField] private ResultUI 		_resultUI;

	[SerializeField] private Button 		_skipUI;
	[SerializeField] private Image 			_enemyProcess;
	
	[SerializeField] private Text 			_round;
	[SerializeField] private GameObject		_roundMax;

	public static int 			_currentSpeed = 1;
	private float 				_timeScale = 1.0f;
	public static int 			_fps = 60;
	

	public static PLAY_MODE 	_mode;

	/// <summary>
	/// The view round counts rounds played in this game, and the real round adds _startRound. The
	/// limit is compared with the real round, and 0 means no limit.
	/// </summary>
	private static GameSecurity.SInt32 	_startRound;
	private static GameSecurity.SInt32 	_currentRound;
	private static GameSecurity.SInt32	_limitRound;
	
	/// <summary>
	/// Static accumulator that other code can add to through AddEnemyProcessTime; each time it
	/// reaches _regenTime, one spawn happens.
	/// </summary>
	private static float 		_currentEnemyProcess = 0;

	private GameSecurity.SInt32 	_currentEnemyCount;
	private GameSecurity.SInt32 	_maxEnemyCount;
	private GameSecurity.SFloat 	_regenTime;

	public static bool 			_gameover = false;

	private float 				_spHealTimer = 0;

	void Awake()
	{
		Application.targetFrameRate = 50;
		
		PlatformManager.Initialize();
		SoundManager.Initialize();
		StringManager.Initialize();
		DataManager.Initialize();
		PopupManager.Initialize();
		UserManager.Initialize();
		AdManager.Initialize();
		PurchaseManager.Initialize();
	}

	void Start()
	{
		SoundManager._listener = Camera.main.GetComponent<AudioListener>();
		
		// Static fields survive scene loads, so they are reset here for every new game.
		_gameover = false;
		_spHealTimer = 0;
		_currentEnemyProcess = 0;

		_roundUI.SetActive(false);
		_bossAlertUI.SetActive(false);
		_pauseUI.SetActive(false);
		_resultUI.gameObject.SetActive(false);
		_clearUI.gameObject.SetActive(false);

		UserManager._normalKillCount = 0;
		UserManager._specialKillCount = 0;
		UserManager._bossKillCount = 0;

		UserManager._lastPoint = 0;

		UserManager._playTime = 0;

		UserManager._isPerfect = true;
		UserManager._perfectKill = 0;

		if(GetLimitRound() > 0) _roundMax.SetActive(true);
		else _roundMax.SetActive(false);

		SetSpeed(1);
		SetMode(PLAY_MODE.READY);
		
		SoundManager.PlayBGM("Sound/bgm", true);
	}

	public void SetSpeed(int speed)
	{
		_currentSpeed = speed;
		switch(speed)
		{
		case 1:
			_speedUI[0].SetActive(true);
			_speedUI[1].SetActive(false);
			_speedUI[2].SetActive(false);
			break;
		case 2:
			_speedUI[0].SetActive(false);
			_speedUI[1].SetActive(true);
			_speedUI[2].SetActive(false);
			break;
		case 4:
			_speedUI[0].SetActive(false);
			_speedUI[1].SetActive(false);
			_speedUI[2].SetActive(true);
			break;
		}
	}

	public void Skip()
	{
		SetMode(PLAY_MODE.READY);
	}

	public static void SetStageRound(int start,int limit)
	{
		_startRound = start;
		_limitRound = limit;
		_currentRound = 0;
	}

	public static int GetViewRound()
	{
		return _currentRound;
	}

	public static int GetRealRound()
	{
		return _startRound + _currentRound;
	}

	//제한 라운드
	public static int GetLimitRound()
	{
		// Besides the clear check in Update, Start shows _roundMax only when this value is above
		// 0.
		return _limitRound;
	}

	private void SetMode(PLAY_MODE mode)
	{
		_mode = mode;
		switch(_mode)
		{
		case PLAY_MODE.READY:
			_timeScale = 1.0f;
			NextRound();
			_roundUI.SetActive(true);
			_roundUI.GetComponent<RoundUI>().Initialize(_currentRound);
			break;
		case PLAY_MODE.RUN_NORMAL:
			break;
		case PLAY_MODE.RUN_BOSS:
			_bossAlertUI.SetActive(true);
			_bossAlertUI.GetComponent<BossAlertUI>().Initialize();
			// Every tenth round gets a step boss numbered by round/10, e.g. round 20 gives step 2;
			// other rounds get one random boss.
			if(_currentRound % 10 == 0)
			{
				ObjectManager.GenerateStepBoss(_currentRound/10);
			}
			else
			{
				ObjectManager.GenerateRandomBoss(1);
			}
			break;
		case PLAY_MODE.CLEAR:
			// CLEAR leaves players idle and kills remaining enemies, while END below does the
			// reverse. Both settle rewards through CalculateUserData before their delayed screens.
			_timeScale = 1.0f;
			UserManager._normalClear = true;
			CalculateUserData();
			ObjectManager.ChangeAllUnitStatus(TEAM.PLAYER,UNIT_STATUS.IDLE);
			ObjectManager.ChangeAllUnitStatus(TEAM.ENEMY,UNIT_STATUS.DIE);
			StartCoroutine(ViewClearUI());
			break;
		case PLAY_MODE.END:
			_pauseUI.SetActive(false);
			_grayUI.gameObject.SetActive(false);
			_timeScale = 1.0f;
			CalculateUserData();
			ObjectManager.ChangeAllUnitStatus(TEAM.PLAYER,UNIT_STATUS.DIE);
			ObjectManager.ChangeAllUnitStatus(TEAM.ENEMY,UNIT_STATUS.READY);
			StartCoroutine(DieProcess());
			break;
		case PLAY_MODE.RESULT:
			_resultUI.Initialize();
			_resultUI.gameObject.SetActive(true);
			break;
		}
	}

	private void CalculateUserData()
	{
		UserManager.AddMissionRawData("play_count",1);
		UserManager.NewRecordMissionRawData("round",GetViewRound());

		// Food earned is the point total plus the FOOD_BONUS skill value taken as a percent, e.g.
		// 1000 points with a value of 15 gives 1000 + 150 = 1150.
		UserManager._lastPoint = ObjectManager.GetPoint() + (int)(ObjectManager.GetPoint() * UserManager.GetSkillValue(SKILL.FOOD_BONUS) * 0.01f);

		UserManager.AddFood(UserManager._lastPoint);
		UserManager.NewRecordMissionRawData("get_reward",UserManager._lastPoint);

		UserManager.NewRecordMissionRawData("play_time_once",(int)UserManager._playTime);
		UserManager.NewRecordMissionRawData("perfect_kill",UserManager._perfectKill);
		UserManager.AddMissionRawData("play_time_total",(int)UserManager._playTime);

		UserManager.AddMissionRawData("normal_kill",UserManager._normalKillCount);
		UserManager.AddMissionRawData("special_kill",UserManager._specialKillCount);
		UserManager.AddMissionRawData("boss_kill",UserManager._bossKillCount);

		// Records use the view round, so a hard game started at 50 records rounds counted from its
		// own start.
		if(UserManager._maxRound < GetViewRound()) UserManager._maxRound = GetViewRound();

		UserManager.Save();
	}

	private IEnumerator DieProcess()
	{
		yield return new WaitForSeconds(3.5f);

		SetMode(PLAY_MODE.RESULT);
	}

	private IEnumerator ViewClearUI()
	{
		yield return new WaitForSeconds(2.0f);
		_clearUI.Initialize();
		_clearUI.gameObject.SetActive(true);
	}

	private void TouchMove()
	{
		float movingForward = CnControls.CnInputManager.GetAxis("Vertical");
		float movingSide = CnControls.CnInputManager.GetAxis("Horizontal");
		
		ObjectManager.Move(new Vector3 (movingSide, 0, movingForward));
	}

	public static void AddEnemyProcessTime(float time)
	{
		_currentEnemyProcess += time;
	}

	private void NextRound()
	{
		// The enemy quota grows by 10 every ten rounds and the spawn interval shrinks with it.
		// Round 1 gives 20 enemies every 2.0, round 25 gives 40 every 1.0, and from round 390 on
		// the interval is clamped to 0.1.
		_currentRound++;

		_currentEnemyProcess = 0.0f;

		_currentEnemyCount = 0;
		_maxEnemyCount = ((_currentRound / 10)+2) * 10;
		_regenTime = 2.0f * (20 / (float)_maxEnemyCount);
		if(_regenTime < 0.1f) _regenTime = 0.1f;

		ObjectManager.InitStage();

		string str = StringManager.GetString("round");
		str = str.Replace("[a]",_currentRound.ToString());
		_round.text = str;

		// Skip is offered only for rounds below the best round reached before; Skip calls
		// SetMode(READY), which advances to the next round.
		if(_currentRound < UserManager._maxRound)
		{
			_skipUI.interactable = true;
		}
		else
		{
			_skipUI.interactable = false;
		}
	}

	private bool Play(bool mustTouch = true)
	{
		if(_gameover == true)
		{
			// The game ends as soon as the static _gameover flag is set. Returning false skips the
			// caller's transition check, and END never calls Play, so this runs once.
			SetMode(PLAY_MODE.END);
			return false;
		}

		if(mustTouch == true)
		{
			// With mustTouch set, time slows by the unscaled frame time while nothing is pressed,
			// down to 0.1. While pressed, it recovers four times as fast, up to 1.0. READY passes
			// false and always runs at full speed.
			if(Input.touchCount == 0  && Input.GetMouseButton(0) == false)
			{
				_timeScale -= Time.unscaledDeltaTime;
				if(_timeScale < 0.1f) _timeScale = 0.1f;
			}
			else
			{
				_timeScale += Time.unscaledDeltaTime * 4;
				if(_timeScale > 1.0f) _timeScale = 1.0f;
			}
		}
		else
		{
			_timeScale = 1.0f;
		}

		UserManager._playTime += Time.deltaTime;

		_spHealTimer += Time.deltaTime;
		if(_spHealTimer >= 1.0f)
		{
			// SP heals once per full second of scaled time; subtracting 1 instead of zeroing keeps
			// the remainder.
			_spHealTimer -= 1.0f;
			ObjectManager.HealSP(ObjectManager._addSP);
		}

		ObjectManager.SniperSupport();
		
		TouchMove();

		int enemyCount = ObjectManager.GetEnemyCount();
		// The live enemy count is clamped to 1..20, so the rate never divides by zero. For
		// example, 10 alive at speed 1 adds 2 per second, which is one spawn per second at a 2.0
		// interval. After the quota is reached, spawning goes on at a rate that ignores
		// _currentSpeed.
		if(enemyCount >= 20) enemyCount = 20;
		if(enemyCount <= 0) enemyCount = 1;
		
		if(_currentEnemyCount < _maxEnemyCount)
		{
			_currentEnemyProcess += _currentSpeed * Time.deltaTime * 20 / enemyCount;
		}
		else
		{
			_currentEnemyProcess += Time.deltaTime * 20 / enemyCount;
		}

		// A loop rather than an if lets a long frame produce several spawns. Every 20th spawn is a
		// pattern of 10 when it is below the quota minus 9, e.g. spawn 20 of a 30 quota. Spawns 5,
		// 15, 25 and so on pass GenerateSpecial a value from 1 to round/5 + 1, because
		// Random.Range excludes its upper bound for integers. All others are normal enemies.
		while( _currentEnemyProcess >= _regenTime)
		{
			_currentEnemyProcess -= _regenTime;

			_currentEnemyCount++;

			if(_currentEnemyCount % 20 == 0 && _currentEnemyCount < _maxEnemyCount - 9)
			{
				ObjectManager.GeneratePattern(10);
			}
			else if((_currentEnemyCount + 5) % 10 == 0)
			{
				ObjectManager.GenerateSpecial(Random.Range(1,_currentRound / 5 + 2));

			}
			else
			{
				ObjectManager.GenerateNormalEnemy();
			}
		}
		
		return true;
	}

	public void Back()
	{
		// Back is ignored while the end or clear sequence plays, closes the result screen when it
		// is shown, and otherwise opens the pause panel.
		if(_mode == PLAY_MODE.END || _mode == PLAY_MODE.CLEAR) return;
		if(_mode == PLAY_MODE.RESULT)
		{
			_resultUI.Close();
			return;
		}

		_pauseUI.SetActive(true);
	}

	public void Giveup()
	{
		PopupManager.OKCancelPopup(0,"ask_battle_exit",GiveupCallback);
	}

	public void Resume()
	{
		_pauseUI.SetActive(false);
	}

	public void GiveupCallback(int id,string buttonName)
	{
		if(buttonName == "ok")
		{
			SetMode(PLAY_MODE.END);
		}
	}

	private float _frameTime;
	private int _frameCount;
	void Update()
	{
		if(_frameUI.gameObject.activeInHierarchy == true)
		{
			_frameTime += Time.unscaledDeltaTime;
			++_frameCount;
			if(_frameTime >= 1)
			{
				// The label shows the last second's frame count, while _fps keeps a running
				// average, e.g. 40 frames after a prior 60 gives 50.
				_fps = (_frameCount + _fps)/2;
				_frameUI.text = _frameCount.ToString() + "FPS";
				_frameCount = 0;
				_frameTime = 0;
			}
		}

		if(_currentEnemyCount <= _maxEnemyCount)
		{
			// The bar's x scale is spawned over quota, e.g. 10 of 20 gives 0.5, and it is capped
			// at full once spawning passes the quota.
			_enemyProcess.transform.localScale = new Vector3((float)_currentEnemyCount / _maxEnemyCount,1,1);
		}
		else
		{
			_enemyProcess.transform.localScale = Vector3.one;
		}

		if(_pauseUI.activeInHierarchy)
		{
			// Zeroing _timeScale as well means that after Resume, the touch-driven modes ramp up
			// from 0, or snap to 0.1 when nothing is pressed, while READY jumps straight to 1.
			_timeScale = 0.0f;
			Time.timeScale = 0.0f;
			return;
		}

		if(Input.GetKeyUp(KeyCode.Escape))
		{
			Back();
		}

		switch(_mode)
		{
		case PLAY_MODE.READY:
			if(Play(false) && _roundUI.activeInHierarchy == false)
			{
				SetMode(PLAY_MODE.RUN_NORMAL);
			}
			break;
		case PLAY_MODE.RUN_NORMAL:
			if(Play(true) && _currentEnemyCount >= _maxEnemyCount)
			{
				SetMode(PLAY_MODE.RUN_BOSS);
			}
			break;
		case PLAY_MODE.RUN_BOSS:
			if(Play(true) && ObjectManager.CheckBossDied())
			{
				// Normal mode (start 0, limit 100) clears when the boss of real round 100 dies;
				// with limit 0, rounds continue indefinitely.
				if(_limitRound > 0 && GetRealRound() >= _limitRound)
				{
					SetMode(PLAY_MODE.CLEAR);
				}
				else
				{
					SetMode(PLAY_MODE.READY);
				}
			}
			break;
		case PLAY_MODE.END:
			break;
		}

		Time.timeScale = _timeScale;
		// The gray overlay shows whenever time runs slow, with alpha 1.1 - _timeScale, e.g. 0.1
		// gives 1.0 and 0.6 gives 0.5.
		if(_timeScale == 1.0f)
		{
			_grayUI.gameObject.SetActive(false);
		}
		else
		{
			if(_grayUI.gameObject.activeInHierarchy == false)
			{
				_grayUI.gameObject.SetActive(true);
			}
			_grayUI.alpha = 1.1f - _timeScale;
		}
	}

	public void ClearOK()
	{
		SceneManager.LoadScene("LobbyScene");
	}
}
