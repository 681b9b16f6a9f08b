// Costs and rewards: weapon buy and upgrade costs as the cells charge them, skill costs and the max level, mission
// claims, the shop's ad reward and cooldown, the battle's food from points and the result screen's ad multiplier.
using System.Text.RegularExpressions;
using Xunit;

public class RewardTests : RuleTest
{
	[Fact]
	public void WeaponPriceCountsMountedCopiesAndSixIsTheCap()
	{
		NewGame();
		WeaponData smg = Weapon("SMG");
		UserManager.AddInventoryData(smg, 1);
		UserManager.AddInventoryData(smg, 1);
		// Mounting one copy does not take it out of the count: two owned gives 1000 + 500 × 2.
		UserManager.SetPlayerWeaponData(0, UserManager.GetInventoryList()[0]);   // one mounted, one kept
		UserManager.SetFood(20000);
		Tap("Armory");
		Wait(0.1f);
		WeaponCellUI cell = All<WeaponCellUI>()[0];
		Assert.Equal("2,000", TextOf(cell, "Price"));  // 1000 + 500 per owned copy

		// Buy, then OK, charges 2,000, which leaves 18,000. The two copies given next make five
		// owned, so the next price is 1000 + 500 × 5 = 3,500.
		Tap("Buy");
		Tap("OK");
		Assert.Equal(18000, UserManager.GetFood());
		UserManager.AddInventoryData(smg, 1);
		UserManager.AddInventoryData(smg, 1);
		Tap("Buy");
		Tap("OK");
		Wait(0.1f);
		Assert.Equal(18000 - 3500, UserManager.GetFood());
		// weapon_buy for SMG counts every copy added, including the four given directly, while
		// weapon_buy_total counts only the two bought.
		Assert.Equal(6, UserManager.GetMissionRawData("weapon_buy", "SMG"));
		Assert.Equal(2, UserManager.GetMissionRawData("weapon_buy_total", ""));
		Assert.Equal("max 6", TextOf(cell, "SoldOut"));  // the sixth copy turns the cell off
		Assert.Null(TextOf(cell, "Price"));
	}

	[Fact]
	public void UpgradeChargesTheCurrentLevelsCostOnlyWhenAffordable()
	{
		NewGame();
		UserManager.AddInventoryData(Weapon("SMG"), 3);
		UserManager.SetFood(249);                       // level 3 costs 100 + 50 × 3
		Tap("Armory");
		Wait(0.1f);
		InventoryCellUI cell = All<InventoryCellUI>()[0];
		// The button refuses the tap at 249, and calling Upgrade directly also changes nothing, so
		// the cost check lives in Upgrade itself.
		Assert.False(GameHost.Tap("Upgrade"));
		cell.Upgrade();
		Assert.Equal(3, cell._data._level);
		Assert.Equal(249, UserManager.GetFood());

		// Exactly 250 now. The frame lets the button refresh; after the upgrade, the cost shown
		// for level 4 is 100 + 50 × 4 = 300.
		UserManager.AddFood(1);
		Wait(0.1f);
		Tap("Upgrade");
		Assert.Equal(4, cell._data._level);
		Assert.Equal(0, UserManager.GetFood());
		Assert.Equal("LV4", TextOf(cell, "Level"));
		Assert.Equal("300", TextOf(cell, "Cost"));
		Assert.Equal(1, UserManager.GetMissionRawData("enchant_weapon", ""));
	}

	[Fact]
	public void SkillBuyNeedsItsCostAndStopsAtTheMaxLevel()
	{
		NewGame();
		UserManager.SetSkillLevel(SKILL.PLAYER_SPEED, 3);  // max 5; 3 -> 4 costs 100 + 100 × 3
		UserManager.SetFood(399);
		Tap("Ability");
		Wait(0.1f);
		AbilityCellUI cell = All<AbilityCellUI>()[1];       // rows in id order
		Assert.Equal("400", TextOf(cell, "Cost"));
		cell.Buy();
		Assert.Equal(3, UserManager.GetSkillLevel(SKILL.PLAYER_SPEED));
		Assert.Equal(399, UserManager.GetFood());

		UserManager.SetFood(900);
		// 3 to 4 costs 400 and 4 to 5 costs 100 + 100 × 4 = 500, so 900 is spent exactly.
		cell.Buy();
		cell.Buy();
		Assert.Equal(5, UserManager.GetSkillLevel(SKILL.PLAYER_SPEED));
		Assert.Equal(0, UserManager.GetFood());

		UserManager.SetFood(100000);
		cell.Buy();                                        // at max even a rich player gets nothing
		Assert.Equal(5, UserManager.GetSkillLevel(SKILL.PLAYER_SPEED));
		Assert.Equal(100000, UserManager.GetFood());
		Assert.Equal("LV 5", TextOf(cell, "Level"));
		// Only the two buys that raised the level count; the refused ones do not.
		Assert.Equal(2, UserManager.GetMissionRawData("upgrade_ability", ""));
	}

	[Fact]
	public void MissionGetPaysOnceAndOnlyWhenReached()
	{
		NewGame();
		UserManager.NewRecordMissionRawData("round", 5);  // mission 3 (round 5) reached, mission 4 (round 10) not
		Tap("Mission");
		Wait(0.1f);
		var cells = All<MissionCellUI>();
		Assert.Equal("Reach round 5", TextOf(cells[0], "Title"));   // a reward waiting moves to the top
		MissionCellUI round10 = cells.Find(c => TextOf(c, "Title") == "Reach round 10");
		long food = UserManager.GetFood();

		// The second Get on the reached mission and the Get on the unreached one both pay nothing,
		// so only one 1,000 arrives.
		cells[0].Get();
		cells[0].Get();
		round10.Get();
		Assert.Equal(food + 1000, UserManager.GetFood());
		Assert.True(UserManager.IsMissionGetReward(3));
		Assert.False(UserManager.IsMissionGetReward(4));
		Assert.Contains("<clear id=\"3\" />", SavedXml);
		Assert.DoesNotContain("<clear id=\"4\" />", SavedXml);
	}

	[Fact]
	public void ShopAdAddsTheAdBonusAndLocksFor600Seconds()
	{
		NewGame();
		UserManager.SetFood(0);
		UserManager._adLevel = 3;
		UserManager.SetSkillLevel(SKILL.AD_BONUS, 2);    // +20 %
		Tap("Shop");
		Wait(0.1f);
		// A false callback pays nothing and leaves _lastADTime at 0, so no cooldown starts.
		All<ShopUI>()[0].Adcallback(false);              // an ad not watched to the end
		Assert.Equal(0, UserManager.GetFood());
		Assert.Equal(0L, (long)UserManager._lastADTime);

		Tap("ViewAD");
		Wait(0.1f);
		Assert.Equal(18000, UserManager.GetFood());      // 5000 × 3 + 20 %
		Assert.Equal(4, (int)UserManager._adLevel);
		Assert.Contains("You got 18,000 food!", Screen());
		// The value shown is for the next ad: _adLevel is now 4, so 5000 × 4.
		Assert.Contains("AdValue: 20,000", Screen());
		Assert.Contains("food=\"18000\"", SavedXml);
		Tap("OK");

		// At 598 s the button is still locked; at 600 it opens, so the cooldown ends at exactly
		// 600 s.
		UserManager._lastADTime = Util.GetSystemTime() - 598;
		Wait(0.1f);
		Assert.Contains("[ViewAD] (can't tap)", Screen());
		UserManager._lastADTime = Util.GetSystemTime() - 600;
		Wait(0.1f);
		// Carriage returns are removed so the check works with either line ending; a line break
		// straight after [ViewAD] means no can't-tap mark.
		Assert.Contains("[ViewAD]\n", Screen().Replace("\r", ""));
	}

	[Fact]
	public void BattleEndTurnsPointsIntoFoodWithFoodBonus()
	{
		NewGame();
		UserManager.SetSkillLevel(SKILL.FOOD_BONUS, 3);  // +15 %
		// 1000 points with +15 % pay 1,150 food on top of the starting 1,000.
		GiveUpWithPoints(1000);

		Assert.Equal(PLAY_MODE.END, PlayScene._mode);
		Assert.Equal(1150, (long)UserManager._lastPoint);
		Assert.Equal(1000 + 1150, UserManager.GetFood());
		ObjectManager.AddPoint(500);                     // the score is frozen once the battle ended
		Assert.Equal(1000, ObjectManager.GetPoint());
		Assert.Equal(1150, UserManager.GetMissionRawData("get_reward", ""));
		Assert.Equal(1, UserManager.GetMissionRawData("round", ""));
		Assert.Contains("food=\"2150\"", SavedXml);
	}

	[Fact]
	public void ResultAdPaysTheMultiplierShareWithAdBonus()
	{
		NewGame();
		UserManager.SetSkillLevel(SKILL.AD_BONUS, 1);    // +10 %
		GiveUpWithPoints(1000);
		Wait(4);
		Assert.Equal(PLAY_MODE.RESULT, PlayScene._mode);
		string screen = Screen();
		// The multiplier is read from the screen as one digit and must lie from 2 to 5; AdPoint
		// shows 1000 × x.
		int x = int.Parse(Regex.Match(screen, "AdValue: X(\\d)").Groups[1].Value);
		Assert.InRange(x, 2, 5);
		Assert.Contains("AdPoint: " + Util.IntToCommaString(1000 * x), screen);

		long food = UserManager.GetFood();
		Tap("ViewAD");
		Wait(0.1f);
		// For x = 3, extra is 2 × 1000 × 1.1 = 2,200 and the popup says 3,200.
		int extra = (x - 1) * 1100;                      // the popup counts the points already paid
		Assert.Equal(food + extra, UserManager.GetFood());
		Assert.Contains("You got " + Util.IntToCommaString(extra + 1000) + " food!", Screen());
		Assert.Equal(1, UserManager.GetMissionRawData("ad_view", ""));
		// ad_view_5x only counts when the multiplier drawn is 5.
		Assert.Equal(x == 5 ? 1 : 0, UserManager.GetMissionRawData("ad_view_5x", ""));
		Assert.Contains("food=\"" + (food + extra) + "\"", SavedXml);
	}
}
