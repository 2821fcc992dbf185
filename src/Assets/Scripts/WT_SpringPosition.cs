using System;
using UnityEngine;

// Springs the local position toward target each frame; within _minSqrMagnitude it snaps, stops and calls onFinished.
public class WT_SpringPosition : MonoBehaviour
{
	public Vector3	target			= Vector3.zero;
	public float	strength		= 10f;
	public float	_minSqrMagnitude	= 0f;
	public Action	onFinished;

	void Update()
	{
		Transform tr = transform;
		// This is frame-rate independent: each frame closes 1 − e^(−strength·dt) of the gap, about
		// 15% at strength 10 and 60 fps.
		Vector3 pos = Vector3.Lerp(tr.localPosition, target, 1f - Mathf.Exp(-strength * Time.deltaTime));

		if ((target - pos).sqrMagnitude > _minSqrMagnitude)
		{
			tr.localPosition = pos;
			return;
		}

		tr.localPosition = target;
		enabled = false;
		if (onFinished != null)
			onFinished();
	}
}
