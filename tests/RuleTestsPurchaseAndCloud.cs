// Purchases (billing stand-in, the purchase server) and the Google Play cloud save and load flows.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

public class PurchaseTests : RuleTest
{
	[Fact]
	public void PaidPurchaseIsRecordedButGrantsNothingWithoutTheServer()
	{
		// IAP_SERVER is a private static, so it is read by reflection here and restored in the
		// finally; otherwise every later test would keep talking to the unreachable address set
		// below.
		FieldInfo server = typeof(PurchaseManager).GetField("IAP_SERVER", BindingFlags.NonPublic | BindingFlags.Static);
		object saved = server.GetValue(null);
		try
		{
			NewGame();
			Tap("Shop");
			Wait(0.1f);
			Tap("Buy1");                                   // unpaid: nothing recorded, nothing granted
			Wait(0.1f);
			Assert.Null(Util.ReadStringFromFile("esave_p.dat"));
			Assert.Equal(1000, UserManager.GetFood());

			server.SetValue(null, "http://127.0.0.1:9/");   // a closed port: the order can't be registered
			AndroidInAppPurchaseManager.AnswerPaidForTest = true;
			Tap("Buy2");
			Assert.Contains("Loading...", Screen());
			// Each pass advances one 0.02 s frame and sleeps 5 ms of wall time, so the failed
			// registration gets up to 18 s of game time and about 4.5 s of real time before the
			// assertion below fails.
			for (int i = 0; i < 900 && Screen().Contains("Loading..."); i++)
			{
				Wait(0.02f);
				Thread.Sleep(5);
			}
			Assert.DoesNotContain("Loading...", Screen());
			// The order is written to esave_p.dat even though the server never took it, left with
			// finish False, while food stays at the starting 1000.
			string orders = Util.ReadStringFromFile("esave_p.dat");
			Assert.Contains("tID=\"GPA.TEST-", orders);
			Assert.Contains("pID=\"" + DataManager.GetShopData(2)._pID + "\"", orders);
			Assert.Contains("finish=\"False\"", orders);
			Assert.Equal(1000, UserManager.GetFood());
			Assert.DoesNotContain("Purchase complete!", Screen());
		}
		finally
		{
			server.SetValue(null, saved);
			AndroidInAppPurchaseManager.AnswerPaidForTest = false;
		}
	}
}

public class CloudTests : RuleTest
{
	/// <summary>
	/// Kept in a field so the finally in LoadFromCloud removes exactly the handler it added to the
	/// static OnLoadFinish event.
	/// </summary>
	readonly Action<bool> _finished;
	/// <summary>
	/// Null until OnLoadFinish reports; reset at the start of each LoadFromCloud.
	/// </summary>
	bool? _result;

	public CloudTests() { _finished = ok => _result = ok; }

	/// <summary>
	/// The tests write at most one snapshot, so the first file in the folder is it; with the folder
	/// missing or empty this throws.
	/// </summary>
	string Snapshot { get { return Directory.GetFiles(GooglePlaySavedGamesManager.CloudFolder)[0]; } }

	// LoadFromCloud, its popup's text, then OK; what OnLoadFinish reported.
	bool? LoadFromCloud(string popup)
	{
		_result = null;
		UserManager.OnLoadFinish += _finished;
		try
		{
			UserManager.LoadFromCloud();
			// Loading is still up at 2.9 s and gone by 3.2 s, which pins when the load finishes.
			Wait(2.9f);
			Assert.Contains("Loading...", Screen());
			Wait(0.3f);
			Assert.DoesNotContain("Loading...", Screen());
			Assert.Contains("Message: " + popup, Screen());
			Assert.Null(_result);                          // reported when the popup closes
			Tap("OK");
			return _result;
		}
		finally { UserManager.OnLoadFinish -= _finished; }
	}

	[Fact]
	public void CloudLoadReplacesOnlyTheFileAndAVanishedSnapshotFails()
	{
		NewGame();
		UserManager.SetFood(4321);
		UserManager.Save();
		// The snapshot holds food 4321; the local save is then rewritten with 5, so file
		// comparison below can tell which one LoadFromCloud copied.
		UserManager.SaveToCloud();
		Wait(0.2f);
		Tap("OK");
		UserManager.SetFood(5);
		UserManager.Save();
		Assert.NotEqual(File.ReadAllText(Snapshot), File.ReadAllText(SavePath));

		Assert.True(LoadFromCloud("Progress loaded from the cloud."));
		Assert.Equal(File.ReadAllText(Snapshot), File.ReadAllText(SavePath));
		Assert.Equal(5, UserManager.GetFood());             // memory keeps its data until a Load
		Assert.True(UserManager.Load());
		Assert.Equal(4321, UserManager.GetFood());

		// Listed at sign-in, gone when read.
		File.Delete(Snapshot);
		string local = File.ReadAllText(SavePath);
		Assert.False(LoadFromCloud("Could not load from the cloud."));
		Assert.Equal(local, File.ReadAllText(SavePath));
	}

	[Fact]
	public void CloudLoadWithoutSnapshotSaysNotFound()
	{
		NewGame();
		string local = File.ReadAllText(SavePath);
		Assert.False(LoadFromCloud("No saved game found in the cloud."));
		Assert.Equal(local, File.ReadAllText(SavePath));
	}

	[Fact]
	public void FailedSignInFailsCloudSaveAndLoad()
	{
		try
		{
			NewGame();
			// With sign-in failing, the save shows its failure without a Loading popup and creates
			// no cloud folder, and the load then reports not found rather than could not load.
			GooglePlayConnection.SignInFailsForTest = true;
			UserManager.SaveToCloud();
			Wait(0.2f);
			Assert.Contains("Message: Could not save to the cloud.", Screen());
			Assert.DoesNotContain("Loading...", Screen());
			Tap("OK");
			Assert.False(Directory.Exists(GooglePlaySavedGamesManager.CloudFolder));

			string local = File.ReadAllText(SavePath);
			Assert.False(LoadFromCloud("No saved game found in the cloud."));
			Assert.Equal(local, File.ReadAllText(SavePath));
		}
		finally { GooglePlayConnection.SignInFailsForTest = false; }
	}
}
