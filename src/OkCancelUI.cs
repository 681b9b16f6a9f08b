/*
 * Confirm dialog that passes the button pressed, "ok" or "cancel", to a PopupCallback along with
 * the id it was given, then hides itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class OkCancelUI : MonoBehaviour
{
	private int _id;
	private PopupCallback _callback;

	public Text _okText;
	public Text _cancelText;
	public Text _msgText;
	public Animator _animator;



	public void Initialize(int id, string msg, PopupCallback callback)
	{
		_id = id;

		_callback = callback;
		SetMsg(StringManager.GetString(msg));
	}

	public void SetMsg(string msg)
	{
		if(_msgText != null)
		{
			_msgText.font = StringManager.GetFont();
			_msgText.text = msg;
		}
	}

	public void SetTarget(int id, PopupCallback callback)
	{
		_id = id;
		_callback = callback;
	}

	public void OnClickOK()
	{
		if(_callback != null)
		{
			_callback(_id, "ok");
		}



		// Hiding comes after the callback, so a callback that reshows this same popup would have
		// it hidden again.
		gameObject.SetActive(false);

		Input.ResetInputAxes();
	}

	public void OnClickCancel()
	{
		if(_callback != null)
		{
			_callback(_id, "cancel");
		}

		gameObject.SetActive(false);

		Input.ResetInputAxes();
	}
}
