/*
 * Refreshes the in-game HUD every frame: the HP and shield bars with their numbers, the point
 * total, and three boss markers. Bars and texts are rewritten only when the value from
 * ObjectManager differs from the cached one. A boss marker is hidden when its boss is absent or
 * more than 50 pixels inside every screen edge. Otherwise the marker is pinned to a rectangle
 * inside the alert area and its arrow is turned toward the boss.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainUI : MonoBehaviour
{
	[SerializeField]
	private Image _hpBar;
	[SerializeField]
	private Image _shieldBar;
	[SerializeField]
	private Text _point;
	[SerializeField]
	private Text _hp;
	[SerializeField]
	private Text _sp;

	[SerializeField]
	private RectTransform _bossAlertArea;

	private float _hpRate = 0;
	private float _spRate = 0;

	[SerializeField]
	private GameObject[] _bossAlert = new GameObject[3];
	[SerializeField]
	private GameObject[] _bossAlertArrow = new GameObject[3];

	private int _currentPoint = -1;
	private int _currentStage = -1;

	private void Start()
	{	
	}

	private void Update()
	{
		float value = ObjectManager.GetHPRate();
		if(_hpRate != value)
		{
			_hpRate = value;
			_hpBar.transform.localScale = new Vector3(value, 1, 1);

			float current = ObjectManager.GetCurrentHP();
			// The maximum is truncated to an integer, so it prints without a fraction.
			float max = (int)ObjectManager.GetMaxHP();
			_hp.text = string.Format("{0:0.##}/{1:0.##}",current, max);
		}

		value = ObjectManager.GetSPRate();
		if(_spRate != value)
		{
			_spRate = value;
			_shieldBar.transform.localScale = new Vector3(value, 1, 1);

			float current = ObjectManager.GetCurrentSP();
			float max = (int)ObjectManager.GetMaxSP();
			_sp.text = string.Format("{0:0.##}/{1:0.##}", current, max);
		}

		int point = ObjectManager.GetPoint();
		if(_currentPoint != point)
		{
			_currentPoint = point;
			_point.text = Util.IntToCommaString(point);
		}


		Vector3 rectSize = new Vector3(_bossAlertArea.rect.width / 2 - 80, _bossAlertArea.rect.height / 2 - 80, 0);
		for(int i=0; i<3; ++i)
		{
			if(!ObjectManager.CheckBoss(i))
			{
				if(_bossAlert[i].activeInHierarchy)
					_bossAlert[i].SetActive(false);
			}
			else
			{
				Vector3 pos = Camera.main.WorldToScreenPoint(ObjectManager.GetBoss(i).transform.position);
				if(pos.x > 50 && pos.y > 50 && pos.x < Screen.width - 50 && pos.y < Screen.height - 50)
				{
					if(_bossAlert[i].activeInHierarchy)
						_bossAlert[i].SetActive(false);
				}
				else
				{
					// With a 1000x600 area, rectSize is (420, 220). The direction's z becomes
					// screen y, and the direction is stretched to the half-diagonal of about 474.
					// It is then scaled so an overshooting axis meets the rectangle: (1, 0)
					// becomes (474, 0), then (420, 0).
					Vector3 direction = ObjectManager.GetBossDirection(i);
					direction.y = direction.z;
					direction.z = 0;
					direction = direction.normalized * rectSize.magnitude;

					if(Mathf.Abs(direction.x) > rectSize.x)
					{
						float rate = rectSize.x / Mathf.Abs(direction.x);

						direction *= rate;
					}
					else if(Mathf.Abs(direction.y) > rectSize.y)
					{
						float rate = rectSize.y / Mathf.Abs(direction.y);
						direction *= rate;
					}

					if(!_bossAlert[i].activeInHierarchy)
						_bossAlert[i].SetActive(true);

					_bossAlert[i].transform.localPosition = direction;

					// The angle from up is unsigned, so it is negated for rightward directions to
					// turn the arrow clockwise.
					if(direction.x > 0)
					{
						_bossAlertArrow[i].transform.localRotation = Quaternion.Euler(0, 0, -Vector3.Angle(new Vector3(0, 1, 0), direction));
					}
					else
					{
						_bossAlertArrow[i].transform.localRotation = Quaternion.Euler(0, 0, Vector3.Angle(new Vector3(0, 1, 0), direction));
					}
				}
			}
		}
	}
}
