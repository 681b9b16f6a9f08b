/*
 * Shows the boss warning when Initialize is called: it plays the alarm sound, then hides itself
 * after about five seconds of frame time.
 */
using UnityEngine;
using System.Collections;

public class BossAlertUI : MonoBehaviour
{
	private float _readyTimer;

	private void Start()
	{

	}

	public void Initialize()
	{
		_readyTimer = 5.0f;
		StartCoroutine(Ready());
		SoundManager.PlayEffect("Sound/boss_alarm");
	}

	private IEnumerator Ready()
	{
		while (_readyTimer > 0.0f)
		{
			yield return new WaitForEndOfFrame();
			_readyTimer -= Time.deltaTime;
		}

		gameObject.SetActive(false);
	}
}
