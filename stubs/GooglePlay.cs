// Stand-in for the Google Play Games plugin (sign-in and saved games) that PlatformManager uses for the
// cloud save and load. Sign-in succeeds unless a test sets GooglePlayConnection.SignInFailsForTest.
// Each snapshot is a file named after it in GooglePlaySavedGamesManager.CloudFolder, holding its data, so a
// save made in one run is found by a load in a later one. Answers come on a later frame, as the real ones do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace SA.Common.Pattern
{
	// One service object per type, on a DontDestroyOnLoad object. It is made again after the engine was
	// reset (the old object then compares == null), so a reset also drops the connection.
	public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T _instance;

		public static T Instance
		{
			get
			{
				if (_instance == null)
				{
					GameObject go = new GameObject(typeof(T).Name);
					DontDestroyOnLoad(go);
					_instance = go.AddComponent<T>();
				}
				return _instance;
			}
		}

		// Runs answer on a later frame.
		protected void Later(Action answer)
		{
			StartCoroutine(AnswerLater(answer));
		}

		private IEnumerator AnswerLater(Action answer)
		{
			yield return null;
			answer();
		}
	}
}

public enum GP_ConnectionResultCode { SUCCESS, SIGN_IN_FAILED }

public class GooglePlayConnectionResult { public bool IsSuccess; public GP_ConnectionResultCode code; }

public class GooglePlayResult { public bool IsSucceeded; }

public class GP_SnapshotMeta
{
	public string Title = string.Empty;
	public string Description = string.Empty;
	public string CoverImageUrl = string.Empty;
	// Milliseconds since 1970 (UTC) of the last write.
	public long LastModifiedTimestamp;
}

public class GP_Snapshot
{
	public GP_SnapshotMeta meta = new GP_SnapshotMeta();
	public string stringData = string.Empty;
	public byte[] bytes = new byte[0];
}

public class GP_SpanshotLoadResult
{
	public bool IsSucceeded;
	public string Message = string.Empty;
	public GP_Snapshot Snapshot;
}

public class GooglePlayConnection : SA.Common.Pattern.Singleton<GooglePlayConnection>
{
	// For tests: when true, sign-in is answered as failed.
	public static bool SignInFailsForTest = false;

	public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

	public bool IsConnected { get; private set; }

	public void Connect()
	{
		Debug.Log("Google Play (stand-in): signing in");
		Later(() =>
		{
			GooglePlayConnectionResult result = new GooglePlayConnectionResult();
			result.IsSuccess = !SignInFailsForTest;
			result.code = result.IsSuccess ? GP_ConnectionResultCode.SUCCESS : GP_ConnectionResultCode.SIGN_IN_FAILED;
			IsConnected = result.IsSuccess;
			if (ActionConnectionResultReceived != null)
				ActionConnectionResultReceived(result);
		});
	}
}

public class GooglePlaySavedGamesManager : SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>
{
	private static string _cloudFolder;

	// The folder that holds the snapshots; "cloud" in the working directory unless set.
	public static string CloudFolder
	{
		get { return _cloudFolder ?? Path.GetFullPath("cloud"); }
		set { _cloudFolder = value; }
	}

	public static event Action<GooglePlayResult> ActionAvailableGameSavesLoaded;
	public static event Action<GP_SpanshotLoadResult> ActionGameSaveResult;
	public static event Action<GP_SpanshotLoadResult> ActionGameSaveLoaded;

	// Filled by LoadAvailableSavedGames; a snapshot saved afterwards is added to it.
	public List<GP_SnapshotMeta> AvailableGameSaves = new List<GP_SnapshotMeta>();

	public void LoadAvailableSavedGames()
	{
		Later(() =>
		{
			AvailableGameSaves.Clear();
			if (Directory.Exists(CloudFolder))
			{
				List<string> files = new List<string>(Directory.GetFiles(CloudFolder));
				files.Sort(StringComparer.Ordinal);
				foreach (string file in files)
					AvailableGameSaves.Add(MetaOf(file));
			}

			GooglePlayResult result = new GooglePlayResult();
			result.IsSucceeded = true;
			if (ActionAvailableGameSavesLoaded != null)
				ActionAvailableGameSavesLoaded(result);
		});
	}

	// The cover and the played time are not kept.
	public void CreateNewSnapshot(string name, string description, Texture2D cover, string data, long playedTime)
	{
		Later(() =>
		{
			GP_SpanshotLoadResult result = new GP_SpanshotLoadResult();
			Directory.CreateDirectory(CloudFolder);
			File.WriteAllText(FileOf(name), data ?? string.Empty);
			result.IsSucceeded = true;
			result.Message = "Snapshot saved: " + name;
			result.Snapshot = SnapshotOf(FileOf(name));
			AvailableGameSaves.RemoveAll(m => m.Title == name);
			AvailableGameSaves.Add(result.Snapshot.meta);
			if (ActionGameSaveResult != null)
				ActionGameSaveResult(result);
		});
	}

	public void LoadSpanshotByName(string name)
	{
		Later(() =>
		{
			GP_SpanshotLoadResult result = new GP_SpanshotLoadResult();
			try
			{
				if (!File.Exists(FileOf(name)))
					throw new FileNotFoundException("no snapshot named " + name);
				result.Snapshot = SnapshotOf(FileOf(name));
				result.IsSucceeded = true;
				result.Message = "Snapshot loaded: " + name;
			}
			catch (Exception e)
			{
				result.IsSucceeded = false;
				result.Message = "Snapshot not loaded: " + e.Message;
			}
			if (ActionGameSaveLoaded != null)
				ActionGameSaveLoaded(result);
		});
	}

	private static string FileOf(string name)
	{
		return Path.Combine(CloudFolder, name);
	}

	private static GP_SnapshotMeta MetaOf(string file)
	{
		GP_SnapshotMeta meta = new GP_SnapshotMeta();
		meta.Title = Path.GetFileName(file);
		meta.LastModifiedTimestamp = new DateTimeOffset(File.GetLastWriteTimeUtc(file)).ToUnixTimeMilliseconds();
		return meta;
	}

	private static GP_Snapshot SnapshotOf(string file)
	{
		GP_Snapshot snapshot = new GP_Snapshot();
		snapshot.bytes = File.ReadAllBytes(file);
		snapshot.stringData = Encoding.UTF8.GetString(snapshot.bytes);
		snapshot.meta = MetaOf(file);
		return snapshot;
	}
}
