/*
 * Writes the given reward number into its text label.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleRewardUI : MonoBehaviour
{
	[SerializeField] private Text _num;

	public void Initialize(int num)
	{
		_num.text = num.ToString();
	}
}
