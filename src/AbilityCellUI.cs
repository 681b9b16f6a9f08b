/*
 * Shows one skill as a list row with two alternative layouts: "on" while the skill can still be
 * upgraded and "off" once it reaches its maximum level. Initialize must run first, since every
 * other method reads the SkillData it stores. It fills the fixed name and icon, then calls
 * ResetInfo, which picks the layout, writes the level and description, and caches the next upgrade
 * cost. Update compares that cached cost with the player's food every frame to enable the buy
 * button. Buy spends the food, upgrades, saves and calls ResetInfo again.
 */
using UnityEngine;
using UnityEngine.UI;

public class AbilityCellUI : MonoBehaviour
{
	[SerializeField]
	private GameObject 	_on;
	[SerializeField]
	private GameObject	_off;
	
	[SerializeField]
	private Image		_iconOn;
	[SerializeField]
	private Image		_iconOff;
	
	[SerializeField]
	private Text		_nameOn;
	[SerializeField]
	private Text		_nameOff;
	
	[SerializeField]
	private Text		_infoOn;
	[SerializeField]
	private Text		_infoOff;
	
	[SerializeField]
	private Text		_lvOn;
	[SerializeField]
	private Text		_lvOff;
	
	[SerializeField]
	private Button 		_buy;
	[SerializeField]
	private Text 		_cost;
	
	SkillData 			_data;
	
	/// <summary>
	/// Cost of the next level, read by Update. It stays 0 until ResetInfo runs and is not refreshed
	/// while the skill is at its maximum level.
	/// </summary>
	private long		_currentCost = 0;
	
	void Start()
	{
	}
	
	public void Initialize(SkillData data)
	{
		_data = data;
		
		_nameOn.font 	= StringManager.GetFont();
		_nameOff.font 	= StringManager.GetFont();
		_infoOn.font 	= StringManager.GetFont();
		_infoOff.font 	= StringManager.GetFont();
		
		_nameOn.text 	= StringManager.GetString("skill_" + _data._id);
		_nameOff.text 	= _nameOn.text;
		
		_iconOn.sprite 	= ResourceManager.LoadSprite("Icon/skill_" + _data._id);
		_iconOff.sprite = 	_iconOn.sprite;
		
		ResetInfo();
	}
	
	public void ResetInfo()
	{
		int level = UserManager.GetSkillLevel((SKILL)_data._id);
		string source = StringManager.GetString("skill_info_" + _data._id);

		if(level >= _data._max)
		{
			_on.SetActive(false);
			_off.SetActive(true);

			// "[a]" in the description becomes the skill value with at most two decimals, e.g.
			// 12.5 shows "12.5", 3.0 shows "3" and 1.256 shows "1.26".
			_infoOff.text = source.Replace("[a]",string.Format("{0:0.##}",_data.GetValue(level)));
			_lvOff.text = string.Format("LV {0}",level);
		}
		else
		{
			_on.SetActive(true);
			_off.SetActive(false);

			_infoOn.text = source.Replace("[a]",string.Format("{0:0.##}",_data.GetValue(level)));
			_lvOn.text = string.Format("LV {0}",level);

			_currentCost = _data.GetCost(level);
			_cost.text = Util.IntToCommaString(_currentCost);
		}
	}
	
	void Update()
	{
		if(_buy.gameObject.activeInHierarchy == true)
		{
			if(_currentCost <= UserManager.GetFood())
			{
				if(_buy.interactable == false) _buy.interactable = true;
			}
			else
			{
				if(_buy.interactable == true) _buy.interactable = false;
			}
		}
	}
	
	public void Buy()
	{
		// The level is read again instead of trusting the cached cost, so a skill already at its
		// maximum is never charged; food is spent and the upgrade applied only when UseFood
		// reports success.
		int level = UserManager.GetSkillLevel((SKILL)_data._id);
		if(level >= _data._max)
		{
			return;
		}
		_currentCost = _data.GetCost(level);
		
		if(UserManager.UseFood(_currentCost) == true)
		{
			UserManager.AddMissionRawData("upgrade_ability",1);

			UserManager.UpgradeSkill((SKILL)_data._id);
			UserManager.Save();
			
			ResetInfo();
		}
	}
}
