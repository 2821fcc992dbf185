using System.Collections.Generic;

// The cross-promotion list as the promotion server sends it: {"items":[PromotionInfo...]}
[System.Serializable]
public class PromotionData
{
	public List<PromotionInfo> items = new List<PromotionInfo>();

	public void Clear()
	{
		items.Clear();
	}
}
