/*
 * Registers this object's Button under _name in Tutorial's shared dictionary, replacing any
 * earlier entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialButton : MonoBehaviour
{
    public string _name;

	void Awake ()
    {
        if (_name.Length == 0)
            return;

        var b = GetComponent<Button>();
        if (b == null)
            return;

        Tutorial._buttonDic[_name] = b;
	}
}
