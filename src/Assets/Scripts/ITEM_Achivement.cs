using UnityEngine;

// ITEM_Achivement 는 성취의 데이터(User_Achivement) 와 바인딩 되며, 대체로 Refresh 가 필요한 경우는 성취레벨이 변경되거나, 
// 아니면 보상을 받는 일이 발생했을 때 갱신이 필요합니다.

public class ITEM_Achivement : MonoBehaviour
{
	/// <summary>
	/// Cached child references, looked up once by path, so each path must match the prefab
	/// hierarchy.
	/// </summary>
	private class Comp
	{
		public GameObject  		_goCompleted	= null;			// 업적을 완료했으면 "완료" 오브젝트가 뜨며, 업적 보상 정보 오브젝트가 사라짐 
																// "label_complete";
		public UISprite			_spBtnReward	= null;			// btn_reward
		public UISprite			_spIcon			= null;			// icon
		public WT_Localize		_wtlName		= null;
		public WT_Localize		_wtlLevel		= null;
		public WT_Localize		_wtlValue		= null;
		public WT_Localize		_wtlPrice		= null;
	}

	User_Achivement 		_data				= null;
	bool 					_bindComponent		= false;
	ITEM_Achivement.Comp 	_c					= new ITEM_Achivement.Comp();
	
	void InitComponent()
	{
		_c._goCompleted				= util.Find(gameObject, "label_complete");
		_c._spBtnReward				= util.GetComponent<UISprite>( gameObject, "btn_reward");
		_c._spIcon					= util.GetComponent<UISprite>( gameObject, "icon");
		_c._wtlPrice				= util.GetComponent<WT_Localize>( gameObject, 	"btn_reward/price/label" );
		_c._wtlName					= util.GetComponent<WT_Localize>( gameObject, 	"name" );
		_c._wtlLevel				= util.GetComponent<WT_Localize>( gameObject, 	"level" );
		_c._wtlValue				= util.GetComponent<WT_Localize>( gameObject, 	"level/value" );
		// onClick is assigned with '=' rather than '+=', so binding again replaces the handler
		// instead of stacking it.
		UIEventListener.Get( _c._spBtnReward.gameObject ).onClick 	= this.OnClick_btn_reward;
	}

	// 팝업메뉴 중 하나로 표시되므로 Initialize 가 여러번 호출됨
	public void Initialize( User_Achivement data )
	{
		if( !_bindComponent )
		{
			this.InitComponent();
			_bindComponent = true;
		}

		// 데이터 갱신이 언제든 발생할 수 있으므로 미리 설정할 데이터는 전부 설정
		_data = data;
		this.Refresh();
	}

	void OnEnable()
	{
		// Every += here has a matching -= in OnDisable, so an item that is disabled and enabled
		// again gets each event only once.
		EH.ON_ACHIVEMENT_VALUE_CHANGED += this.ON_ACHIVEMENT_VALUE_CHANGED;
		EH.ON_ACHIVEMENT_REWARD += this.ON_ACHIVEMENT_REWARD;
	}
	
	void OnDisable()
	{
		EH.ON_ACHIVEMENT_VALUE_CHANGED -= this.ON_ACHIVEMENT_VALUE_CHANGED;
		EH.ON_ACHIVEMENT_REWARD -= this.ON_ACHIVEMENT_REWARD;
	}

	void ON_ACHIVEMENT_REWARD( AchivementLevelInfo info )
	{
		// This refreshes on any reward, whatever its achievement id, so every visible item
		// redraws.
		this.Refresh();
	}

	void ON_ACHIVEMENT_VALUE_CHANGED( User_Achivement userInfo )
	{
		// An event can arrive before Initialize has bound data; Refresh indexes the dictionary by
		// _data.id and needs it set.
		if( _data == null )
			return;

		if( _data.id != userInfo.id )
			return;

		this.Refresh();
	}

	void Refresh()
	{
		AchivementInfo info = DataManager.Instance._dicAchivementInfo[ _data.id ];

		// 이 전에 ACHIVEMENT_REWARD 이벤트가 한 번에 수신하기 때문에 레벨업 갱신이 한 번에 일어나서 클라이언트 쪽 코드는 복잡하다
		bool completed = _data.level >= info._maxLevel;
		
		// 현재 상태를 달성한 레벨 정보
		int nextLevel 	= Mathf.Min( info._maxLevel, _data.level + 1  );

		AchivementLevelInfo 	nextInfo	= DataManager.Instance.GetAchivementLevelInfo( _data.id, nextLevel );
		
		string curValString 	= gameutil.GetNumberString( _data.value );
		string goalValString 	= gameutil.GetNumberString( nextInfo.value );
		
		// The button stays clickable at half alpha; OnClick_btn_reward repeats the CanGetReward
		// check.
		float alpha = AchivementHelper.CanGetReward( _data ) ? 1f : 0.5f;
		_c._spBtnReward.alpha = alpha;

		_c._spBtnReward.gameObject.SetActive( !completed );
		_c._goCompleted.SetActive( completed );
		
		UtilForNGUI.SetSprite( _c._spIcon, info.icon, string.Empty );
		_c._wtlPrice.Set( nextInfo.rewardCash );
		_c._wtlName.Set( StringManager.Instance.Get( info.desc, goalValString ) );
		_c._wtlLevel.Set( _data.level );
		_c._wtlValue.Set( curValString, goalValString );
	}

	void OnClick_btn_reward( GameObject go )
	{
		EH.Send( EH.ON_CLICK_BUTTON, CLICK_BUTTON_TYPE.ACHIVEMENT_REWARD );

		// 성취 달성 안됨
		if( !AchivementHelper.CanGetReward( _data ) )
			return;

		// The reward claimed is for the level being reached, level + 1, the same level Refresh
		// shows as the goal.
		int level = _data.level + 1;
		AchivementHelper.GetReward( _data.id, level );
	}
}
