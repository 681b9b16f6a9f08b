/*
 * Builds the skill list once in Start. It collects the non-null skills from DataManager, orders
 * them with SkillDataSort, and instantiates one AbilityCellUI prefab per skill under the scroll
 * view's content, initialising each with its data. Close only hides the panel, so the cells
 * persist.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class AbilityListUI : MonoBehaviour
{
	private Object		_cell;
	private ScrollRect 	_scroll;

	void Start()
	{
		_cell = Resources.Load("UI/AbilityCellUI");
		_scroll = GetComponentInChildren<ScrollRect>();

		Dictionary<int,SkillData> list = DataManager.GetSkillDic();
		List<SkillData> sorted = new List<SkillData>();
		foreach(SkillData data in list.Values)
		{
			if(data == null) continue;
			sorted.Add(data);
		}
		sorted.Sort(new SkillDataSort());
		
		for(int i = 0 ; i < sorted.Count ; ++i)
		{
			SkillData data = sorted[i];
			if(data == null) continue;
			GameObject obj = Instantiate(_cell,_scroll.content) as GameObject;
			AbilityCellUI cell = obj.GetComponent<AbilityCellUI>();
			cell.Initialize(data);
		}
	}
	
	void Update()
	{
	}
	
	public void Close()
	{
		gameObject.SetActive(false);
	}
}
