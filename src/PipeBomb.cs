/*
 * Blinks the first Light found among its children, toggling it every half second; with no light it
 * does nothing.
 */
using UnityEngine;

public class PipeBomb : MonoBehaviour {
	private Light _light = null;
	private float _lightTime = 0.0f;

	void Start () {
		_light = GetComponentInChildren<Light>();
	}

	void Update()
	{
		if (_light != null)
		{
			_lightTime += Time.deltaTime;
			if (_lightTime > 0.5f)
			{
				_light.enabled = !_light.enabled;
				_lightTime -= 0.5f;
			}
		}
	}
}
