/*
 * Walks the player through a fixed list of button names, moving the finger object over each step's
 * button. TutorialButton registers buttons in the static _buttonDic during Awake. Next picks the
 * current step, and FingureClick clicks that button and advances after a 0.1-second pause. Update
 * keeps the finger on the button while it moves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour
{
    /// <summary>
    /// This is static, so entries outlive this object, and a later registration under the same name
    /// replaces the earlier one.
    /// </summary>
    public static Dictionary<string, Button> _buttonDic = new Dictionary<string, Button>();
    public static List<string> _stepList = new List<string>();

    public GameObject _fingure;

    private int _currentStep;
    private bool _enableClick = true;

    private void Start()
    {
        _stepList.Clear();
        _stepList.Add("armory");
        _stepList.Add("smg_buy");
        _stepList.Add("ok");
        _stepList.Add("armory_close");
        _stepList.Add("smg_mount");
        _stepList.Add("play");
        Next();
    }

    public void Next()
    {
        // Past the last step the tutorial hides itself. Empty or unregistered names are skipped by
        // recursing with the next index.
        if (_currentStep >= _stepList.Count)
        {
            gameObject.SetActive(false);
            return;
        }

        var buttonName = _stepList[_currentStep];
        if (buttonName.Length == 0)
        {
            _currentStep++;
            Next();
            return;
        }

        if (_buttonDic.ContainsKey(buttonName) == false)
        {
            Debug.Log("Button is null : " + buttonName);
            _currentStep++;
            Next();
            return;
        }

        var b = _buttonDic[buttonName];
        var pos = b.transform.position;
        _fingure.transform.position = pos;
    }

    private void Update()
    {
        if (_currentStep >= _stepList.Count)
            return;

        var buttonName = _stepList[_currentStep];
        if (buttonName.Length == 0)
            return;

        if (_buttonDic.ContainsKey(buttonName) == false)
            return;

        var b = _buttonDic[buttonName];
        // Skips destroyed or hidden buttons and leaves the finger where it was.
        if (b == null || b.gameObject.activeInHierarchy == false)
            return;

        var pos = b.transform.position;
        _fingure.transform.position = pos;
    }

    public void FingureClick()
    {
        if (_enableClick == false)
            return;

        var buttonName = _stepList[_currentStep];
        if (buttonName.Length == 0)
            return;

        if (_buttonDic.ContainsKey(buttonName) == false)
        {
            Debug.Log("Button is null : " + buttonName);
            _currentStep++;
            Next();
            return;
        }

        var b = _buttonDic[buttonName];
        b.onClick.Invoke();

        StartCoroutine(NextStep());
    }

    IEnumerator NextStep()
    {
        // Clicks are ignored during the pause so that one step cannot be advanced twice.
        _enableClick = false;

        yield return new WaitForSeconds(0.1f);

        _currentStep++;
        Next();
        _enableClick = true;
    }
}
