/*
 * Plays music and sound effects through two AudioSources on one persistent object, and gates both
 * through the static flags _enableBGM and _enableEffect. Initialize creates the object and its
 * sources once, then reads the flags from the encrypted option file through Util. Save writes the
 * flags back and is the only step that stores a change. PlayBGM remembers the last request even
 * while music is off, so EnableBGM(true) can resume it.
 */
using UnityEngine;
using System;
using System.Xml;

//========================================
// Plays the music and the sound effects through the manager's AudioSources,
// and keeps the music/effect options in a small file
//========================================
public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// A file name under Application.persistentDataPath, read and written through Util's encrypted
    /// helpers.
    /// </summary>
    private static string OPTION_FILE = "option.dat";

    private static SoundManager _instance = null;

    // The scene's listener; the manager follows it so its sounds are heard where the camera is.
    public static AudioListener _listener;

    public static bool _enableBGM = true;
    public static bool _enableEffect = true;

    private AudioSource _bgmSource;
    private AudioSource _effectSource;

    // The last music asked for, started again when music is turned back on
    private string _bgmPath;
    private bool _bgmLoop;

    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public static void Initialize()
    {
        if (_instance == null)
        {
            _instance = FindObjectOfType(typeof(SoundManager)) as SoundManager;
            if (_instance == null)
            {
                GameObject go = new GameObject("SoundManager", typeof(SoundManager));
                _instance = go.GetComponent<SoundManager>();
            }

            // Both sources are added together, only when the music source is not set yet.
            if (_instance._bgmSource == null)
            {
                _instance._bgmSource = _instance.gameObject.AddComponent<AudioSource>();
                _instance._effectSource = _instance.gameObject.AddComponent<AudioSource>();
            }

            // Load resets the flags, so a value set before the first Initialize is replaced by the
            // file's or by true.
            Load();
        }
    }

    void Update()
    {
        if (_listener != null)
        {
            transform.position = _listener.transform.position;
        }
    }

    //--------------------------------
    // Options
    //--------------------------------
    private static void Load()
    {
        // No file yet: both on.
        _enableBGM = true;
        _enableEffect = true;

        string xml = Util.ReadStringFromFile(OPTION_FILE);
        if (xml == null)
        {
            return;
        }

        XmlDocument doc = new XmlDocument();
        // With no resolver, the parser fetches no external DTDs or entities while reading the
        // file.
        doc.XmlResolver = null;
        doc.LoadXml(xml);

        XmlElement root = doc["option"];
        // The attributes hold bool.ToString text such as "True", as written by Save.
        _enableBGM = Convert.ToBoolean(root.GetAttribute("bgm"));
        _enableEffect = Convert.ToBoolean(root.GetAttribute("effect"));
    }

    public static void Save()
    {
        XmlDocument doc = new XmlDocument();
        XmlElement root = doc.CreateElement("option");
        doc.AppendChild(root);

        root.SetAttribute("bgm", _enableBGM.ToString());
        root.SetAttribute("effect", _enableEffect.ToString());

        // Stored as a single element, for example <option bgm="True" effect="False" />, then
        // encrypted by Util.
        Util.WriteStringToFile(doc.OuterXml, OPTION_FILE);
    }

    //--------------------------------
    // Music stops when turned off and starts again when turned on
    //--------------------------------
    public static void EnableBGM(bool enable)
    {
        // Changes the flag in memory only; Save must run for it to persist.
        _enableBGM = enable;

        Initialize();
        if (enable)
        {
            if (_instance._bgmPath != null)
            {
                // PlayBGM does not restart a clip that is still playing.
                PlayBGM(_instance._bgmPath, _instance._bgmLoop);
            }
        }
        else
        {
            _instance._bgmSource.Stop();
        }
    }

    public static void EnableEffect(bool enable)
    {
        _enableEffect = enable;

        Initialize();
        if (!enable)
        {
            _instance._effectSource.Stop();
        }
    }

    //--------------------------------
    // Play
    //--------------------------------
    public static void PlayBGM(string path, bool loop)
    {
        Initialize();

        // Stored before the enable check, so music requested while muted starts when
        // EnableBGM(true) runs.
        _instance._bgmPath = path;
        _instance._bgmLoop = loop;

        if (!_enableBGM)
        {
            return;
        }

        AudioClip clip = Resources.Load<AudioClip>(path);
        // A path that loads no clip leaves the current music playing.
        if (clip == null)
        {
            return;
        }

        AudioSource source = _instance._bgmSource;
        // the same music keeps playing instead of starting over
        if (source.clip == clip && source.isPlaying)
        {
            return;
        }

        source.Stop();
        source.clip = clip;
        source.loop = loop;
        source.Play();
    }

    public static void PlayEffect(string path)
    {
        // Checked before loading, so no clip is loaded while effects are off.
        if (!_enableEffect)
        {
            return;
        }

        Initialize();
        PlayEffect(Resources.Load<AudioClip>(path));
    }

    public static void PlayEffect(AudioClip clip)
    {
        if (!_enableEffect || clip == null)
        {
            return;
        }

        Initialize();
        // PlayOneShot lets effects overlap on the one source, and EnableEffect(false) stops all of
        // them together.
        _instance._effectSource.PlayOneShot(clip);
    }
}
