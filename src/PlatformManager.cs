/*
 * Wraps Google Play saved games behind static Save and Load calls, which report through the
 * SaveResult and LoadResult events. When the connection is down, the request is parked in static
 * flags along with its key and data, and a connection is started. Once that succeeds, the list of
 * available saves is fetched before the parked request is replayed. Each library callback is
 * subscribed just before its request and unsubscribed inside its handler, so it fires once per
 * request. Initialize must run first, because the static methods use the instance for coroutines
 * and handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using SA.Common.Pattern;

public class PlatformManager : MonoBehaviour
{
    private static PlatformManager _instance = null;

    /// <summary>
    /// Holds the running snapshot-save coroutine.
    /// </summary>
    private static IEnumerator _cloudSave = null;
    /// <summary>
    /// Set while a save or load waits for the connection; cleared by ConnectionResultReceived or
    /// ActionAvailableGameSavesLoaded when they replay or fail the request.
    /// </summary>
    private static bool _saveProcess = false;
    private static bool _loadProcess = false;
    /// <summary>
    /// Key and data of the latest request, replayed after connecting; a later call overwrites them.
    /// </summary>
    private static string _key;
    private static string _data;

    public void Awake()
    {
        // Keeps the object, and the coroutines and handlers it owns, alive across scene loads.
        DontDestroyOnLoad(gameObject);
    }

    public static void Initialize()
    {
        if (_instance == null)
        {
            // Reuses an instance already in the scene before creating a new object.
            _instance = FindObjectOfType(typeof(PlatformManager)) as PlatformManager;
            if (_instance == null)
            {
                GameObject go = new GameObject("PlatformManager", typeof(PlatformManager));
                _instance = go.GetComponent<PlatformManager>();
            }
        }
    }

    public static event Action<bool> SaveResult;
    public static event Action<string, string, bool, bool> LoadResult;

    private static void Connect()
    {
        if (!Singleton<GooglePlayConnection>.Instance.IsConnected)
        {
            // Subscribed only when not yet connected; the handler removes itself once the result
            // arrives.
            GooglePlayConnection.ActionConnectionResultReceived += _instance.ConnectionResultReceived;
            Singleton<GooglePlayConnection>.Instance.Connect();
        }
    }

    public static void Save(string key, string data)
    {
        // Stored before the null check so that a parked request can be replayed after connecting.
        _key = key;
        _data = data;

        if (data == null)
        {
            Debug.LogError( "Null exception!!" );
            SaveResult( false );
            return;
        }

        Debug.Log( "Save to cloud" );
        Debug.Log( "Key : " + key );
        Debug.Log(  "Data : " + data );

        if (Singleton<GooglePlayConnection>.Instance.IsConnected)
        {
            _cloudSave = _instance.MakeScreenshotAndSaveGameData(key, data);
            _instance.StartCoroutine(_cloudSave);
        }
        else
        {
            Debug.Log("Connection first!!!");
            _saveProcess = true;
            Connect();
        }
    }

    private IEnumerator MakeScreenshotAndSaveGameData(string key, string data)
    {
        // ReadPixels copies from the rendered frame, so the coroutine waits for the end of the
        // frame.
        yield return new WaitForEndOfFrame();
        int width = 16;
        int height = 16;
        Texture2D Screenshot = new Texture2D(width, height, TextureFormat.RGB24, false);
        // Copies a 16 by 16 block from the bottom-left of the screen as the snapshot cover image.
        Screenshot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        Screenshot.Apply();

        // The played-time argument is the current UTC time in ticks.
        long totalPlayedTime = System.DateTime.UtcNow.Ticks;

        GooglePlaySavedGamesManager.ActionGameSaveResult += ActionGameSaveResult;
        // The key serves as both snapshot name and description; the result arrives in
        // ActionGameSaveResult.
        Singleton<GooglePlaySavedGamesManager>.Instance.CreateNewSnapshot(key, key, Screenshot, data, totalPlayedTime);

        Destroy(Screenshot);
    }

    private void ActionGameSaveResult(GP_SpanshotLoadResult result)
    {
        GooglePlaySavedGamesManager.ActionGameSaveResult -= ActionGameSaveResult;
        Debug.Log("ActionGameSaveResult: " + result.Message);

        SaveResult(result.IsSucceeded);
    }

    public static void Load(string key)
    {
        _key = key;
        if (Singleton<GooglePlayConnection>.Instance.IsConnected)
        {
            // Searches only the AvailableGameSaves list fetched after connecting, and loads the
            // first snapshot whose title equals the key.
            for (int i = 0; i < Singleton<GooglePlaySavedGamesManager>.Instance.AvailableGameSaves.Count; ++i)
            {
                GP_SnapshotMeta snapshot = Singleton<GooglePlaySavedGamesManager>.Instance.AvailableGameSaves[ i ];

                if ( snapshot != null && snapshot.Title.Equals( key ) )
                {
                    GooglePlaySavedGamesManager.ActionGameSaveLoaded += _instance.ActionGameSaveLoaded;
                    Singleton<GooglePlaySavedGamesManager>.Instance.LoadSpanshotByName(snapshot.Title);
                    return;
                }
            }

            Debug.Log("Not found google play saved data : " + key );

            // A missing key reports an empty title and empty data, with flags true and false.
            LoadResult( string.Empty, string.Empty, true, false );
        }
        else
        {
            _loadProcess = true;
            Connect();
        }
    }

    /// <summary>
    /// Handles the attempt started by Connect: on success it fetches the saves list, and on failure
    /// it reports any parked save or load as failed.
    /// </summary>
    private void ConnectionResultReceived(GooglePlayConnectionResult result)
    {
        GooglePlayConnection.ActionConnectionResultReceived -= ConnectionResultReceived;

        if (result.IsSuccess)
        {
            Debug.Log("Google play service connect success");
            GooglePlaySavedGamesManager.ActionAvailableGameSavesLoaded += ActionAvailableGameSavesLoaded;
            Singleton<GooglePlaySavedGamesManager>.Instance.LoadAvailableSavedGames();
        }
        else
        {
            Debug.Log("Google play service connect failed");

            if (_saveProcess)
            {
                _saveProcess = false;
                SaveResult(false);
            }

            if (_loadProcess)
            {
                _loadProcess = false;
                // Reports the same values as a missing key in Load.
                LoadResult( string.Empty, string.Empty, true, false );
            }
        }

        Debug.Log("Google play serviece connection result message code : " + result.code.ToString());
    }

    private void ActionAvailableGameSavesLoaded(GooglePlayResult res)
    {
        GooglePlaySavedGamesManager.ActionAvailableGameSavesLoaded -= ActionAvailableGameSavesLoaded;

        if (res.IsSucceeded)
        {
            Debug.Log("Google play game saved data load success count : " + Singleton<GooglePlaySavedGamesManager>.Instance.AvailableGameSaves.Count);

            for (int i = 0; i < Singleton<GooglePlaySavedGamesManager>.Instance.AvailableGameSaves.Count; ++i)
            {
                GP_SnapshotMeta snapshot = Singleton<GooglePlaySavedGamesManager>.Instance.AvailableGameSaves[i];
                if (snapshot != null)
                {
                    Debug.Log("Title : " + snapshot.Title);
                    Debug.Log("Description : " + snapshot.Description);
                }
            }

            // Replays the parked requests; each flag is cleared first so that the replay is not
            // repeated.
            if (_saveProcess)
            {
                _saveProcess = false;
                Save(_key, _data);
            }

            if (_loadProcess)
            {
                _loadProcess = false;
                Load(_key);
            }
        }
        else
        {
            Debug.Log("Google play game saved data load failed");

            if (_saveProcess)
            {
                _saveProcess = false;
                SaveResult(false);
            }

            if (_loadProcess)
            {
                _loadProcess = false;
                // A failed list fetch reports flags true and true, unlike a connection failure.
                LoadResult( string.Empty, string.Empty, true, true );
            }
        }
    }

    private void ActionGameSaveLoaded(GP_SpanshotLoadResult result)
    {
        GooglePlaySavedGamesManager.ActionGameSaveLoaded -= ActionGameSaveLoaded;

        Debug.Log("ActionGameSaveLoaded: " + result.Message);

        if ( result.IsSucceeded )
        {
            Debug.Log("Snapshot.Title: " + result.Snapshot.meta.Title);
            Debug.Log("Snapshot.Description: " + result.Snapshot.meta.Description);
            Debug.Log("Snapshot.CoverImageUrl): " + result.Snapshot.meta.CoverImageUrl);
            Debug.Log("Snapshot.stringData: " + result.Snapshot.stringData);
            Debug.Log("Snapshot.LastModifiedTimestamp: " + result.Snapshot.meta.LastModifiedTimestamp);
            Debug.Log("Snapshot.bytes.Length: " + result.Snapshot.bytes.Length);

            // This is the only case where LoadResult carries a title and data, with flags false
            // and true.
            LoadResult( result.Snapshot.meta.Title, result.Snapshot.stringData, false, true );
        }
        else
        {
            if ( LoadResult != null )
            {
                LoadResult( string.Empty, string.Empty, true, true );
            }
        }
    }
}
