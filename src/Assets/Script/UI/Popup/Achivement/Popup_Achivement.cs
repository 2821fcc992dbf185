/*
 * Lists the player's achievements in a reusable scroll grid. Show adds a UIGridReuse to the grid,
 * gives it the item prefab and sizes it to the achievement count. The grid then calls
 * OnGridItemActive to fill each row it activates.
 */
using UnityEngine;

public class Popup_Achivement : PopupBase
{
	private class Comp
	{
		public	UIGridReuse		_gridReuse;
	}
	private	Comp	_c		=	new Comp();

	protected override string _goBtnClosePath
	{
		get { return "pivot/btn_close"; }
	}

	public override void Show(object oArg = null)
	{
		base.Show(oArg);

		_c._gridReuse	=	util.Find(gameObject, "pivot/ScrollView/grid").AddComponent<UIGridReuse>();
		_c._gridReuse._Prefab	=	ResourceManager.Load("Prefab/UI/Popup/ITEM_Achivement") as GameObject;
		_c._gridReuse.Initialize(OnGridItemActive, false);
		_c._gridReuse.ResetPosition(GameGlobal.Instance._ingameData._lstUserAchivement.Count);

		UIEventListener.Get(util.Find(gameObject, "pivot/btn_close")).onClick	=	OnClick_btn_close;
	}

	private void OnGridItemActive(int index, GameObject go)
	{
		// index addresses _lstUserAchivement directly, so it must stay within the count passed to
		// ResetPosition.
		User_Achivement		userAchivement	=	GameGlobal.Instance._ingameData._lstUserAchivement[index];
		// GetOrAddComponent lets a reused row keep its existing ITEM_Achivement.
		ITEM_Achivement	itemAchivement	=	util.GetOrAddComponent<ITEM_Achivement>(go, null);
		itemAchivement.Initialize(userAchivement);
	}
}
