/*
 * Runs the lobby. Awake sets the frame rate and resolution and initialises the shared managers,
 * and Start hides the panels and shows either the tutorial or at most one follow-up popup. A
 * coroutine refreshes the mission badge every three seconds. Each frame, Update handles the back
 * key, the ad countdown, the food label and dragging of the six-slot character carousel, which
 * eases to the selected slot whenever no drag is active. The selection lives in _currentSlotIndex
 * and, reduced to 0..5, in the public static _currentPlayerIndex. The mode buttons set PlayScene's
 * round range and load it asynchronously.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class LobbyScene : MonoBehaviour
{
	[SerializeField] private GameObject 	_playerList;
	[SerializeField] private ShopUI 		_shopUI;
	[SerializeField] private WeaponUI 		_weaponUI;
	[SerializeField] private AbilityListUI 	_abilityUI;
	[SerializeField] private OptionUI 		_optionUI;
	[SerializeField] private MissionUI 		_missionUI;

	[SerializeField] private Tutorial 		_tutorial;

	[SerializeField] private GameObject 	_loadingUI;
	[SerializeField] private Text 			_loadingProgress;

	[SerializeField] private GameObject 	_modeUI;
	[SerializeField] private GameObject 	_currentLocationUI;
	[SerializeField] private Text 			_adTime;

	[SerializeField] private GameObject 	_missionButtonEnableUI;
	[SerializeField] private GameObject 	_missionButtonDisableUI;

	/// <summary>
	/// Raw slot counter that Left and Right may move below 0 or above 5; only _currentPlayerIndex
	/// is reduced into 0..5. The carousel rests at -_currentSlotIndex*60 degrees, e.g. slot 7 rests
	/// at -420, the same pose as slot 1.
	/// </summary>
	private int 		_currentSlotIndex = 0;
	public static int 	_currentPlayerIndex = 0;

	[SerializeField] private Text 		_food;
	/// <summary>
	/// Starts at -1 so the label is written on the first frame for any non-negative food amount.
	/// </summary>
	private long 						_lastFood = -1;

	void Awake()
	{
		Application.targetFrameRate = 45;
		if(Application.platform != RuntimePlatform.WindowsEditor)
		{
			Resolution currentResolution = Screen.currentResolution;
			// Off the editor, widths above 720 are scaled down to 720 with the aspect ratio kept,
			// e.g. 1440x2560 gives a rate of 0.5 and a 720x1280 full-screen mode.
			if (currentResolution.width > 720)
			{
				float widthRate = 720.0f / currentResolution.width;
				float height = currentResolution.height * widthRate;
				Screen.SetResolution(720,(int)height,true);
			}
		}

		PlatformManager.Initialize();
		SoundManager.Initialize();
		StringManager.Initialize();
		DataManager.Initialize();
		PopupManager.Initialize();
		UserManager.Initialize();

		AdManager.Initialize();

		// These panels are activated here during scene load and hidden again in Start.
		_weaponUI.gameObject.SetActive(true);
		_abilityUI.gameObject.SetActive(true);
		_missionUI.gameObject.SetActive(true);
	}

	void Start()
	{
		PopupManager.DisableLoadingUI();
		SoundManager._listener = Camera.main.GetComponent<AudioListener>();
		SoundManager.PlayBGM("Sound/lobby_bgm", true);

		SetPlayerIndex(0);

		_shopUI.gameObject.SetActive(false);
		_weaponUI.gameObject.SetActive(false);
		_abilityUI.gameObject.SetActive(false);
		_optionUI.gameObject.SetActive(false);
		_missionUI.gameObject.SetActive(false);

		_loadingUI.SetActive(false);
		_modeUI.SetActive(false);

		// The tutorial flag is consumed at once, and this path returns before the mission-badge
		// coroutine is started.
		if(UserManager._tutorial == true)
		{
			UserManager._tutorial = false;
			_tutorial.gameObject.SetActive(true);
			return;
		}
		else
		{
			_tutorial.gameObject.SetActive(false);

			// _lastPoint is the food paid out by the last finished game, so these prompts follow
			// only a game that earned something. At most one shows: the hard-mode notice once
			// after the first normal clear, else the review request once after more than five
			// plays, else a house ad.
			if(UserManager._lastPoint > 0)
			{
				if(UserManager._normalClear == true && UserManager._normalClearPopup == false)
				{
					UserManager._normalClearPopup = true;
					UserManager.Save();

					PopupManager.OKPopup(0,"hard_open",null);
				}
				else if(UserManager._review == false && UserManager._playCount > 5)
				{
					UserManager._review = true;
					UserManager.Save();

					PopupManager.OKCancelPopup(0,"ask_review",ReviewCallback);
				}
				else
				{
					AdManager.ShowHouseAD();
				}
			}
		}

		StartCoroutine(CheckNewMission());
	}

	IEnumerator CheckNewMission()
	{
		// Loops for as long as the lobby object runs coroutines. A mission counts as ready when
		// its reward has not been taken and its raw progress has reached _count; one ready mission
		// is enough to light the badge.
		while(true)
		{
			bool enable = false;

			List<MissionData> missionList = DataManager.GetMissionList();
			for(int i = 0; i < missionList.Count; i++)
			{
				MissionData data = missionList[i];
				if(data == null) continue;
				if(UserManager.IsMissionGetReward(data._id) == true) continue;
				int raw = UserManager.GetMissionRawData(data._type,data._name);
				if(raw < data._count) continue;

				enable = true;
				break;
			}

			if(enable == true)
			{
				_missionButtonDisableUI.SetActive(false);
				_missionButtonEnableUI.SetActive(true);
			}
			else
			{
				_missionButtonDisableUI.SetActive(true);
				_missionButtonEnableUI.SetActive(false);
			}
			
			yield return new WaitForSeconds(3.0f);
		}
	}

	public void ReviewCallback(int id,string buttonName)
	{
		// The positive button opens a store page; any other button does nothing.
		if(buttonName == "ok")
		{
			Application.OpenURL("market://details?id=com.example.sixkillers");
		}
	}

	void Back()
	{
		// Each press closes only the topmost item, checked in this order: an open popup, options,
		// shop, ability list, weapon shop. With none of these open, the exit prompt appears.
		if(PopupManager.Back() == true) return;

		if(_optionUI.gameObject.activeInHierarchy == true)
		{
			_optionUI.gameObject.SetActive(false);
			return;
		}

		if(_shopUI.gameObject.activeInHierarchy == true)
		{
			_shopUI.Close();
			return;
		}

		if(_abilityUI.gameObject.activeInHierarchy == true)
		{
			_abilityUI.Close();
			return;
		}

		if(_weaponUI.gameObject.activeInHierarchy == true)
		{
			_weaponUI.Close();
			return;
		}

		PopupManager.OKCancelPopup(0,"ask_exit",ExitPopupCallback);
	}

	public void ExitPopupCallback(int id,string buttonName)
	{
		if(buttonName == "ok")
		{
			// Progress is saved before the delayed quit coroutine starts.
			UserManager.Save();
			StartCoroutine(QuitGame());
		}
	}

	IEnumerator QuitGame()
	{
		yield return new WaitForSeconds(1.5f);
		yield return new WaitForEndOfFrame();
		Application.Quit();
	}

	bool _rot;
	Quaternion _originRot;
	Vector3 _screenPos;

	void Update()
	{
		if(Input.GetKeyUp(KeyCode.Escape) == true)
		{
			Back();
			return;
		}

		// Elapsed time since the last ad is compared with 600 in the units Util.GetSystemTime
		// returns. For example, 100 elapsed shows a countdown of 500, and at 600 or more the
		// "ad_view" text appears.
		long ms = Util.GetSystemTime() - UserManager._lastADTime;
		if(ms < 600)
		{
			_adTime.text = Util.TimeToStringMS(600 - ms);
		}
		else
		{
			_adTime.text = StringManager.GetString("ad_view");
		}

		if(_lastFood != UserManager.GetFood())
		{
			_lastFood = UserManager.GetFood();
			_food.text = Util.IntToCommaString(_lastFood);
		}

		// The editor reads the mouse and devices read touches. A press that starts over UI does
		// not begin a drag, and while nothing drags, the carousel slerps toward the selected slot
		// at five times the frame time.
		if(Application.platform == RuntimePlatform.WindowsEditor)
		{
			if(Input.GetMouseButtonDown(0) == true)
			{
				if(EventSystem.current.IsPointerOverGameObject() == false)
				{
					_originRot = _playerList.transform.localRotation;
				
					_rot = true;
					
					Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
					_screenPos = ray.origin;
				}
			}
			else if(Input.GetMouseButton(0) == true)
			{
				if(_rot == true)
				{
					PickScreen(Input.mousePosition);
				}
			}
			else
			{
				_rot = false;

				float value = -_currentSlotIndex * 60;
				_playerList.transform.localRotation = Quaternion.Slerp(_playerList.transform.localRotation,Quaternion.Euler(0,value,0),Time.deltaTime * 5);
			}
		}
		else
		{
			// With no finger or with two or more fingers, the drag ends and the carousel settles.
			// A single stationary finger neither drags nor settles.
			if(Input.touchCount == 1)
			{
				if(Input.GetTouch(0).phase == TouchPhase.Began)
				{
					if(EventSystem.current.currentSelectedGameObject == null)
					{
						if(EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId) == false)
						{
							_originRot = _playerList.transform.localRotation;
				
							_rot = true;
							
							Ray ray = Camera.main.ScreenPointToRay(Input.GetTouch(0).position);
							_screenPos = ray.origin;
						}
					}
				}
				else if(Input.GetTouch(0).phase == TouchPhase.Moved)
				{
					if(_rot == true)
					{
						PickScreen(Input.GetTouch(0).position);
					}
				}
			}
			else
			{
				_rot = false;

				float value = -_currentSlotIndex * 60;
				_playerList.transform.localRotation = Quaternion.Slerp(_playerList.transform.localRotation,Quaternion.Euler(0,value,0),Time.deltaTime * 5);
			}
		}
	}

	public void PickScreen(Vector3 pos)
	{
		// Only horizontal movement counts, because the current ray origin takes y and z from the
		// one saved at press time. The angle between the two positions is scaled by 280, signed by
		// direction, and applied on top of the rotation saved at press time.
		Ray ray = Camera.main.ScreenPointToRay(pos);
		Vector3 screenPos = ray.origin;
		screenPos.y = _screenPos.y; screenPos.z = _screenPos.z;
		float angle = Vector3.Angle(_screenPos,screenPos) * 280;
		if(screenPos.x < _screenPos.x)
		{
			angle = -angle;
		}

		_playerList.transform.localRotation = Quaternion.Euler(0,angle,0) * _originRot;

		Vector3 rot = _playerList.transform.localRotation.eulerAngles;

		// The yaw (0 to 360) is rounded to the nearest 60-degree slot, where slot i rests at 360 -
		// 60i. Yaw 100 gives index 4 with remainder 40, so slot 4; yaw 80 gives index 4 with
		// remainder 20, so slot 5; yaw 0 gives 6, which SetPlayerIndex wraps to 0.
		int index = 5 - ((int)rot.y / 60);
		int remainder = ((int)rot.y % 60);
		if(remainder > 30)
		{
			SetPlayerIndex(index);
		}
		else
		{
			SetPlayerIndex(index+1);
		}
	}

	public void SetPlayerIndex(int index)
	{
		_currentSlotIndex = index;
		// Negative indices are lifted by 6 before the modulo, e.g. -1 becomes 5 and 7 becomes 1.
		// The location marker then turns 180 minus 60 per player index degrees, and mounted
		// inventory cells are reset for the new player.
		while(index < 0)
		{
			index += 6;
		}
		_currentPlayerIndex = index % 6;
		InventoryListUI.ResetMountedCell();
		_currentLocationUI.transform.localRotation = Quaternion.Euler(0,0,180-_currentPlayerIndex*60);
	}

	public void Left()
	{
		// Clearing _rot keeps a press that is still held from overriding the button's slot change.
		_rot = false;
		SetPlayerIndex(_currentSlotIndex+1);
	}

	public void Right()
	{
		_rot = false;
		SetPlayerIndex(_currentSlotIndex-1);
	}

	public void Play()
	{
		// The mode chooser appears only after normal mode has been cleared; before that, normal
		// mode starts directly.
		if(UserManager._normalClear == true)
		{
			_modeUI.SetActive(true);
		}
		else
		{
			ModeNormalStart();
		}
	}

	IEnumerator PlayGame()
	{
		_loadingUI.SetActive(true);
		AsyncOperation async = SceneManager.LoadSceneAsync("PlayScene");
		
		while(async.isDone == false)
		{
			// Progress is shown as a whole percentage, e.g. 0.45 becomes "45%".
			_loadingProgress.text = ((int)(async.progress*100)).ToString() + "%";
			yield return null;
		}
	}

	public void Shop()
	{
		_shopUI.gameObject.SetActive(true);
		_shopUI.Initialize();
	}

	public void WeaponShop()
	{
		_weaponUI.gameObject.SetActive(true);
	}

	public void AbilityList()
	{
		_abilityUI.gameObject.SetActive(true);
	}

	public void Option()
	{
		_optionUI.gameObject.SetActive(true);
	}

	public void MissionList()
	{
		_missionUI.gameObject.SetActive(true);
		_missionUI.ResetList();
	}
	
	public void ModeUIClose()
	{
		_modeUI.SetActive(false);
	}

	public void ModeNormalStart()
	{
		ModeUIClose();

		UserManager._playCount++;
		UserManager.Save();

		// Normal mode starts at round 0 with a limit of 100. Hard mode below starts at 50 with
		// limit 0, which PlayScene treats as no limit.
		PlayScene.SetStageRound(0,100);
		StartCoroutine(PlayGame());
	}

	public void ModeHardStart()
	{
		ModeUIClose();

		UserManager._playCount++;
		UserManager.Save();
		
		PlayScene.SetStageRound(50,0);
		StartCoroutine(PlayGame());
	}
}
