using UnityEngine;
using System.Collections.Generic;
using LitJson;

//========================================
// The game's texts: the string table (Resources Data/strings, {"key": "text"}) and the font
//========================================
public class StringManager : MonoBehaviour
{
    private static string TABLE_PATH = "Data/strings";
    private static string FONT_PATH = "Font/GameFont";

    private static StringManager _instance = null;

    private Dictionary<string, string> _stringList = new Dictionary<string, string>();
    private Font _font;

    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    // Loads the table once; later calls do nothing.
    public static void Initialize()
    {
        if (_instance == null)
        {
            _instance = FindObjectOfType(typeof(StringManager)) as StringManager;
            if (_instance == null)
            {
                GameObject go = new GameObject("StringManager", typeof(StringManager));
                _instance = go.GetComponent<StringManager>();
            }

            _instance.Load();
        }
    }

    private void Load()
    {
        TextAsset asset = Resources.Load<TextAsset>(TABLE_PATH);
        Dictionary<string, string> table = JsonMapper.ToObject<Dictionary<string, string>>(asset.text);
        foreach (KeyValuePair<string, string> pair in table)
        {
            _stringList[pair.Key] = pair.Value;
        }
    }

    //--------------------------------
    // The text of key, or key itself when the table has no such key
    // (callers may pass text that is already built)
    //--------------------------------
    public static string GetString(string key)
    {
        Initialize();

        string text;
        if (_instance._stringList.TryGetValue(key, out text))
        {
            return text;
        }

        return key;
    }

    //--------------------------------
    public static Font GetFont()
    {
        Initialize();

        if (_instance._font == null)
        {
            _instance._font = Resources.Load<Font>(FONT_PATH);
        }

        return _instance._font;
    }
}
