/*
 * Options panel for the sound toggles and cloud save. Each toggle pair shows one of its on/off
 * objects according to SoundManager's flag, both at Start and after each change.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class OptionUI : MonoBehaviour
{
	[SerializeField]
	private GameObject _bgmOn;
	[SerializeField]
	private GameObject _bgmOff;
	[SerializeField]
	private GameObject _effectOn;
	[SerializeField]
	private GameObject _effectOff;

	private void Start()
	{
		_bgmOn.SetActive(SoundManager._enableBGM);
		_bgmOff.SetActive(!SoundManager._enableBGM);
		
		_effectOn.SetActive(SoundManager._enableEffect);
		_effectOff.SetActive(!SoundManager._enableEffect);
	}

	private void Update()
	{

	}

	public void Close()
	{
		gameObject.SetActive(false);
	}

	public void SaveToCloud()
	{
		PopupManager.OKCancelPopup(0, "ask_save", SaveCloudCallback);
	}

	public void ChangeBGM(bool enable)
	{
		SoundManager.EnableBGM(enable);
		SoundManager.Save();

		// The display reads the flag back from SoundManager after the change instead of using the
		// argument.
		_bgmOn.SetActive(SoundManager._enableBGM);
		_bgmOff.SetActive(!SoundManager._enableBGM);
	}

	public void ChangeEffect(bool enable)
	{
		SoundManager.EnableEffect(enable);
		SoundManager.Save();

		_effectOn.SetActive(SoundManager._enableEffect);
		_effectOff.SetActive(!SoundManager._enableEffect);
	}
	
	public void SaveCloudCallback(int id, string buttonName)
	{
		// Only the "ok" answer acts: the cloud_save mission counter is bumped and saved locally
		// before the cloud save starts.
		if(buttonName == "ok")
		{
			UserManager.AddMissionRawData("cloud_save", 1);
			UserManager.Save();
			UserManager.SaveToCloud();
		}
	}
}
