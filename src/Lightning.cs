/*
 * Draws a lightning beam as a two-point LineRenderer between two objects. Each frame it re-follows
 * them while they are active and animates the texture through a 1 by 5 sprite strip.
 */
using UnityEngine;

public class Lightning : MonoBehaviour {
	public LineRenderer _line;
	private GameObject _start = null;
	private GameObject _end = null;

	private int _uvAnimationTileX = 1;
	private int _uvAnimationTileY = 5;
	public float _framesPerSecond = 15.0f;
	
	public void SetStart(GameObject start)
	{
		_start = start;
		Vector3 startPos = start.transform.position;

		if (_line != null)
		{
			// Endpoints lower than 1.5 in y are raised to 1.5.
			if (startPos.y <= 1.5f)
			{
				startPos.y = 1.5f;
			}
			_line.SetPosition(0, startPos);
		}
	}

	public void SetEnd(GameObject end)
	{
		_end = end;
		Vector3 endPos = end.transform.position;
		
		if (_line != null)
		{
			if (endPos.y <= 1.5f)
			{
				endPos.y = 1.5f;
			}
			_line.SetPosition(1, endPos);
		}
	}

	void Update()
	{
		// An endpoint whose object is inactive keeps its last drawn position.
		if (_start != null)
		{
			if (_start.activeInHierarchy == true)
			{
				SetStart(_start);
			}
		}
		if (_end != null)
		{
			if (_end.activeInHierarchy == true)
			{
				SetEnd(_end);
			}
		}

		// At 15 frames per second the index cycles 0 to 4. Frame 0 uses offset (0, 0.8) and frame
		// 4 uses (0, 0), so the strip is read from top to bottom.
		int index = (int) (Time.time*_framesPerSecond);
		index %= _uvAnimationTileX*_uvAnimationTileY;

		Vector2 size = new Vector2(1.0f / _uvAnimationTileX, 1.0f/ _uvAnimationTileY);
		
		int u = index % _uvAnimationTileX;
		int v = index / _uvAnimationTileX;
		
		Vector2 offset = new Vector2(u * size.x, 1.0f - size.y - v * size.y);
		
		_line.material.SetTextureOffset("_MainTex", offset);
		_line.material.SetTextureScale ("_MainTex", size);


	}
}
