/*
 * Boot scene that initializes the managers, waits for the logo animation to end, then loads
 * LobbyScene asynchronously. On a first run it first shows a popup. Choosing ok tries a cloud load
 * whose result arrives through LoadFinish, while any other button saves and moves straight on.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class LoadingScene : MonoBehaviour
{
    [SerializeField]
    private Text _process;
    [SerializeField]
    private Animator _ani;

    // Use this for initialization
    private void Awake()
    {
        PlatformManager.Initialize();
        SoundManager.Initialize();
        StringManager.Initialize();
        DataManager.Initialize();
        PopupManager.Initialize();
        UserManager.Initialize();
        AdManager.Initialize();
        PurchaseManager.Initialize();
    }

    void Start()
    {
        SoundManager._listener = Camera.main.GetComponent<AudioListener>();
        
        StartCoroutine(LogoPlay());
    }

    IEnumerator LogoPlay()
    {
        // Keeps the progress label blank until scene loading starts.
        _process.text = string.Empty;

        while(true)
        {
            var info = _ani.GetCurrentAnimatorStateInfo(0);
            // Ends when layer 0 reaches the idle state or when its current state has played
            // through once, at normalized time 1.
            if(info.IsName("idle") || info.normalizedTime >= 1.0f)
            {
                break;
            }
            yield return null;
        }

        if (UserManager._first)
        {
            var g = ResourceManager.Load("UI/NewgameUI", null, Vector3.zero);
            g.GetComponent<OkCancelUI>().Initialize(0, string.Empty, LoadPopupCallback);
            PopupManager.Popup(g);
            yield break;
        }

        StartCoroutine(LoadNewScene());
    }

    IEnumerator LoadNewScene()
    {
        AsyncOperation async = SceneManager.LoadSceneAsync("LobbyScene");

        while (!async.isDone)
        {
            // Shows progress as a truncated whole percent, so a progress of 0.456 shows as 45%.
            _process.text = ((int)(async.progress * 100.0f)).ToString() + "%";
            yield return null;
        }
    }

    public void LoadPopupCallback(int id, string buttonName)
    {
        if (buttonName == "ok")
        {
            // Subscribes before starting the cloud load so that the result is not missed.
            UserManager.OnLoadFinish += LoadFinish;
            UserManager.LoadFromCloud();
        }
        else
        {
            UserManager.Save();
            StartCoroutine(LoadNewScene());
        }
    }

    //----------------------------------------------------------------------------------------------
    public void LoadFinish(bool success)
    {
        // Unsubscribes first so that repeated attempts do not stack handlers. On failure the same
        // popup is shown again, letting the player retry or skip.
        UserManager.OnLoadFinish -= LoadFinish;

        if (success)
        {
            UserManager.Load();
            StartCoroutine(LoadNewScene());
        }
        else
        {
            var g = ResourceManager.Load("UI/NewgameUI", null, Vector3.zero);
            g.GetComponent<OkCancelUI>().Initialize(0, string.Empty, LoadPopupCallback);
            PopupManager.Popup(g);
        }
    }
}
