/*
 * Stacks UI popups by giving each one a Canvas sorting order from a counter that only grows, so
 * the newest popup draws on top, and tracks them in a list. Hiding a popup is enough to close it,
 * because Update destroys any tracked popup that is inactive or already gone. Back lets a
 * back-button handler close the top popup. A shared loading overlay is placed above everything
 * each time it is enabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupManager : MonoBehaviour
{
    private Object _okUI;
    private Object _okcancelUI;
    private static GameObject _loadingUI;
    private List<GameObject> _popupList = new List<GameObject>();
    private static PopupManager _instance = null;
    /// <summary>
    /// Next sorting order to hand out: two popups get 10000 and 10001, and a loading overlay
    /// enabled afterwards gets 10002, which covers both.
    /// </summary>
    private int lastSortIndex = 10000;

    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public static void Initialize()
    {
        if (_instance == null)
        {
            _instance = FindObjectOfType(typeof(PopupManager)) as PopupManager;
            if (_instance == null)
            {
                GameObject go = new GameObject("PopupManager", typeof(PopupManager));
                _instance = go.GetComponent<PopupManager>();
            }
        }
    }

    void Start()
    {
    }

    void Update()
    {
        for (int i = 0; i < _popupList.Count; ++i )
        {
            GameObject go = _popupList[ i ];

            if ( go != null )
            {
                // Removing an entry shifts the later ones, so the loop stops and Update calls
                // itself to rescan; each call removes at most one entry, until none is stale.
                if ( !go.activeInHierarchy )
                {
                    _popupList.Remove( go );
                    Destroy( go );
                    
                    Update();
                    break;
                }
            }
            else
            {
                _popupList.Remove( go );
                Update();
                break;
            }
        }
    }

    public static void ResetAll()
    {
        foreach ( GameObject go in _instance._popupList )
        {
            if ( go != null )
            {
                Destroy( go );
            }
        }
        
        _instance._popupList.Clear();
    }

    public int GetCount()
    {
        return _popupList.Count;
    }

    public static bool Back()
    {
        if ( _instance._popupList.Count > 0 )
        {
            // Only the last popup added, which is the topmost, is handled; every popup and the
            // overlay need a Canvas for the sorting comparison.
            GameObject ui = _instance._popupList[ _instance._popupList.Count - 1 ];
            if ( ui != null )
            {
                // An active overlay drawn above the top popup blocks Back, and the press is still
                // reported as handled.
                if ( _loadingUI != null && _loadingUI.activeInHierarchy && ui.GetComponent<Canvas>().sortingOrder < _loadingUI.GetComponent<Canvas>().sortingOrder )
                {
                    return true;
                }

                OkCancelUI okCancel = ui.GetComponent<OkCancelUI>();
                if ( okCancel != null )
                {
                    okCancel.OnClickCancel();
                    return true;
                }

                // Deactivating is enough; the next Update destroys the popup and removes it from
                // the list.
                ui.SetActive( false );
            }

            return true;
        }

        if ( _loadingUI != null && _loadingUI.activeInHierarchy )
        {
            return true;
        }

        // Returns false only when no popup is tracked and the overlay is not showing, which leaves
        // the caller to handle back itself.
        return false;
    }

    public static void EnableLoadingUI()
    {
        if ( _loadingUI == null )
        {
            // Built once under the manager, which persists across scenes, and reused afterwards.
            Object obj = ResourceManager.LoadObject( "UI/LoadingUI" );
            _loadingUI = GameObject.Instantiate( obj ) as GameObject;
            _loadingUI.transform.SetParent( _instance.transform );
            _loadingUI.transform.localPosition = Vector3.zero;
            _loadingUI.transform.localScale = Vector3.one;
            _loadingUI.SetActive( false );
        }


        _loadingUI.SetActive( true );
        _loadingUI.GetComponent<Canvas>().sortingOrder = _instance.lastSortIndex;
        ++_instance.lastSortIndex;
    }

    public static void DisableLoadingUI()
    {
        if ( _loadingUI != null )
        {
            _loadingUI.SetActive( false );
        }
    }

    public static void Popup( GameObject ui )
    {
        ui.GetComponent<Canvas>().sortingOrder = _instance.lastSortIndex;
        ++_instance.lastSortIndex;
        _instance._popupList.Add( ui );
    }

    public static void OKPopup(int id, string msg, PopupCallback callback = null)
    {
        if (_instance._okUI == null)
        {
            // The prefab is loaded on first use and cached for later popups.
            _instance._okUI = ResourceManager.LoadObject( "UI/OkUI" );
        }

        GameObject okUI = GameObject.Instantiate( _instance._okUI ) as GameObject;
        okUI.GetComponent<OkCancelUI>().Initialize( id, msg, callback );
        okUI.transform.localPosition = Vector3.zero;
        okUI.transform.localScale = Vector3.one;
        Popup( okUI );
    }

    public static void OKCancelPopup(int id, string msg, PopupCallback callback)
    {
        if (_instance._okcancelUI == null)
        {
            // Loaded on first use and cached, as in OKPopup.
            _instance._okcancelUI = ResourceManager.LoadObject( "UI/OkCancelUI" );
        }

        GameObject okcancelUI = GameObject.Instantiate( _instance._okcancelUI ) as GameObject;
        okcancelUI.GetComponent<OkCancelUI>().Initialize( id, msg, callback );
        okcancelUI.transform.localPosition = Vector3.zero;
        okcancelUI.transform.localScale = Vector3.one;
        Popup( okcancelUI );
    }
}
