/*
 * Fetches a JSON list of cross-promoted apps, drops the entry for this app, and hands out a random
 * remaining entry. The instance is a lazily created singleton on a named GameObject. Initialize
 * must run before a fetch completes, since filtering compares against the stored app identifier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Advertisements;

public class WT_CrossPromotion : MonoBehaviour
{
	private static WT_CrossPromotion _instance = null;
	public static WT_CrossPromotion Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = GameObject.Find ("@WT_CrossPromotion");
				if (go == null)
				{
					go = new GameObject("@WT_CrossPromotion");
				}
				
				_instance = go.GetOrAddComponent<WT_CrossPromotion>();
			}
			
			return _instance;
		}
	}

	public readonly string URL = "https://promo.example/cross_promotion_link.json";


	private string _myId;
	private VoidCallback_Promo _cbOnRecvWeb;
	public PromotionData _promotionData = new PromotionData();

	public void Initialize()
	{
		_myId = Application.identifier;
	}

	/// <summary>
	/// Only one callback is kept; a later call replaces an earlier one.
	/// </summary>
	public void SendGetCrossPromotionInfo(VoidCallback_Promo cb = null)
	{
		_cbOnRecvWeb = cb;
		
		WTLog.Log("SendGetCrossPromotionInfo");
		StartCoroutine(CoSend());
	}

	/// <summary>
	/// Old data is cleared before the request, so on a network error the list stays empty and the
	/// callback is not invoked.
	/// </summary>
	IEnumerator CoSend()
	{
		_promotionData.Clear();
		var www = new WWW(URL);
		while( !www.isDone )
		{
			yield return null;
		}
		
		if( www.error != null )
		{
			yield break;
		}
		string resultJson = www.text;
		_promotionData = JsonUtility.FromJson<PromotionData>(resultJson);
		int cnt = _promotionData.items.Count;
		// Removes at most one entry, the first whose id equals this app's identifier.
		for(int i = 0 ; i < cnt ; ++i)
		{
			if( _myId.Equals(_promotionData.items[i].id ) )
			{
				_promotionData.items.RemoveAt(i);
				break;
			}
		}
		if( _cbOnRecvWeb != null)
		{
			_cbOnRecvWeb();
		}
		yield return null;
	}

	/// <summary>
	/// Shuffles the shared list in place and returns its first item, so the list order changes on
	/// each call; returns null when the list is empty.
	/// </summary>
	public PromotionInfo GetRandomPromotionInfo()
	{
		PromotionInfo foundInfo = null;
		if( _promotionData.items.Count == 0 )
			return null;
		_promotionData.items.Shuffle();
		foundInfo = _promotionData.items[0];
		return foundInfo;
	}
}




[System.Serializable]
public class PromotionInfo
{
    public string id;
    public string nameKey;
    public string name;
    public string downloadUrl;
    public string imgUrl;
}
