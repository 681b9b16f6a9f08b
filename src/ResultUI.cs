/*
 * End-of-game result screen that shows the round, play time, kill total and points, rolls a random
 * ad multiplier and fades itself in. Watching an ad pays the points again, times the multiplier
 * minus one, raised by the AD_BONUS skill percentage. It then shows a popup, and closing that
 * popup returns to the lobby scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ResultUI : MonoBehaviour
{
	[SerializeField]
	private Text _stage;
	[SerializeField]
	private Text _time;
	[SerializeField]
	private Text _kill;
	[SerializeField]
	private Text _point;
	[SerializeField]
	private Text _adValue;
	[SerializeField]
	private Text _adPoint;

	[SerializeField]
	private CanvasGroup _group;

	private GameSecurity.SInt32 _ad;

	private float _visibility;

	private void Start()
	{
	}

	public void Initialize()
	{
		// Weighted roll on 0 to 99: 40% for x2, 40% for x3, 15% for x4 and 5% for x5.
		int rand = Random.Range(0, 100);

		if(rand < 40)
		{
			_ad = 2;
		}
		else if(rand < 80)
		{
			_ad = 3;
		}
		else if(rand < 95)
		{
			_ad = 4;
		}
		else
		{
			_ad = 5;
		}

		string killString = StringManager.GetString("result_kill");
		killString = killString.Replace("[a]", Util.IntToCommaString(UserManager._normalKillCount + UserManager._specialKillCount + UserManager._bossKillCount));
		_kill.text = killString;

		string stageString = StringManager.GetString("result_round");
		stageString = stageString.Replace("[a]", Util.IntToCommaString(PlayScene.GetViewRound()));
		_stage.text = stageString;

		string timeString = StringManager.GetString("result_time");
		timeString = timeString.Replace("[a]", Util.SecTimeToStringHMS(UserManager._playTime));
		_time.text = timeString;

		_point.text = Util.IntToCommaString(UserManager._lastPoint);

		_adValue.text = "X" + _ad.ToString();

		if(_adPoint != null)
		{
			_adPoint.text = Util.IntToCommaString(UserManager._lastPoint * _ad);
		}

		_group.alpha = 0;
		_visibility = 0;
	}

	private void Update()
	{
		// Alpha climbs by frame time and caps at 1, so the fade takes about one second.
		_visibility += Time.deltaTime;
		if(_visibility > 1.0f)
			_visibility = 1.0f;

		_group.alpha = _visibility;
	}

	public void ViewAD()
	{
		AdManager.ShowAd(AdCallback);
	}

	public void AdCallback(bool success)
	{
		if(success)
		{
			// Example: x3 with a skill value of 10 gives 2 + 0.2 = 2.2. With 1,000 last points the
			// player gains 2,200, and the popup shows 3,200, the total including the original
			// points.
			float addValue = _ad - 1.0f;
			addValue += addValue * UserManager.GetSkillValue(SKILL.AD_BONUS) / 100f;
			int addPoint = (int)(UserManager._lastPoint * addValue);

			UserManager.AddFood(addPoint);
			if(_ad == 5)
				UserManager.AddMissionRawData("ad_view_5x", 1);
			UserManager.AddMissionRawData("ad_view", 1);
			UserManager.Save();

			string str = StringManager.GetString("ad_success");
			str = str.Replace("[a]", Util.IntToCommaString(addPoint + UserManager._lastPoint));
			PopupManager.OKPopup(0, str, AdSuccessCallback);
		}
	}

	public void AdSuccessCallback(int id, string buttonName)
	{
		Close();
	}

	public void Close()
	{
		PopupManager.EnableLoadingUI();

		SceneManager.LoadScene("LobbyScene");
	}
}
