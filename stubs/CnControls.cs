// Stand-in for CnControls, the on-screen joystick asset PlayScene reads: its axes are the ones the host sets
// with Input.SetAxis on the Unity stand-in.
using UnityEngine;

namespace CnControls
{
	public static class CnInputManager
	{
		public static float GetAxis(string axisName)
		{
			return Input.GetAxis(axisName);
		}
	}
}
