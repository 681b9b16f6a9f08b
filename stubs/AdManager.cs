// Stand-in for the game's ad service (rewarded video ads and the house ad). It only prints that an ad was
// shown; a rewarded ad is reported as watched to the end, on a later frame as a real one is.
using System;
using System.Collections;
using UnityEngine;

public class AdManager : MonoBehaviour
{
	private static AdManager _instance;

	// Makes the service object (DontDestroyOnLoad; made again after an engine reset).
	public static void Initialize()
	{
		if (_instance == null)
		{
			GameObject go = new GameObject("AdManager");
			DontDestroyOnLoad(go);
			_instance = go.AddComponent<AdManager>();
		}
	}

	// Shows a rewarded ad; callback(true) when it was watched to the end.
	public static void ShowAd(Action<bool> callback)
	{
		Initialize();
		Debug.Log("Ad (stand-in): rewarded ad shown");
		_instance.StartCoroutine(_instance.Finish(callback));
	}

	// Shows the house ad (the game's own promotion); it gives nothing.
	public static void ShowHouseAD()
	{
		Debug.Log("Ad (stand-in): house ad shown");
	}

	private IEnumerator Finish(Action<bool> callback)
	{
		yield return null;
		Debug.Log("Ad (stand-in): rewarded ad watched to the end");
		if (callback != null)
			callback(true);
	}
}
