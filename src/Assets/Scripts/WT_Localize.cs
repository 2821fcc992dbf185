using UnityEngine;

// Fills the UILabel beside it from the string table: its key formatted with the last arguments.
// Without a key the arguments themselves are the text. Localizes itself again when enabled.
public class WT_Localize : MonoBehaviour
{
	public string	_key;

	private UILabel	_label;
	private object[]	_args;
	private bool	_localized;
	private StringManager.LANG_TYPE	_langType;

	void OnEnable()
	{
		OnLocalize(false);
	}

	public void SetKey(string key)
	{
		_key = key;
	}

	public void Set()
	{
		Set(new object[0]);
	}

	public void Set(params object[] args)
	{
		_args = args;
		OnLocalize(true);
	}

	// force: write the label even if it already shows the current language
	public void OnLocalize(bool force)
	{
		if (force == false && _localized && _langType == StringManager._langType)
			return;

		if (string.IsNullOrEmpty(_key) && _args == null)
			return;

		if (_label == null)
			_label = GetComponent<UILabel>();
		if (_label == null)
			return;

		object[] args = _args ?? new object[0];
		if (string.IsNullOrEmpty(_key))
			_label.text = string.Join(" ", System.Array.ConvertAll(args, x => x == null ? string.Empty : x.ToString()));
		else
			_label.text = StringManager.Instance.Get(_key, args);

		_localized	= true;
		_langType	= StringManager._langType;
	}
}
