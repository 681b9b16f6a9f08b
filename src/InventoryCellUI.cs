/*
 * Shows one owned weapon in the inventory and handles mounting, unmounting and upgrading it.
 * Initialize fills the labels and caches the upgrade cost, which Update compares with the player's
 * food each frame to enable the upgrade button. Mount, Unmount and Upgrade change data through
 * UserManager, save, then refresh the display: Mount and Unmount through InventoryListUI's static
 * methods, and Upgrade by calling Initialize again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class InventoryCellUI : MonoBehaviour
{
	[SerializeField]
	private Image _icon;
	[SerializeField]
	private Text _name;
	[SerializeField]
	private Text _power;
	[SerializeField]
	private Text _distance;
	[SerializeField]
	private Text _time;
	[SerializeField]
	private Text _lv;
	[SerializeField]
	private Text _cost;

	[SerializeField]
	private GameObject _moundButton;
	[SerializeField]
	private Button _upButton;

	public InventoryData _data = null;

	private long _currentCost = 0;

	public void Initialize(InventoryData data)
	{
		_data = data;
		_name.font = StringManager.GetFont();
		_name.text = StringManager.GetString(data._weaponData._name);
		_power.text = data._weaponData.GetPower(data._level).ToString();
		_distance.text = data._weaponData._distance.ToString();
		_time.text = data._weaponData._time.ToString();
		_lv.text = string.Format("LV{0}", _data._level);

		_currentCost = data._weaponData.GetUpgradeCost(data._level);
		_cost.text = Util.IntToCommaString(_currentCost);

		Sprite icon = ResourceManager.LoadSprite("Icon/" + _data._weaponData._name);
		_icon.sprite = icon;

		// The SMG cell registers its mount button with the tutorial under "smg_mount"; each
		// repeated Initialize overwrites the same key.
		if(data._weaponData._name == "SMG" && _moundButton != null)
		{
			Tutorial._buttonDic["smg_mount"] = _moundButton.GetComponent<Button>();
		}
	}

	private void Update()
	{
		if(UserManager.GetFood() >= _currentCost)
		{
			_upButton.interactable = true;
		}
		else
		{
			_upButton.interactable = false;
		}
	}

	public void EnableMountButton(bool enable)
	{
		_moundButton.SetActive(enable);
	}

	public void Mount()
	{
		if(_data == null)
			return;

		UserManager.SetPlayerWeaponData(LobbyScene._currentPlayerIndex, _data);
		UserManager.Save();
		InventoryListUI.ResetMountedCell();
		InventoryListUI.ResetList();
	}

	public void Unmount()
	{
		UserManager.SetPlayerWeaponData(LobbyScene._currentPlayerIndex, null);
		UserManager.Save();
		InventoryListUI.ResetMountedCell();
		InventoryListUI.ResetList();
	}

	public void Upgrade()
	{
		// The cost is recomputed from the current level rather than taken from the cache. When the
		// spend succeeds, the level rises and Initialize redraws the new level and the next cost.
		_currentCost = _data._weaponData.GetUpgradeCost(_data._level);
		if(UserManager.UseFood(_currentCost))
		{
			_data._level += 1;
			UserManager.AddMissionRawData("enchant_weapon", 1);
			UserManager.Save();
			Initialize(_data);
		}
	}
}
