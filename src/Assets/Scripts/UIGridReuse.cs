using System;
using System.Collections.Generic;
using UnityEngine;

// A list of rows under this grid, made from _Prefab and reused: Refresh(count) shows count rows,
// each filled by the callback (index, row), hides the rest and lays them out in a line.
public class UIGridReuse : MonoBehaviour
{
	public GameObject					_Prefab;
	/// <summary>
	/// Initialize overwrites this when the prefab has a BoxCollider.
	/// </summary>
	public float						_cellSize		= 150f;		// used when the prefab has no BoxCollider to measure

	private Action<int, GameObject>		_cbItemActive;
	private bool						_horizontal;
	private Vector3						_startPos;
	private List<GameObject>			_lstItem		= new List<GameObject>();

	public void Initialize(Action<int, GameObject> cbItemActive, bool horizontal)
	{
		_cbItemActive	= cbItemActive;
		_horizontal		= horizontal;
		// The grid's own position is kept for ResetPosition. Rows are placed relative to it.
		_startPos		= transform.localPosition;

		BoxCollider col = _Prefab == null ? null : _Prefab.GetComponent<BoxCollider>();
		if (col != null)
			_cellSize = _horizontal ? col.size.x : col.size.y;
	}

	public void Refresh(int count)
	{
		// Rows destroyed elsewhere drop out, so indices stay contiguous. The loop makes
		// replacements.
		_lstItem.RemoveAll(x => x == null);

		for (int ix = 0; ix < count; ++ix)
		{
			if (ix == _lstItem.Count)
			{
				GameObject goNew = ResourceManager.Instantiate(_Prefab, gameObject);
				goNew.name = string.Format("{0}_{1}", _Prefab.name, ix);
				_lstItem.Add(goNew);
			}

			GameObject go = _lstItem[ix];
			// Rows run right, or down. In a vertical list with a 150 cell size, row 2 sits at y
			// -300.
			go.transform.localPosition = _horizontal ? new Vector3(ix * _cellSize, 0f, 0f) : new Vector3(0f, -ix * _cellSize, 0f);
			// The row is activated before the callback, so the callback always sees an active row.
			go.SetActive(true);

			if (_cbItemActive != null)
				_cbItemActive(ix, go);
		}

		// Extra rows are hidden, not destroyed, for later reuse. Refresh(0) hides them all.
		for (int ix = count; ix < _lstItem.Count; ++ix)
			_lstItem[ix].SetActive(false);
	}

	// back to the first row, then Refresh
	public void ResetPosition(int count)
	{
		transform.localPosition = _startPos;
		Refresh(count);
	}
}
