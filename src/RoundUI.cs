/*
 * Shows the localized round banner with [a] replaced by the round number, then hides it after
 * about three seconds of frame time.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class RoundUI : MonoBehaviour
{
	[SerializeField]
	private Text _text;

	private float _readyTimer;

	private void Start()
	{

	}

	public void Initialize(int round)
	{
		_readyTimer = 3.0f;
		StartCoroutine(Ready());

		string str = StringManager.GetString("round");
		str = str.Replace("[a]", round.ToString());
		_text.text = str;
	}

	private IEnumerator Ready()
	{
		while(_readyTimer > 0.0f)
		{
			yield return new WaitForEndOfFrame();
			_readyTimer -= Time.deltaTime;
		}

		gameObject.SetActive(false);
	}
}
