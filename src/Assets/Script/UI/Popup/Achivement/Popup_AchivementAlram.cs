/*
 * Shows achievement notices one after another without locking input. Each Show queues a level
 * info, and Co_Direction plays the banner animation once per queued entry, then destroys the popup
 * when the queue is empty. It does not call base.Show, so it gets no input lock, no close button
 * and no open animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Popup_AchivementAlram : PopupBase
{
	private		WT_Localize									_wtlDesc;
	private		Animation									_aniDirection;
	private		Queue<AchivementLevelInfo>					_queue	=	new Queue<AchivementLevelInfo>();

	protected override string _goBtnClosePath
	{
		get { return string.Empty; }
	}

	public override bool _addLock
	{
		get {return false;}
	}

	public override void Show(object oArg = null)
	{
		AchivementLevelInfo	levelInfo	=	oArg as AchivementLevelInfo;

		_aniDirection				=	util.GetComponent<Animation>(gameObject, "AnchorTop/pivot");
		_wtlDesc					=	util.GetComponent<WT_Localize>(gameObject, "AnchorTop/pivot/Sprite/Sprite/label");

		_queue.Enqueue(levelInfo);

		// A new coroutine starts only while the banner is idle; otherwise the running loop picks
		// up the newly queued entry.
		if (_aniDirection.isPlaying == false)
		{
			StopCoroutine("Co_Direction");
			StartCoroutine("Co_Direction");
		}

	}

	private IEnumerator Co_Direction()
	{
		while (_queue.Count > 0)
		{
			AchivementLevelInfo	levelInfo	=	_queue.Dequeue();
			_wtlDesc.Set(StringManager.Instance.GetAchivementDesc(levelInfo.achivementId, levelInfo.level));

			_aniDirection.Play();

			yield return new WaitUntil(()=>_aniDirection.isPlaying == false);
		}

		Destroy(gameObject);
	}
}
