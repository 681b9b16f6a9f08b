/*
 * Keeps the scrollable inventory list in sync with the player's inventory through a pool of cell
 * objects that only grows. A static instance set in Awake lets InventoryCellUI and WeaponCellUI
 * call ResetList and ResetMountedCell directly. Those calls therefore need this component to have
 * awoken, and ResetList also needs Start to have loaded the cell prefab and found the scroll view.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class InventoryListUI : MonoBehaviour
{
	private static InventoryListUI _instance = null;

	private Object _cell = null;
	private ScrollRect _scroll = null;

	private List<InventoryCellUI> _cellList = new List<InventoryCellUI>();

	[SerializeField]
	private InventoryCellUI _mountedCell;

	private void Awake()
	{
		_instance = this;
	}

	private void Start()
	{
		_cell = Resources.Load("UI/InventoryCellUI");
		_scroll = GetComponentInChildren<ScrollRect>();

		_cellList.Clear();
		// Each child is detached before Destroy, which Unity defers to the end of the frame.
		// Detaching makes childCount drop at once, so the loop ends.
		while(_scroll.content.childCount > 0)
		{
			Transform child = _scroll.content.GetChild(0);
			child.SetParent(null);
			Destroy(child.gameObject);
		}

		ResetList();
	}

	private void Update()
	{

	}

	public static void ResetMountedCell()
	{
		InventoryData data = UserManager.GetPlayerWeaponData(LobbyScene._currentPlayerIndex);
		if(data != null)
		{
			_instance._mountedCell.gameObject.SetActive(true);
			_instance._mountedCell.Initialize(data);
		}
		else
		{
			_instance._mountedCell.gameObject.SetActive(false);
		}
	}

	public static void ResetList()
	{
		List<InventoryData> list = UserManager.GetInventoryList();

		list.Sort(new InventoryDataSort());

		// Example: 5 items and 3 pooled cells adds 2 cells. A later list of 4 reuses cells 0 to 3,
		// and the final loop hides cell 4.
		if(list.Count > _instance._cellList.Count)
		{
			int addCount = list.Count - _instance._cellList.Count;
			for(int i=0; i<addCount; ++i)
			{
				GameObject obj = Instantiate(_instance._cell, _instance._scroll.content) as GameObject;
				InventoryCellUI cell = obj.GetComponent<InventoryCellUI>();

				_instance._cellList.Add(cell);
			}
		}
		
		int j=0;
		InventoryCellUI cellUI = null;
		for(j=0; j<list.Count; ++j)
		{
			InventoryData data = list[j];
			if(data == null)
				continue;

			cellUI = _instance._cellList[j];
			if(cellUI == null)
				continue;

			if(!cellUI.gameObject.activeInHierarchy)
				cellUI.gameObject.SetActive(true);

			cellUI.Initialize(data);
		}

		for(; j<_instance._cellList.Count; ++j)
		{
			cellUI = _instance._cellList[j];
			if(cellUI == null)
				continue;

			if(cellUI.gameObject.activeInHierarchy)
				cellUI.gameObject.SetActive(false);
		}
	}
}
