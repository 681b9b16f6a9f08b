// Saving and loading: UserManager's round trip of every saved value, saves with missing or odd parts, and the
// encrypted file.
using System;
using System.IO;
using System.Linq;
using Xunit;

public class SaveTests : RuleTest
{
	[Fact]
	public void SaveThenRestartRestoresEveryValue()
	{
		NewGame();
		UserManager.SetFood(0);
		// SetFood(0) first, so the total is exactly 5,000,000,000, above Int32's 2,147,483,647;
		// the later equality fails if food is narrowed to int anywhere between Save and load.
		UserManager.AddFood(5000000000L);            // past Int32
		UserManager._tutorial = false;
		UserManager._review = true;
		UserManager._playCount = 7;
		UserManager._normalClear = true;
		UserManager._normalClearPopup = true;
		UserManager._lastADTime = 63800000123L;
		UserManager._adLevel = 4;
		UserManager._maxRound = 37;
		UserManager.AddInventoryData(Weapon("SMG"), 3);
		UserManager.AddInventoryData(Weapon("Magnum"), 4);
		UserManager.AddInventoryData(Weapon("Rifle"), 2);
		// Index 1 is the Magnum by insertion order; after the reload the inventory is expected to
		// hold only the SMG and Rifle, with the Magnum in slot 5.
		UserManager.SetPlayerWeaponData(5, UserManager.GetInventoryList()[1]);   // the Magnum
		UserManager.SetSkillLevel(SKILL.PLAYER_HP, 2);
		UserManager.SetSkillLevel(SKILL.VIEW, 5);
		UserManager.UseSkill(SKILL.VIEW);
		// The stamp UseSkill writes is captured before saving, so the reloaded time can be
		// compared against the exact value.
		long used = UserManager.GetSkillLastUsedTime(SKILL.VIEW);
		UserManager.AddMissionRawData("normal_kill", 250);
		UserManager.NewRecordMissionRawData("round", 12);
		UserManager.AddMissionGetList(3);
		UserManager.AddMissionGetList(13);
		UserManager.Save();

		Boot();                                       // a new UserManager reads the file

		Assert.Equal(5000000000L, UserManager.GetFood());
		Assert.False(UserManager._tutorial);
		Assert.True(UserManager._review);
		Assert.Equal(7, UserManager._playCount);
		Assert.True(UserManager._normalClear);
		Assert.True(UserManager._normalClearPopup);
		Assert.Equal(63800000123L, (long)UserManager._lastADTime);
		Assert.Equal(4, (int)UserManager._adLevel);
		Assert.Equal(37, (int)UserManager._maxRound);
		Assert.Equal("Magnum", UserManager.GetPlayerWeaponData(5)._weaponData._name);
		Assert.Equal(4, UserManager.GetPlayerWeaponData(5)._level);
		Assert.Null(UserManager.GetPlayerWeaponData(0));
		// Sorted before comparing, so the check does not depend on the order items are stored in
		// the file.
		Assert.Equal(new[] { "Rifle:2", "SMG:3" },
			UserManager.GetInventoryList().Select(d => d._weaponData._name + ":" + d._level).OrderBy(s => s));
		Assert.Equal(2, UserManager.GetSkillLevel(SKILL.PLAYER_HP));
		Assert.Equal(5, UserManager.GetSkillLevel(SKILL.VIEW));
		Assert.Equal(used, UserManager.GetSkillLastUsedTime(SKILL.VIEW));
		// A skill that was levelled but never used reads a last-used time of 0.
		Assert.Equal(0, UserManager.GetSkillLastUsedTime(SKILL.PLAYER_HP));
		Assert.Equal(250, UserManager.GetMissionRawData("normal_kill", ""));
		Assert.Equal(12, UserManager.GetMissionRawData("round", ""));
		Assert.True(UserManager.IsMissionGetReward(3));
		Assert.True(UserManager.IsMissionGetReward(13));
		Assert.False(UserManager.IsMissionGetReward(1));
	}

	/// <summary>
	/// Each value set below is away from its default, so the asserts prove Load resets it rather
	/// than keeping it.
	/// </summary>
	[Fact]
	public void OlderSaveWithoutOptionalPartsLoadsDefaults()
	{
		NewGame();
		// What memory held before: none of it may survive the load.
		UserManager._review = true;
		UserManager._playCount = 9;
		UserManager._normalClear = true;
		UserManager._lastADTime = 99;
		UserManager._adLevel = 9;
		UserManager._maxRound = 9;
		UserManager.AddMissionRawData("normal_kill", 5);
		UserManager.AddMissionGetList(1);
		UserManager.AddInventoryData(Weapon("Rifle"), 1);
		UserManager.SetPlayerWeaponData(2, UserManager.GetInventoryList()[0]);

		// No review/play/clear/ad/max attributes, no mission lists; a level-0 SMG, a weapon no longer in the
		// data, a skill with id 0.
		Util.WriteStringToFile("<save><info food=\"777\" tut=\"False\" /><mount />"
			+ "<inven_list><item name=\"SMG\" lv=\"0\" /><item name=\"Laser\" lv=\"3\" /></inven_list>"
			+ "<skill_list><skill id=\"0\" lv=\"4\" /><skill id=\"6\" lv=\"2\" time=\"0\" /></skill_list></save>", "save_v1.dat");
		Assert.True(UserManager.Load());

		Assert.Equal(777, UserManager.GetFood());
		Assert.False(UserManager._tutorial);
		Assert.False(UserManager._review);
		Assert.Equal(0, UserManager._playCount);
		Assert.False(UserManager._normalClear);
		Assert.Equal(0L, (long)UserManager._lastADTime);
		// Missing ad level and max round fall back to 1, not 0, while the missing ad time reads 0.
		Assert.Equal(1, (int)UserManager._adLevel);
		Assert.Equal(1, (int)UserManager._maxRound);
		Assert.Equal(0, UserManager.GetMissionRawData("normal_kill", ""));
		Assert.False(UserManager.IsMissionGetReward(1));
		// The empty mount element clears slot 2, which held the Rifle before the load.
		Assert.Null(UserManager.GetPlayerWeaponData(2));
		// The Laser item names no known weapon and is dropped, and the SMG's stored level 0 comes
		// back as 1.
		InventoryData only = Assert.Single(UserManager.GetInventoryList());
		Assert.Equal("SMG", only._weaponData._name);
		Assert.Equal(1, only._level);
		// The test expects skill id 6 to load as SKILL.VIEW with its time of 0 kept, and the id-0
		// entry to be ignored.
		Assert.Equal(2, UserManager.GetSkillLevel(SKILL.VIEW));
		Assert.Equal(0, UserManager.GetSkillLastUsedTime(SKILL.VIEW));
		Assert.Equal(0, UserManager.GetSkillLevel((SKILL)0));
	}

	/// <summary>
	/// Checks that the file on disk is Base64 text that hides the XML, that it decrypts to the same
	/// XML on every save, and that a deleted file makes Load return false.
	/// </summary>
	[Fact]
	public void SaveFileIsEncryptedAndAMissingOneReadsAsNull()
	{
		NewGame();
		UserManager.Save();
		string stored = File.ReadAllText(SavePath);
		byte[] raw = Convert.FromBase64String(stored);
		// A 16-byte IV plus whole 16-byte blocks keeps the decoded length a multiple of 16.
		Assert.Equal(0, raw.Length % 16);             // IV and AES blocks
		Assert.DoesNotContain("food", stored);
		string plain = SavedXml;
		Assert.StartsWith("<save><info food=\"1000\"", plain);

		UserManager.Save();                           // same content, a fresh IV: other bytes
		Assert.NotEqual(stored, File.ReadAllText(SavePath));
		Assert.Equal(plain, SavedXml);

		File.Delete(SavePath);
		Assert.Null(SavedXml);
		Assert.False(UserManager.Load());
	}
}
