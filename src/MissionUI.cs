/*
 * Builds one mission cell for each non-null mission from DataManager and keeps the claimable ones
 * at the top of the list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MissionUI : MonoBehaviour
{
	private Object _cell = null;
	private ScrollRect _scroll = null;

	private void Start()
	{
		_cell = Resources.Load("UI/MissionCellUI");
		_scroll = GetComponentInChildren<ScrollRect>();

		List<MissionData> list = DataManager.GetMissionList();

		for(int i=0; i<list.Count; ++i)
		{
			MissionData data = list[i];
			if(data == null)
				continue;

			GameObject obj = Instantiate(_cell, _scroll.content) as GameObject;
			MissionCellUI cell = obj.GetComponent<MissionCellUI>();
			cell.Initialize(data);
		}

		ResetList();
	}

	public void ResetList()
	{
		if(_scroll == null)
			return;
		
		// The first loop detaches cells that are not claimable, and the second reattaches them.
		// Reattaching appends them after the claimable cells, and each group keeps its original
		// order.
		MissionCellUI[] cells = _scroll.GetComponentsInChildren<MissionCellUI>();
		
		for(int i=0; i<cells.Length; ++i)
		{
			cells[i].ResetInfo();
			if(!cells[i].IsFirstView())
				cells[i].transform.SetParent(null);
		}
		
		for(int i=0; i<cells.Length; ++i)
		{
			if(!cells[i].IsFirstView())
				cells[i].transform.SetParent(_scroll.content);
		}
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}
}
