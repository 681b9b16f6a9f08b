/*
 * Shows one mission with its title, reward and progress, and lets the player claim the reward. The
 * cell has an unclaimed look (_on) and a claimed look (_off). For unclaimed missions, ResetInfo
 * also chooses between the claimable and in-progress button states by comparing UserManager's
 * progress counter with the mission's target count. Get pays the reward only once and only when
 * the target is met, then saves and redraws.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionCellUI : MonoBehaviour
{
	[SerializeField]
	private GameObject _on;
	[SerializeField]
	private GameObject _off;

	[SerializeField]
	private Text _titleOn;
	[SerializeField]
	private Text _titleOff;

	[SerializeField]
	private Button _get;

	[SerializeField]
	private Text _rewardOn;
	[SerializeField]
	private Text _rewardOff;

	[SerializeField]
	private Image _process;
	[SerializeField]
	private Text _processNum;

	[SerializeField]
	private GameObject _getTextEnable;
	[SerializeField]
	private GameObject _getTextDisable;

	private MissionData _data = null;

	private void Start()
	{
		
	}

	public void Initialize(MissionData data)
	{
		_data = data;
		
		// The localized template has [a] replaced by the target count. For missions tied to a
		// weapon, [b] is replaced by that weapon's name; if the weapon is not found, [b] stays in
		// the text.
		string title = StringManager.GetString("mission_" + _data._type);
		title = title.Replace("[a]", Util.IntToCommaString(_data._count));

		if(_data._name.Length > 0)
		{
			WeaponData weaponData = DataManager.GetWeaponData(_data._name);
			if(weaponData != null)
			{
				title = title.Replace("[b]", StringManager.GetString(weaponData._name));
			}
		}

		_titleOn.font = StringManager.GetFont();
		_titleOn.text = title;

		_titleOff.font = StringManager.GetFont();
		_titleOff.text = title;

		_rewardOn.text = Util.IntToCommaString(_data._reward);
		_rewardOff.text = _rewardOn.text;

		ResetInfo();
	}

	/// <summary>
	/// True only for a mission whose target is met but whose reward is still unclaimed; MissionUI
	/// uses this to order the cells.
	/// </summary>
	public bool IsFirstView()
	{
		if(UserManager.IsMissionGetReward(_data._id))
			return false;

		int current = UserManager.GetMissionRawData(_data._type, _data._name);
		if(current < _data._count)
			return false;

		return true;
	}

	public void ResetInfo()
	{
		if(UserManager.IsMissionGetReward(_data._id))
		{
			_on.SetActive(false);
			_off.SetActive(true);

			_get.interactable = false;
			_process.transform.localScale = new Vector3(1, 1, 1);
			_processNum.text = string.Empty;
		}
		else
		{
			_on.SetActive(true);
			_off.SetActive(false);

			int current = UserManager.GetMissionRawData(_data._type, _data._name);
			if(current >= _data._count)
			{
				_get.interactable = true;
				_getTextEnable.SetActive(true);
				_getTextDisable.SetActive(false);

				_process.transform.localScale = new Vector3(1, 1, 1);
				_processNum.text = string.Format("{0}/{0}", _data._count);
			}
			else
			{
				_get.interactable = false;
				_getTextEnable.SetActive(false);
				_getTextDisable.SetActive(true);

				// Example: 3 of 10 gives a bar scaled to 0.3 and the text "3/10".
				float rate = (float)current / _data._count;
				_process.transform.localScale = new Vector3(rate, 1, 1);
				_processNum.text = string.Format("{0}/{1}", current, _data._count);
			}
		}
	}

	public void Get()
	{
		if(UserManager.IsMissionGetReward(_data._id))
			return;

		int current = UserManager.GetMissionRawData(_data._type, _data._name);
		if(current < _data._count)
			return;

		UserManager.AddMissionGetList(_data._id);
		UserManager.AddFood(_data._reward);
		UserManager.Save();

		ResetInfo();
	}
}
