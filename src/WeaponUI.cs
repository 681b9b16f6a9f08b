using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// The armory panel. Lists the weapons on sale (those with a buy price) in table order.
/// </summary>
public class WeaponUI : MonoBehaviour
{
	private Object _cell = null;
	private ScrollRect _scroll = null;

	private void Start()
	{
		_cell = Resources.Load("UI/WeaponCellUI");
		_scroll = GetComponentInChildren<ScrollRect>();

		List<WeaponData> list = DataManager.GetWeaponList();
		for(int i=0; i<list.Count; ++i)
		{
			WeaponData data = list[i];
			if(data == null)
				continue;

			// Not on sale: the default pistol, the sniper and the zombies' weapons.
			if(data.GetBuyCost(0) <= 0)
				continue;

			GameObject obj = Instantiate(_cell, _scroll.content) as GameObject;
			WeaponCellUI cell = obj.GetComponent<WeaponCellUI>();
			cell.Initialize(data);
			cell.ResetInfo();
		}
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}
}
