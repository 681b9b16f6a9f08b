/*
 * Shop cell for buying one weapon type. Initialize fills the same name, description, stats and
 * icon into both the _on and _off panels. ResetInfo chooses the panel from how many of the weapon
 * the player owns and caches the next price, which Update compares with the player's food each
 * frame to enable the buy button. Buying asks for confirmation first and completes in BuyCallback.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponCellUI : MonoBehaviour
{
	[SerializeField]
	private GameObject _on;
	[SerializeField]
	private GameObject _off;
	[SerializeField]
	private Image _iconOn;
	[SerializeField]
	private Image _iconOff;
	[SerializeField]
	private Text _nameOn;
	[SerializeField]
	private Text _nameOff;
	[SerializeField]
	private Text _infoOn;
	[SerializeField]
	private Text _infoOff;
	[SerializeField]
	private Text _powerOn;
	[SerializeField]
	private Text _powerOff;
	[SerializeField]
	private Text _distanceOn;
	[SerializeField]
	private Text _distanceOff;
	[SerializeField]
	private Text _timeOn;
	[SerializeField]
	private Text _timeOff;

	[SerializeField]
	private Text _price;
	[SerializeField]
	private Button _buyButton;

	private WeaponData _data;

	private long _currentCost = 0;

	private void Start()
	{
	}

	public void Initialize(WeaponData data)
	{
		_data = data;
		_nameOn.font = StringManager.GetFont();
		_infoOn.font = StringManager.GetFont();

		_nameOff.font = StringManager.GetFont();
		_infoOff.font = StringManager.GetFont();


		_nameOff.text = StringManager.GetString(_data._name);
		_infoOff.text = StringManager.GetString(_data._name + "_info");

		_nameOn.text = StringManager.GetString(_data._name);
		_infoOn.text = StringManager.GetString(_data._name + "_info");

		_powerOn.text = _data._power.ToString();
		_distanceOn.text = _data._distance.ToString();
		_timeOn.text = _data._time.ToString();

		_powerOff.text = _data._power.ToString();
		_distanceOff.text = _data._distance.ToString();
		_timeOff.text = _data._time.ToString();

		Sprite icon = ResourceManager.LoadSprite("Icon/" + _data._name);
		_iconOn.sprite = icon;
		_iconOff.sprite = icon;

		if(data._name == "SMG")
		{
			// The SMG cell exposes its buy button to the tutorial under "smg_buy".
			Tutorial._buttonDic["smg_buy"] = this._buyButton;
		}
	}

	public void ResetInfo()
	{
		// Six or more owned shows the _off panel; below that, the price comes from the owned
		// count. Initialize does not call this method, so _currentCost stays 0 until ResetInfo
		// runs.
		int inventoryCount = UserManager.GetWeaponCount(_data);
		if(inventoryCount >= 6)
		{
			_on.SetActive(false);
			_off.SetActive(true);
		}
		else
		{
			_currentCost = _data.GetBuyCost(inventoryCount);
			_price.text = Util.IntToCommaString(_currentCost);

			_on.SetActive(true);
			_off.SetActive(false);
		}
	}

	private void Update()
	{
		if(UserManager.GetFood() >= _currentCost)
		{
			_buyButton.interactable = true;
		}
		else
		{
			_buyButton.interactable = false;
		}
	}

	public void Buy()
	{
		PopupManager.OKCancelPopup(1, "ask_buy_weapon", BuyCallback);
	}

	public void BuyCallback(int id, string buttonName)
	{
		if(buttonName == "ok")
		{
			// The count and cost are read again at confirm time, so the charge matches the current
			// inventory. On success, the inventory list and this cell are refreshed.
			int inventoryCount = UserManager.GetWeaponCount(_data);
			int cost = (int)_data.GetBuyCost(inventoryCount);
			if(UserManager.UseFood(cost))
			{
				UserManager.AddInventoryData(_data, 1);
				UserManager.AddMissionRawData("weapon_buy_total", 1);
				UserManager.Save();

				InventoryListUI.ResetList();
				ResetInfo();
			}
		}
	}
}
