/*
 * Shop panel for a repeatable reward ad and three in-app purchase packs, indexed 1 to 3 in
 * DataManager. Start subscribes to PurchaseManager's result event before initializing it. Buy
 * shows the loading UI and starts a purchase; PurchaseResult hides it, grants the pack's value
 * plus bonus as food, saves and reports the transaction. Each ad view pays an amount that grows
 * with _adLevel and restarts a cooldown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class ShopUI : MonoBehaviour
{
	[SerializeField]
	private Text _adLevel;
	[SerializeField]
	private Text _adTime;
	[SerializeField]
	private Text _adValue;
	[SerializeField]
	private Button _adButton;

	[SerializeField]
	private Text[] _price = new Text[3];
	[SerializeField]
	private Text[] _value = new Text[3];

	private void Start()
	{
		PurchaseManager.PurchaseResult += PurchaseResult;

		for(int i=0; i<3; ++i)
		{
			ShopData data = DataManager.GetShopData(i + 1);
			if(data == null)
				continue;

			// The label is built from _cost: a cost of 5 shows as "USD 4.99".
			_price[i].text = string.Format("USD {0}.99", data._cost - 1);
		}

		PurchaseManager.Initialize();
	}

	private void Update()
	{
		// The ad stays locked until 600 has passed since the last view; with 150 elapsed, the
		// label counts down from 450.
		long time = Util.GetSystemTime() - UserManager._lastADTime;
		if(time < 600)
		{
			_adTime.text = Util.TimeToStringMS(600 - time);
			_adButton.interactable = false;
		}
		else
		{
			_adTime.text = StringManager.GetString("ad_view");
			_adButton.interactable = true;
		}
	}

	public void Initialize()
	{
		for(int i=0; i<3; ++i)
		{
			ShopData data = DataManager.GetShopData(i + 1);
			if(data == null)
				continue;

			_value[i].text = Util.IntToCommaString(data._value + data._bonus);
		}

		ResetAdInfo();
	}

	public void ResetAdInfo()
	{
		_adLevel.text = string.Format("LV {0}", UserManager._adLevel);
		_adValue.text = Util.IntToCommaString(5000 * UserManager._adLevel);
	}

	public void ViewAD()
	{
		AdManager.ShowAd(Adcallback);
	}

	public void Adcallback(bool success)
	{
		if(success)
		{
			UserManager._lastADTime = Util.GetSystemTime();
			// Example: level 3 pays 15,000, and a skill value of 20 adds 3,000 for 18,000. The
			// level then rises, so the next view pays more.
			int value = 5000 * UserManager._adLevel;
			value += (int)(value * UserManager.GetSkillValue(SKILL.AD_BONUS) / 100f);

			UserManager.AddFood(value);
			UserManager._adLevel += 1;
			UserManager.Save();

			ResetAdInfo();

			string str = StringManager.GetString("ad_success");
			str = str.Replace("[a]", Util.IntToCommaString(value));
			PopupManager.OKPopup(0, str, null);
		}
	}

	public void Buy(int index)
	{
		ShopData data = DataManager.GetShopData(index);
		if(data == null)
			return;

		PopupManager.EnableLoadingUI();
		PurchaseManager.Purchase(data._pID);
	}

	public void PurchaseResult(string pID)
	{
		PopupManager.DisableLoadingUI();

		ShopData data = DataManager.GetShopData(pID);
		if(data == null)
			return;

		int value = data._value + data._bonus;
		UserManager.AddFood(value);
		UserManager.Save();

		PopupManager.OKPopup(0, "shop_success", null);

		Analytics.Transaction(pID, data._cost, "USD");
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}
}
