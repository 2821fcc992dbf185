/*
 * Base class for popups. Show stores the argument, locks input, registers the close button with
 * BackButtonController when a path is given, and plays the "Pop1" animation. Closing unlocks
 * input, plays "Close1" and then destroys the object. Subclasses supply _goBtnClosePath and may
 * override _addLock, which PopupManager reads.
 */
using UnityEngine;
using System.Collections;

public abstract class PopupBase : MonoBehaviour
{
	protected object	_oArg;

	private bool		_isClosing;
	private Animation	_ani;

	public virtual bool	_addLock
	{
		get {return true;}
	}
	
	public virtual void Show(object oArg = null)
	{
		_isClosing		=	false;
		_oArg			=	oArg;
		InputManager.Instance._lock	=	true;

		if (string.IsNullOrEmpty(_goBtnClosePath) == false)
		{
			BackButtonController.Add(util.Find(gameObject, _goBtnClosePath), OnClick_btn_close);
		}

		// animation
		_ani	=	GetComponent<Animation>();
		if (_ani != null)
			_ani.Play("Pop1");

	}

	protected abstract string	_goBtnClosePath	{get;}

	protected virtual void OnClick_btn_close(GameObject go)
	{
		// Repeat close clicks during the close animation are ignored, so input is unlocked and the
		// coroutine is started only once.
		if (_isClosing)
			return;
		
		_isClosing	=	true;
		InputManager.Instance._lock	=	false;

		StartCoroutine("Co_Destroy");
	}

	/// <summary>
	/// Destruction waits until the close animation finishes playing; without an Animation the
	/// object is destroyed at once.
	/// </summary>
	private IEnumerator Co_Destroy()
	{
		if (_ani != null)
		{
			WTLog.Log("Co_Destroy1");
			_ani.Play("Close1");

			while (_ani.isPlaying)
				yield return null;
		}

			WTLog.Log("Co_Destroy2");
		Destroy(gameObject);
	}
}
