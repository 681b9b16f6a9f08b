// One test per job of shared/design.md, played through the host's scenes as a player would: taps, touches, the
// back key and waits. State is only set up through the game's own code where a player would need long play.
using System.IO;
using UnityEngine;
using Xunit;

public class JobTests : GameTest
{
	static T Find<T>() where T : Object { return (T)Object.FindObjectOfType(typeof(T)); }

	static WeaponData Weapon(string name) { return DataManager.GetWeaponData(name); }

	// The app started again in a new process: statics as a fresh start has them, then the loading scene.
	void Restart()
	{
		FreshStatics();
		Boot();
	}

	// Every slot gets a strong weapon, so battles move fast.
	static void ArmSquad(string weapon, int level)
	{
		for (int i = 0; i < 6; i++)
		{
			UserManager.AddInventoryData(Weapon(weapon), level);
			UserManager.SetPlayerWeaponData(i, UserManager.GetInventoryList()[0]);
		}
	}

	static int Count(string text, string part) { return text.Split(part).Length - 1; }

	// Game time passes in steps until done() or the limit; true when done() came.
	static bool WaitFor(System.Func<bool> done, float limit, float step = 0.5f)
	{
		for (float t = 0; t < limit; t += step)
		{
			if (done()) return true;
			Wait(step);
		}
		return done();
	}

	[Fact]
	public void Job01_Start_NewGameThenSavedLobby()
	{
		Boot();
		Assert.Contains("New game, or load your saved game", Screen());
		Assert.Null(Find<LobbyScene>());
		Assert.False(File.Exists(SavePath));

		Tap("Cancel");
		Wait(1);
		long startFood = Weapon("SMG").GetBuyCost(0);
		Assert.NotNull(Find<LobbyScene>());
		Assert.Equal(startFood, UserManager.GetFood());
		Assert.Contains("Food: " + Util.IntToCommaString(startFood), Screen());
		Assert.True(File.Exists(SavePath));
		Assert.DoesNotContain("<save", File.ReadAllText(SavePath));

		Restart();
		Assert.DoesNotContain("New game", Screen());
		Assert.NotNull(Find<LobbyScene>());
		Assert.Equal(startFood, UserManager.GetFood());
	}

	[Fact]
	public void Job02_CloudRestore_FoundSnapshotBecomesTheSave()
	{
		// An earlier run with progress saved to the cloud from the options.
		NewGame();
		UserManager.AddFood(4321);
		Tap("Option");
		Tap("CloudSave");
		Tap("OK");
		Wait(1);
		Tap("OK");
		long food = UserManager.GetFood();

		// A first run on a new phone: no save.
		Directory.Delete(Path.Combine(Dir, "save"), true);
		Restart();
		Assert.Contains("New game, or load your saved game", Screen());
		Tap("OK");
		Wait(1);
		Assert.Contains("Loading...", Screen());
		Wait(3);
		Assert.Contains("Progress loaded from the cloud.", Screen());
		Assert.Null(Find<LobbyScene>());
		Tap("OK");
		Wait(1);

		Assert.NotNull(Find<LobbyScene>());
		Assert.Equal(food, UserManager.GetFood());
		Assert.Equal(1, UserManager.GetMissionRawData("cloud_save", ""));
		string snapshot = Directory.GetFiles(GooglePlaySavedGamesManager.CloudFolder)[0];
		Assert.Equal(File.ReadAllText(snapshot), File.ReadAllText(SavePath));   // the save file is the snapshot
		UserManager.SetFood(0);
		Assert.True(UserManager.Load());
		Assert.Equal(food, UserManager.GetFood());
	}

	[Fact]
	public void Job03_Lobby_CarouselChangesSlotAndMountedCell()
	{
		NewGame();
		UserManager.AddInventoryData(Weapon("Drone"), 1);
		UserManager.SetPlayerWeaponData(1, UserManager.GetInventoryList()[0]);
		UserManager.AddFood(234);
		Wait(0.1f);
		Assert.Contains("Food: 1,234", Screen());
		Assert.Equal("Preview1", Find<Drone>().transform.parent.name);   // slot 1's preview shows its drone

		// A finger drag to the right turns the carousel from slot 0 one slot back.
		Assert.Equal(0, LobbyScene._currentPlayerIndex);
		GameHost.Touch(360, 640);
		Wait(0.1f);
		GameHost.Touch(500, 640);
		Wait(0.1f);
		GameHost.Untouch();
		Wait(0.1f);
		Assert.Equal(5, LobbyScene._currentPlayerIndex);

		Tap("Armory");
		Wait(0.5f);
		Assert.DoesNotContain("[Unmount]", Screen());   // slot 5 has no weapon: no mounted cell
		Tap("Left");
		Assert.Equal(0, LobbyScene._currentPlayerIndex); // 5 + 1 wraps round to 0
		Tap("Left");
		Tap("Left");
		Tap("Right");
		Assert.Equal(1, LobbyScene._currentPlayerIndex);
		Assert.Contains("[Unmount]", Screen());
		Assert.Contains("Name: " + StringManager.GetString("Drone"), Screen());
	}

	[Fact]
	public void Job04_Armory_BuyWeaponPriceFollowsCount()
	{
		NewGame();
		Tap("Armory");
		Wait(0.5f);
		WeaponData smg = Weapon("SMG");
		Assert.Contains("Price: " + Util.IntToCommaString(smg.GetBuyCost(0)), Screen());

		Tap("Buy");                      // the SMG's cell comes first
		Assert.Contains(StringManager.GetString("ask_buy_weapon"), Screen());
		Tap("OK");
		Wait(0.1f);
		Assert.Equal(0, UserManager.GetFood());
		Assert.Equal(1, UserManager.GetWeaponCount(smg));
		Assert.Contains("Price: " + Util.IntToCommaString(smg.GetBuyCost(1)), Screen());
		Assert.False(GameHost.Tap("Buy"));   // 0 food: the next copy can't be bought

		// Two confirm popups for one price: the second finds the food spent and buys nothing.
		UserManager.AddFood(smg.GetBuyCost(1));
		Wait(0.1f);
		Tap("Buy");
		Tap("Buy");
		Tap("OK");
		Wait(0.1f);
		Tap("OK");
		Wait(0.1f);
		Assert.Equal(0, UserManager.GetFood());
		Assert.Equal(2, UserManager.GetWeaponCount(smg));
		Assert.Contains("Price: " + Util.IntToCommaString(smg.GetBuyCost(2)), Screen());

		// Up to six copies: then the SMG's cell shows sold out and the first Buy is the next weapon's.
		UserManager.AddFood(smg.GetBuyCost(2) + smg.GetBuyCost(3) + smg.GetBuyCost(4) + smg.GetBuyCost(5));
		for (int copy = 3; copy <= 6; copy++)
		{
			Wait(0.1f);
			Tap("Buy");
			Tap("OK");
		}
		Wait(0.1f);
		Assert.Equal(6, UserManager.GetWeaponCount(smg));
		Assert.Equal(0, UserManager.GetFood());
		Assert.Contains("SoldOut: max 6", Screen());

		Assert.True(UserManager.Load());
		Assert.Equal(6, UserManager.GetInventoryList().Count);
		Assert.Equal(0, UserManager.GetFood());
	}

	[Fact]
	public void Job05_Inventory_MountUnmountUpgrade()
	{
		NewGame();
		UserManager.AddInventoryData(Weapon("SMG"), 1);
		UserManager.AddInventoryData(Weapon("Rifle"), 1);
		Tap("Armory");
		Wait(0.5f);

		Tap("Mount");                    // SMG, first in table order, on slot 0
		Tap("Left");
		Tap("Mount");                    // Rifle on slot 1
		Assert.Equal("SMG", UserManager.GetPlayerWeaponData(0)._weaponData._name);
		Assert.Equal("Rifle", UserManager.GetPlayerWeaponData(1)._weaponData._name);
		Assert.Empty(UserManager.GetInventoryList());

		Tap("Unmount");
		Assert.Null(UserManager.GetPlayerWeaponData(1));
		Assert.Single(UserManager.GetInventoryList());

		Tap("Right");
		long food = UserManager.GetFood();
		long cost = Weapon("SMG").GetUpgradeCost(1);
		Tap("Upgrade");                  // the mounted SMG's
		Assert.Equal(2, UserManager.GetPlayerWeaponData(0)._level);
		Assert.Equal(food - cost, UserManager.GetFood());
		Assert.Contains("Level: LV2", Screen());
		Assert.Contains("Power: " + Weapon("SMG").GetPower(2), Screen());

		Assert.True(UserManager.Load());
		Assert.Equal(2, UserManager.GetPlayerWeaponData(0)._level);
		Assert.Null(UserManager.GetPlayerWeaponData(1));
		Assert.Equal("Rifle", UserManager.GetInventoryList()[0]._weaponData._name);
		Assert.Equal(food - cost, UserManager.GetFood());
	}

	[Fact]
	public void Job06_Abilities_UpgradeSkillsToMax()
	{
		NewGame();
		UserManager.SetSkillLevel(SKILL.PLAYER_SPEED, 4);    // one below its max of 5
		Tap("Ability");
		Wait(0.5f);
		long food = UserManager.GetFood();
		long cost = DataManager.GetSkillData(1).GetCost(0) + DataManager.GetSkillData(1).GetCost(1) + DataManager.GetSkillData(2).GetCost(4);

		Tap("Buy", 1);                   // Toughness (PLAYER_HP) 0 -> 1
		Tap("Buy", 1);                   // 1 -> 2
		Tap("Buy", 2);                   // Quick Feet 4 -> 5, its max: the cell turns off
		Assert.Equal(2, UserManager.GetSkillLevel(SKILL.PLAYER_HP));
		Assert.Equal(5, UserManager.GetSkillLevel(SKILL.PLAYER_SPEED));
		Assert.Equal(food - cost, UserManager.GetFood());
		Assert.Contains("Level: LV 5", Screen());
		Assert.Equal(10, Count(Screen(), "[Buy]"));   // the maxed cell offers no buy

		Assert.True(UserManager.Load());
		Assert.Equal(2, UserManager.GetSkillLevel(SKILL.PLAYER_HP));
		Assert.Equal(food - cost, UserManager.GetFood());

		// Toughness acts in battle: max HP 100 + 2 levels.
		Tap("Close");
		Tap("Play");
		Wait(1);
		Assert.Contains("HP: " + (100 + (int)DataManager.GetSkillData(1).GetValue(2)) + "/", Screen());
	}

	[Fact]
	public void Job07_Missions_ReachedRewardPaysOnce()
	{
		NewGame();
		Tap("Ability");
		Wait(0.5f);
		Tap("Buy");                      // counts for the "upgrade an ability" mission
		Tap("Close");
		Restart();                       // a lobby without the tutorial checks the missions
		Wait(3);
		Assert.Contains("MissionReward: ready", Screen());

		long food = UserManager.GetFood();
		Tap("Mission");
		Wait(0.5f);
		Tap("Get");                      // the reached mission is listed first
		Assert.Equal(food + 500, UserManager.GetFood());
		Assert.True(UserManager.IsMissionGetReward(13));
		Assert.False(GameHost.Tap("Get"));   // the rest are unreached
		Assert.False(UserManager.IsMissionGetReward(1));

		Assert.True(UserManager.Load());
		Assert.True(UserManager.IsMissionGetReward(13));
		Assert.Equal(food + 500, UserManager.GetFood());
	}

	[Fact]
	public void Job08_Shop_UnpaidPackAndAdReward()
	{
		NewGame();
		Tap("Shop");
		Wait(0.1f);
		long food = UserManager.GetFood();

		Tap("Buy1");
		Assert.Contains("Loading...", Screen());
		Wait(1);
		Assert.DoesNotContain("Loading...", Screen());
		Assert.Equal(food, UserManager.GetFood());

		Tap("ViewAD");
		Wait(0.5f);
		Assert.Equal(food + 5000, UserManager.GetFood());
		Assert.Equal(2, (int)UserManager._adLevel);
		Assert.Contains("You got 5,000 food!", Screen());
		Tap("OK");
		Assert.False(GameHost.Tap("ViewAD"));
		Assert.Matches("AdTime: (10:00|09:5)", Screen());   // real seconds tick on

		// Ten minutes later: level 2 pays twice as much.
		UserManager._lastADTime -= 600;
		Wait(0.1f);
		Tap("ViewAD");
		Wait(0.5f);
		Assert.Equal(food + 15000, UserManager.GetFood());
		Assert.True(UserManager.Load());
		Assert.Equal(food + 15000, UserManager.GetFood());
		Assert.Equal(3, (int)UserManager._adLevel);
	}

	[Fact]
	public void Job09_Options_SoundKeptAndCloudSave()
	{
		NewGame();
		Tap("Option");
		Wait(0.1f);
		Tap("BGMOff");
		Tap("EffectOff");
		Assert.Contains("BGM: off", Screen());

		Tap("CloudSave");
		Tap("OK");
		Wait(1);
		Assert.Contains("Progress saved to the cloud.", Screen());
		Tap("OK");
		string[] snapshots = Directory.GetFiles(GooglePlaySavedGamesManager.CloudFolder);
		Assert.Single(snapshots);
		Assert.Equal(File.ReadAllText(SavePath), File.ReadAllText(snapshots[0]));
		Assert.DoesNotContain("<save", File.ReadAllText(snapshots[0]));

		Restart();
		Assert.False(SoundManager._enableBGM);
		Assert.False(SoundManager._enableEffect);
		Tap("Option");
		Wait(0.1f);
		string screen = Screen();
		Assert.Contains("BGM: off", screen);
		Assert.Contains("Effect: off", screen);
		Assert.DoesNotContain("BGM: on", screen);
	}

	[Fact]
	public void Job10_Tutorial_FingerBuysMountsAndPlays()
	{
		NewGame();
		for (int step = 0; step < 6; step++)
		{
			Tap("Finger");
			Wait(0.2f);
		}
		Wait(1);

		Assert.Equal("SMG", UserManager.GetPlayerWeaponData(0)._weaponData._name);
		Assert.Empty(UserManager.GetInventoryList());
		Assert.Equal(0, UserManager.GetFood());
		Assert.NotNull(Find<PlayScene>());
		Assert.Equal(1, PlayScene.GetViewRound());
		Assert.True(UserManager.Load());
		Assert.Equal("SMG", UserManager.GetPlayerWeaponData(0)._weaponData._name);

		// A second new game in the same session: the tutorial has its six steps again, not twelve.
		File.Delete(SavePath);
		Restart();
		Tap("Cancel");
		Wait(1);
		Assert.Equal(6, Tutorial._stepList.Count);
	}

	[Fact]
	public void Job11_Battle_RoundsPointsAndBoss()
	{
		NewGame();
		ArmSquad("Magnum", 20);
		Tap("Play");
		Wait(0.5f);
		Assert.Contains("RoundBanner: Round 1", Screen());
		Assert.False(GameHost.Tap("Skip"));   // round 1 is the best round so far

		// After the banner's 3 s, time slows without a finger down; a finger brings it back.
		Wait(4);
		Assert.DoesNotContain("RoundBanner", Screen());
		Assert.True(Time.timeScale < 0.2f);
		GameHost.Touch(360, 640);
		Wait(0.5f);
		Assert.Equal(1f, Time.timeScale);

		// The joystick moves the ring.
		Vector3 from = ObjectManager.GetPlayerCenterPosition();
		GameHost.Move(1, 0);
		Wait(0.5f);
		GameHost.Move(0, 0);
		Assert.True(ObjectManager.GetPlayerCenterPosition().x > from.x + 0.5f);

		Tap("Speed4");
		Assert.True(WaitFor(() => ObjectManager.GetPoint() > 0, 30));
		Assert.True(WaitFor(() => PlayScene._mode == PLAY_MODE.RUN_BOSS, 60));
		Wait(0.1f);
		Assert.Contains("BossArrow: boss", Screen());   // the boss comes in off screen
		Assert.True(WaitFor(() => PlayScene.GetViewRound() == 2, 60));
		Assert.Contains("Round: Round 2", Screen());
	}

	[Fact]
	public void Job12_End_GiveupResultFoodAndLobby()
	{
		NewGame();
		ArmSquad("Magnum", 20);
		long food = UserManager.GetFood();
		Tap("Play");
		GameHost.Touch(360, 640);
		Assert.True(WaitFor(() => ObjectManager.GetPoint() > 0, 30));

		Tap("Pause");
		Tap("Giveup");
		Tap("OK");
		int points = ObjectManager.GetPoint();
		Wait(4);
		string screen = Screen();
		Assert.Contains("Stage: Round 1", screen);
		Assert.Contains("Time: ", screen);
		Assert.Contains("Kill: Kills ", screen);
		Assert.DoesNotContain("Kill: Kills 0", screen);
		Assert.Contains("Point: " + Util.IntToCommaString(points), screen);
		Assert.Equal(food + points, UserManager.GetFood());

		Tap("Close");
		Wait(1);
		Assert.NotNull(Find<LobbyScene>());
		Assert.DoesNotContain("[OK]", Screen());   // a first give-up: the house ad, no popup
		Assert.True(UserManager.Load());
		Assert.Equal(food + points, UserManager.GetFood());
		Assert.Equal(1, UserManager.GetMissionRawData("play_count", ""));
	}

	[Fact]
	public void Job13_BackKey_LobbyLayersThenQuitAndBattlePause()
	{
		NewGame();
		UserManager.AddFood(777);
		Tap("Option");
		Tap("CloudSave");
		GameHost.Back();
		Wait(0.1f);
		Assert.DoesNotContain(StringManager.GetString("ask_save"), Screen());
		Assert.Contains("[CloudSave]", Screen());
		GameHost.Back();
		Wait(0.1f);
		Assert.DoesNotContain("[CloudSave]", Screen());
		GameHost.Back();
		Wait(0.1f);
		Assert.Contains(StringManager.GetString("ask_exit"), Screen());
		Tap("OK");
		Wait(2);
		Assert.True(Engine.QuitRequested);
		Assert.True(UserManager.Load());
		Assert.Equal(1777, UserManager.GetFood());

		Restart();
		Tap("Play");
		Wait(1);
		GameHost.Back();
		Wait(0.1f);
		Assert.Contains("[Resume]", Screen());
		Assert.Equal(0f, Time.timeScale);
	}
}
