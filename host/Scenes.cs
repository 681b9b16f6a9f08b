// The three scenes, put together in code: only the objects, components and references the scripts read.
// The scene's script object comes first, because hierarchy order is Awake order and its Awake starts the managers.
using UnityEngine;
using UnityEngine.UI;

static class Scenes
{
	public static void Register()
	{
		Engine.RegisterScene("LoadingScene", Loading);
		Engine.RegisterScene("LobbyScene", Lobby);
		Engine.RegisterScene("PlayScene", Play);
	}

	static Camera MainCamera(GameObject parent, Vector3 pos, Vector3 euler)
	{
		var cam = Make.Add<Camera>("Main Camera", parent);
		cam.tag = "MainCamera";
		cam.gameObject.AddComponent<AudioListener>();
		cam.transform.localPosition = pos;
		cam.transform.localRotation = Quaternion.Euler(euler);
		return cam;
	}

	//----------------------------------------------------------------------------------------------
	static void Loading()
	{
		var scene = Make.Obj("LoadingScene").AddComponent<LoadingScene>();
		MainCamera(null, new Vector3(0, 0, -10), Vector3.zero);

		var canvas = Make.Add<Canvas>("Canvas", null).gameObject;
		Make.Set(scene, "_ani", Make.Add<Animator>("Logo", canvas));
		Make.Set(scene, "_process", Make.Text("Process", canvas));
	}

	//----------------------------------------------------------------------------------------------
	static void Lobby()
	{
		var lobby = Make.Obj("LobbyScene").AddComponent<LobbyScene>();
		MainCamera(null, new Vector3(0, 2, -10), Vector3.zero);

		// The carousel: slot i sits 60° further round, so turning the carousel to -i*60 brings it to the front.
		var carousel = Make.Obj("PlayerList");
		for (int i = 0; i < 6; i++)
		{
			var p = Make.Obj("Preview" + i, carousel, Quaternion.Euler(0, i * 60, 0) * new Vector3(0, 0, -3));
			p.transform.localRotation = Quaternion.Euler(0, i * 60 + 180, 0);
			var preview = p.AddComponent<Preview>();
			preview._playerIndex = i;
			preview._body = Make.Body("Body", p);
			p.AddComponent<CharacterAnimation>();
		}
		Make.Set(lobby, "_playerList", carousel);

		var ui = Make.Add<Canvas>("Canvas", null).gameObject;
		Make.Set(lobby, "_food", Make.Text("Food", ui));
		Make.Set(lobby, "_adTime", Make.Text("AdTime", ui));
		Make.Set(lobby, "_currentLocationUI", Make.Obj("CurrentLocation", ui));

		Make.TutorialButton("Play", "play", ui, lobby.Play);
		Make.TutorialButton("Armory", "armory", ui, lobby.WeaponShop);
		Make.Button("Ability", ui, lobby.AbilityList);
		Make.Button("Shop", ui, lobby.Shop);
		Make.Button("Option", ui, lobby.Option);
		var mission = Make.Button("Mission", ui, lobby.MissionList).gameObject;
		var lit = Make.Text("MissionReward", mission, "ready").gameObject;
		lit.SetActive(false);
		Make.Set(lobby, "_missionButtonEnableUI", lit);
		Make.Set(lobby, "_missionButtonDisableUI", Make.Obj("MissionNone", mission));
		Make.Button("Left", ui, lobby.Left);
		Make.Button("Right", ui, lobby.Right);

		var mode = Make.Obj("ModeUI", ui);
		Make.Button("Normal", mode, lobby.ModeNormalStart);
		Make.Button("Hard", mode, lobby.ModeHardStart);
		Make.Button("ModeClose", mode, lobby.ModeUIClose);
		Make.Set(lobby, "_modeUI", mode);

		Make.Set(lobby, "_shopUI", Shop(ui));
		Make.Set(lobby, "_weaponUI", Armory(ui));
		Make.Set(lobby, "_abilityUI", Abilities(ui));
		Make.Set(lobby, "_optionUI", Options(ui));
		Make.Set(lobby, "_missionUI", Missions(ui));

		// The tutorial starts hidden; LobbyScene.Start shows it on a first run.
		var tutorial = Make.Add<Tutorial>("Tutorial", ui);
		tutorial._fingure = Make.Obj("Fingure", tutorial.gameObject);
		Make.Button("Finger", tutorial.gameObject, tutorial.FingureClick);
		tutorial.gameObject.SetActive(false);
		Make.Set(lobby, "_tutorial", tutorial);

		var loading = Make.Obj("LoadingUI", ui);
		Make.Set(lobby, "_loadingProgress", Make.Text("LoadingProgress", loading));
		Make.Set(lobby, "_loadingUI", loading);
	}

	static ShopUI Shop(GameObject ui)
	{
		var shop = Make.Add<ShopUI>("ShopUI", ui);
		var go = shop.gameObject;
		Make.Set(shop, "_adLevel", Make.Text("AdLevel", go));
		Make.Set(shop, "_adValue", Make.Text("AdValue", go));
		Make.Set(shop, "_adTime", Make.Text("AdTime", go));
		Make.Set(shop, "_adButton", Make.Button("ViewAD", go, shop.ViewAD));
		var price = new Text[3];
		var value = new Text[3];
		for (int i = 0; i < 3; i++)
		{
			int index = i + 1;
			price[i] = Make.Text("Price" + index, go);
			value[i] = Make.Text("Value" + index, go);
			Make.Button("Buy" + index, go, () => shop.Buy(index));
		}
		Make.Set(shop, "_price", price);
		Make.Set(shop, "_value", value);
		Make.Button("Close", go, shop.Close);
		return shop;
	}

	// WeaponUI lists the weapons in the first ScrollRect under it; the inventory has its own list and the
	// mounted weapon's cell (which has no mount button).
	static WeaponUI Armory(GameObject ui)
	{
		var armory = Make.Add<WeaponUI>("WeaponUI", ui);
		var go = armory.gameObject;
		Make.Scroll("WeaponList", go);
		Make.TutorialButton("Close", "armory_close", go, armory.Close);

		var inventory = Make.Add<InventoryListUI>("InventoryListUI", go);
		var mounted = Make.Add<InventoryCellUI>("MountedCell", inventory.gameObject);
		InventoryCell(mounted, false);
		Make.Button("Unmount", mounted.gameObject, mounted.Unmount);
		Make.Set(inventory, "_mountedCell", mounted);
		Make.Scroll("InventoryList", inventory.gameObject);
		return armory;
	}

	// An inventory cell's fields and its Upgrade button; Mount only in list cells.
	public static void InventoryCell(InventoryCellUI cell, bool mountButton)
	{
		var go = cell.gameObject;
		Make.Set(cell, "_icon", Make.Image("Icon", go));
		Make.Set(cell, "_name", Make.Text("Name", go));
		Make.Set(cell, "_lv", Make.Text("Level", go));
		Make.Set(cell, "_power", Make.Text("Power", go));
		Make.Set(cell, "_distance", Make.Text("Distance", go));
		Make.Set(cell, "_time", Make.Text("Time", go));
		Make.Set(cell, "_cost", Make.Text("Cost", go));
		if (mountButton)
			Make.Set(cell, "_moundButton", Make.Button("Mount", go, cell.Mount).gameObject);
		Make.Set(cell, "_upButton", Make.Button("Upgrade", go, cell.Upgrade));
	}

	static AbilityListUI Abilities(GameObject ui)
	{
		var abilities = Make.Add<AbilityListUI>("AbilityListUI", ui);
		Make.Scroll("List", abilities.gameObject);
		Make.Button("Close", abilities.gameObject, abilities.Close);
		return abilities;
	}

	// The four marks show the state; both buttons of a pair stay tappable.
	static OptionUI Options(GameObject ui)
	{
		var option = Make.Add<OptionUI>("OptionUI", ui);
		var go = option.gameObject;
		Make.Set(option, "_bgmOn", Make.Text("BGM", Make.Button("BGMOn", go, () => option.ChangeBGM(true)).gameObject, "on").gameObject);
		var bgmOff = Make.Text("BGM", Make.Button("BGMOff", go, () => option.ChangeBGM(false)).gameObject, "off").gameObject;
		Make.Set(option, "_effectOn", Make.Text("Effect", Make.Button("EffectOn", go, () => option.ChangeEffect(true)).gameObject, "on").gameObject);
		var effectOff = Make.Text("Effect", Make.Button("EffectOff", go, () => option.ChangeEffect(false)).gameObject, "off").gameObject;
		bgmOff.SetActive(false);
		effectOff.SetActive(false);
		Make.Set(option, "_bgmOff", bgmOff);
		Make.Set(option, "_effectOff", effectOff);
		Make.Button("CloudSave", go, option.SaveToCloud);
		Make.Button("Close", go, option.Close);
		return option;
	}

	static MissionUI Missions(GameObject ui)
	{
		var missions = Make.Add<MissionUI>("MissionUI", ui);
		Make.Scroll("List", missions.gameObject);
		Make.Button("Close", missions.gameObject, missions.Close);
		return missions;
	}

	//----------------------------------------------------------------------------------------------
	static void Play()
	{
		var play = Make.Obj("PlayScene").AddComponent<PlayScene>();
		var objects = Make.Obj("ObjectManager").AddComponent<ObjectManager>();

		// The rig follows the players; its camera looks down on the ring from above and behind, so a boss 60
		// units away is off screen.
		var rig = Make.Obj("CameraRig");
		MainCamera(rig, new Vector3(0, 20, -12), new Vector3(59, 0, 0));
		Make.Set(objects, "_camera", rig);

		var controller = Make.Obj("PlayerController").AddComponent<CharacterController>();
		Make.Set(objects, "_playerController", controller);
		var root = Make.Obj("PlayerRoot", controller.gameObject);
		objects._playerRoot = root;
		for (int i = 0; i < 6; i++)
		{
			// Six players in a ring of radius 1.5, each facing outward.
			var rot = Quaternion.Euler(0, i * 60, 0);
			var p = Make.Obj("Player" + i, root, rot * new Vector3(0, 0, 1.5f));
			p.transform.localRotation = rot;
			var player = p.AddComponent<Player>();
			p.AddComponent<CharacterAnimation>();
			Make.Sphere(p, 0.5f);
			player._body = Make.Body("Body", p);
			player._shadow = Make.Obj("Shadow", p);
			objects._playerList[i] = player;
		}

		// Spawn points on rings of 20, 35, 50 and 65, so the start band (15-70) and the later one (60-70.7) both
		// hold points; on the six players' lines of fire, as the squad only shoots straight ahead.
		var regen = Make.Obj("RegenRoot");
		float[] rings = { 20, 35, 50, 65 };
		for (int r = 0; r < rings.Length; r++)
			for (int a = 0; a < 360; a += 60)
				Make.Obj("RegenPoint", regen, Quaternion.Euler(0, a, 0) * new Vector3(0, 0, rings[r])).AddComponent<RegenPoint>();
		objects._regenRoot = regen;

		var ui = Make.Add<Canvas>("Canvas", null).gameObject;
		MainUI(ui);

		var speed = new GameObject[3];
		int[] speeds = { 1, 2, 4 };
		for (int i = 0; i < 3; i++)
		{
			int s = speeds[i];
			speed[i] = Make.Text("Speed", Make.Button("Speed" + s, ui, () => play.SetSpeed(s)).gameObject, "x" + s).gameObject;
		}
		Make.Set(play, "_speedUI", speed);
		Make.Button("Pause", ui, play.Back);
		Make.Set(play, "_skipUI", Make.Button("Skip", ui, play.Skip));
		Make.Set(play, "_round", Make.Text("Round", ui));
		Make.Set(play, "_roundMax", Make.Text("RoundMax", ui, "/100").gameObject);
		Make.Set(play, "_enemyProcess", Make.Image("EnemyProcess", ui));
		Make.Set(play, "_frameUI", Make.Text("Frame", ui));
		Make.Set(play, "_grayUI", Make.Add<CanvasGroup>("Gray", ui));

		var round = Make.Add<RoundUI>("RoundUI", ui);
		Make.Set(round, "_text", Make.Text("RoundBanner", round.gameObject));
		Make.Set(play, "_roundUI", round.gameObject);
		var boss = Make.Add<BossAlertUI>("BossAlertUI", ui);
		Make.Text("BossAlert", boss.gameObject, "BOSS");
		Make.Set(play, "_bossAlertUI", boss.gameObject);

		var pause = Make.Obj("PauseUI", ui);
		Make.Button("Resume", pause, play.Resume);
		Make.Button("Giveup", pause, play.Giveup);
		Make.Set(play, "_pauseUI", pause);

		var clear = Result("ClearUI", ui);
		Make.Button("OK", clear.gameObject, play.ClearOK);
		Make.Set(play, "_clearUI", clear);
		var result = Result("ResultUI", ui);
		Make.Button("ViewAD", result.gameObject, result.ViewAD);
		Make.Button("Close", result.gameObject, result.Close);
		Make.Set(play, "_resultUI", result);
	}

	static void MainUI(GameObject ui)
	{
		var main = Make.Add<MainUI>("MainUI", ui);
		var go = main.gameObject;
		Make.Set(main, "_hpBar", Make.Image("HPBar", go));
		Make.Set(main, "_shieldBar", Make.Image("SPBar", go));
		Make.Set(main, "_point", Make.Text("Point", go));
		Make.Set(main, "_hp", Make.Text("HP", go));
		Make.Set(main, "_sp", Make.Text("SP", go));
		var area = Make.Rect("BossAlertArea", go);
		area.sizeDelta = new Vector2(720, 1280);
		Make.Set(main, "_bossAlertArea", area);
		var alerts = new GameObject[3];
		var arrows = new GameObject[3];
		for (int i = 0; i < 3; i++)
		{
			alerts[i] = Make.Text("BossArrow", area.gameObject, "boss").gameObject;
			arrows[i] = Make.Obj("Arrow", alerts[i]);
			alerts[i].SetActive(false);
		}
		Make.Set(main, "_bossAlert", alerts);
		Make.Set(main, "_bossAlertArrow", arrows);
	}

	static ResultUI Result(string name, GameObject ui)
	{
		var result = Make.Add<ResultUI>(name, ui);
		var go = result.gameObject;
		Make.Set(result, "_group", go.AddComponent<CanvasGroup>());
		Make.Set(result, "_stage", Make.Text("Stage", go));
		Make.Set(result, "_time", Make.Text("Time", go));
		Make.Set(result, "_kill", Make.Text("Kill", go));
		Make.Set(result, "_point", Make.Text("Point", go));
		Make.Set(result, "_adValue", Make.Text("AdValue", go));
		Make.Set(result, "_adPoint", Make.Text("AdPoint", go));
		return result;
	}
}
