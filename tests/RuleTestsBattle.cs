// The battle: round sizes and spawn timing, targeting, shot timing, damage to SP before HP, game over, boss slots
// and the clear at the limit round.
using System.Reflection;
using UnityEngine;
using Xunit;

public class BattleTests : RuleTest
{
	// Round 10: 30 zombies, one each 40 / 30 s (67 frames); rounds 1 to 9 have 20, one each 2 s.
	[Fact]
	public void RoundSetsWaveSizeAndSpawnInterval()
	{
		const int skips = 9, size = 30, frames = 67;
		NewGame();
		UserManager._maxRound = 50;
		GameHost.Touch(360, 640);                        // a finger down: time runs at full speed
		Tap("Play");
		Wait(0.04f);
		for (int i = 0; i < skips; i++) Tap("Skip");
		Assert.Equal(skips + 1, PlayScene.GetViewRound());

		Transform bar = Find("EnemyProcess").transform;
		int n = 0;
		while (bar.localScale.x == 0 && n < 300) { Wait(0.02f); n++; }
		Assert.Equal(1f / size, bar.localScale.x, 4);
		Assert.InRange(n, frames, frames + 2);          // the bar shows a spawn on the next frame
		Assert.True(ObjectManager.GetEnemyCount() >= 20);  // none killed: 20 alive set the pace
	}

	static Enemy Spawn(int id, Vector3 pos)
	{
		Enemy e = ObjectManager.CreateEnemy();
		e.Initialize(id, 1, false);
		e.SetPosition(pos);
		return e;
	}

	[Fact]
	public void TargetIsTheNearestLiveZombieInsideTheConeAndRange()
	{
		Battle();
		foreach (Enemy e in All<Enemy>()) e.Release();   // an empty field
		Enemy behind = Spawn(101, new Vector3(0, 0, -3));   // nearest, but behind
		Spawn(101, new Vector3(4, 0, 1));                   // nearer than "ahead", but 76° off the line
		Enemy ahead = Spawn(101, new Vector3(3, 0, 5));     // 31° off; 5.78 away past its 0.8 radius
		Enemy big = Spawn(301, new Vector3(0, 0, 5.2f));    // straight ahead; its 1.6 radius makes it 4.95
		Vector3 o = Vector3.zero, f = Vector3.forward;

		Assert.Same(big, ObjectManager.FindTarget(TEAM.PLAYER, o, f, 45, 5));
		Assert.Null(ObjectManager.FindTarget(TEAM.PLAYER, o, f, 45, 4.9f));
		Assert.Same(behind, ObjectManager.FindTarget(TEAM.PLAYER, o, 3));   // no cone: all round
		Assert.Null(ObjectManager.FindTarget(TEAM.PLAYER, o, 2.8f));
		big.Damage(1e9f);
		Assert.Same(ahead, ObjectManager.FindTarget(TEAM.PLAYER, o, f, 45, 15));
	}

	[Fact]
	public void ShotTimerKeepsTheLeftoverAndFiresOncePerFrame()
	{
		Battle();
		Unit p = ObjectManager.GetPlayer(0);               // the default pistol: a shot each 0.5 s at a target
		Unit target = ObjectManager.FindNearTarget(TEAM.PLAYER, Vector3.zero);
		p._target = target.gameObject;
		p._targetUnit = target;
		FieldInfo timer = typeof(Unit).GetField("_currentShotTime", BindingFlags.NonPublic | BindingFlags.Instance);
		Assert.Equal(0.02f, Time.deltaTime, 5);
		int shots = All<Bullet>().Count;

		timer.SetValue(p, 0.49f);
		p.UpdateShot();
		Assert.Equal(shots + 1, All<Bullet>().Count);
		Assert.Equal(0.01f, (float)timer.GetValue(p), 4);
		p.UpdateShot();
		Assert.Equal(shots + 1, All<Bullet>().Count);
		Assert.Equal(0.03f, (float)timer.GetValue(p), 4);
		timer.SetValue(p, 1.2f);                          // two intervals behind: still one shot
		p.UpdateShot();
		Assert.Equal(shots + 2, All<Bullet>().Count);
		Assert.Equal(0.72f, (float)timer.GetValue(p), 4);
	}

	[Fact]
	public void DamageDrainsSpBeforeHp()
	{
		Battle();
		Assert.True(UserManager._isPerfect);
		Unit p = ObjectManager.GetPlayer(3);
		p.Damage(4);
		Assert.Equal(6f, ObjectManager.GetCurrentSP(), 4);
		Assert.Equal(100f, ObjectManager.GetCurrentHP());
		Assert.False(UserManager._isPerfect);              // a hit the SP took still ends a perfect run
		p.Damage(10);
		Assert.Equal(0f, ObjectManager.GetCurrentSP());
		Assert.Equal(96f, ObjectManager.GetCurrentHP(), 4);
	}

	[Fact]
	public void LethalDamageEndsTheBattleThenShowsTheResult()
	{
		Battle();
		ObjectManager.GetPlayer(0).Damage(1000);
		Assert.Equal(0f, ObjectManager.GetCurrentHP());
		Assert.True(PlayScene._gameover);
		Wait(0.02f);
		Assert.Equal(PLAY_MODE.END, PlayScene._mode);
		Assert.Equal(1, UserManager.GetMissionRawData("play_count", ""));
		Assert.DoesNotContain("[ViewAD]", Screen());
		Wait(3.6f);
		Assert.Equal(PLAY_MODE.RESULT, PlayScene._mode);
		Assert.Contains("Stage: Round 1", Screen());
		Assert.Contains("[ViewAD]", Screen());
	}

	[Fact]
	public void BossSlotEmptiesOnDeathAndAGoneBossCountsAsDied()
	{
		Battle();
		UserManager.SetSkillLevel(SKILL.RICH_BOSS, 2);    // boss rewards × 1.4
		ObjectManager.GenerateStepBoss(1);
		for (int i = 0; i < 3; i++) Assert.True(ObjectManager.CheckBoss(i));
		Assert.False(ObjectManager.CheckBossDied());

		int points = ObjectManager.GetPoint();
		ObjectManager.GetBoss(1).Damage(1e9f);
		Assert.Null(ObjectManager.GetBoss(1));
		Assert.False(ObjectManager.CheckBossDied());
		Assert.Equal(points + 42, ObjectManager.GetPoint());   // 30 × round 1 × 1.4
		Assert.Equal(1, (int)UserManager._bossKillCount);

		ObjectManager.GetBoss(0).Damage(1e9f);
		Enemy gone = ObjectManager.GetBoss(2);
		gone.Release();                                   // put back in the pool without dying
		Assert.Same(gone, ObjectManager.GetBoss(2));
		Assert.False(ObjectManager.CheckBoss(2));
		Assert.True(ObjectManager.CheckBossDied());
	}

	[Fact]
	public void BossDeathClearsOnlyAtTheLimitRound()
	{
		Battle(98, 100);                                  // real rounds 99, then 100
		GameHost.Touch(360, 640);
		Assert.True(Fight(() => PlayScene._mode == PLAY_MODE.RUN_BOSS, 10));
		Assert.Equal(99, PlayScene.GetRealRound());
		KillAll();
		Wait(0.02f);
		Assert.Equal(PLAY_MODE.READY, PlayScene._mode);
		Assert.Equal(2, PlayScene.GetViewRound());
		Assert.False(UserManager._normalClear);

		Assert.True(Fight(() => PlayScene._mode == PLAY_MODE.RUN_BOSS, 10));
		KillAll();
		Wait(0.02f);
		Assert.Equal(PLAY_MODE.CLEAR, PlayScene._mode);
		Assert.True(UserManager._normalClear);
		int points = ObjectManager.GetPoint();
		Assert.True(points > 0);
		Assert.Equal(1000 + points, UserManager.GetFood());
		Assert.Equal(2, (int)UserManager._maxRound);
		Assert.Contains("clear=\"True\"", SavedXml);
		Wait(1.9f);
		Assert.DoesNotContain("[OK]", Screen());
		Wait(0.2f);
		Assert.Contains("[OK]", Screen());                // the clear panel, after 2 s
		GameHost.Back();                                  // no pause, so no second give-up payout
		Wait(0.1f);
		Assert.DoesNotContain("[Giveup]", Screen());
	}
}
