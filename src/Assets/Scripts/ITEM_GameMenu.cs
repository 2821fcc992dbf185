/*
 * One menu row that shows a shop offer, an active or passive skill, an artifact, the artifact draw
 * or the rebirth entry, depending on which Initialize overload is called. Create instantiates the
 * prefab and adds this component. Each Initialize binds the child widgets once through
 * InitComponent, then calls SetType, which clears all four data references and enables only the
 * matching sub-panel before filling it in. Button handlers read _type and the stored reference, so
 * a click acts on whatever the last Initialize supplied. Shop purchases either charge cash at once
 * or play a video ad and apply the reward in OnAdFinish, while upgrades are forwarded to the game
 * scene.
 */
using UnityEngine;

public class ITEM_GameMenu : MonoBehaviour
{
	/// <summary>
	/// Picks the sub-panel to show; SetType enables the one child object that matches the value and
	/// disables the other five.
	/// </summary>
	enum TYPE
	{
		SHOP		 	= 0,
		ACTIVE_SKILL 	= 1,
		PASSIVE_SKILL 	= 2,
		ARTIFACT		= 3,
		ARTIFACT_GACHA	= 4,
		REBIRTH			= 5,
	}

	class CompShop
	{
		public GameObject		_go				= null;
		public UISprite			_spIcon			= null;
		public UISprite			_spPriceIcon	= null;
		public WT_Localize 		_wtlName		= null;
		public WT_Localize 		_wtlDesc		= null;
		public WT_Localize		_wtlPrice		= null;
		public WT_Localize		_wtlPriceType	= null;
	}
	class CompActiveSkill
	{
		public GameObject		_go				= null;
		public UISprite			_spIcon			= null;
		public UISprite			_spPriceIcon	= null;
		public WT_Localize 		_wtlName		= null;
		public WT_Localize 		_wtlDesc		= null;
		public WT_Localize 		_wtlLevel		= null;
		public WT_Localize 		_wtlCurVal		= null;
		public GameObject		_goArrow		= null;
		public WT_Localize 		_wtlIncVal		= null;
		public WT_Localize 		_wtlGold		= null;
	}

	class CompPassiveSkill
	{
		public GameObject		_go				= null;
		public UISprite			_spIcon			= null;
		public UISprite			_spPriceIcon	= null;
		public WT_Localize 		_wtlName		= null;
		public WT_Localize 		_wtlLevel		= null;
		public WT_Localize 		_wtlCurVal		= null;
		public GameObject		_goArrow		= null;
		public WT_Localize 		_wtlIncVal		= null;
		public WT_Localize 		_wtlGold		= null;
	}

	class CompArtifact
	{
		public GameObject		_go				= null;
		public UISprite			_spIcon			= null;
		public UISprite			_spPriceIcon	= null;
		public WT_Localize 		_wtlName		= null;
		public WT_Localize 		_wtlLevel		= null;
		public WT_Localize 		_wtlPrice		= null;
		public UILabel			_lblDesc1		= null;
		public UILabel			_lblDesc2		= null;
	}

	class CompArtifactGacha
	{
		public GameObject		_go				= null;
		public UISprite			_spPriceIcon	= null;
		public WT_Localize 		_wtlPrice		= null;
	}
	
	/// <summary>
	/// Holds the widget caches for every type. InitComponent fills all of them in one pass,
	/// whatever type is shown later, so switching types needs no further lookups.
	/// </summary>
	class Comp
	{
		/// <summary>
		/// Overlay shared by all types; its label is set to the stage number that unlocks the
		/// entry.
		/// </summary>
		public GameObject  		disable			= null;
		public WT_Localize 		_wtlDisable		= null;
		public GameObject		_goRebirth		= null;
		public CompShop			_shop			= new CompShop();
		public CompActiveSkill	_activeSkill	= new CompActiveSkill();
		public CompPassiveSkill	_passiveSkill	= new CompPassiveSkill();
		public CompArtifact		_artifact		= new CompArtifact();
		public CompArtifactGacha _artifactGacha	= new CompArtifactGacha();
	}
	
	/// <summary>
	/// After SetType, at most the one reference that matches _type is non-null, because SetType
	/// sets all four to null before the caller stores its argument.
	/// </summary>
	ShopInfo 			_shopInfo		= null;
	PassiveSkill 		_passiveSkill 	= null;
	ActiveSkill 		_activeSkill 	= null;
	User_Artifact		_userArtifact	= null;

	TYPE				_type			= TYPE.SHOP;
	bool 				_bindComponent	= false;
	Comp				_c				= new Comp();
	/// <summary>
	/// UTC tick count stamped just before an ad starts; OnAdFinish subtracts it from the finish
	/// time to get how long the ad ran.
	/// </summary>
	long				_lastSkillUseTicks = 0;
	
	/// <summary>
	/// The caller must call one Initialize overload before the row shows any data, because the
	/// component is added with nothing bound.
	/// </summary>
	public static ITEM_GameMenu Create( GameObject goParent )
	{
		string path			= "Prefab/UI/ITEM_GameMenu";
		GameObject go		= ResourceManager.Instantiate( path, goParent );
		ITEM_GameMenu item	= go.AddComponent<ITEM_GameMenu>();
		
		return item;
	}
	
	/// <summary>
	/// Resolves every child widget by its path under this row and wires the click handlers. Both
	/// skill panels share OnClick_btn_upgrade_skill, which tells them apart by _type. Each
	/// Initialize runs this only once per instance, guarded by _bindComponent.
	/// </summary>
	void InitComponent()
	{
		_c.disable							= util.Find(gameObject, "disable" );
		_c._wtlDisable						= util.GetComponent<WT_Localize>( _c.disable, "label" );

		// Shop
		_c._shop._go						= util.Find(gameObject, "shop"  );
		_c._shop._spIcon					= util.GetComponent<UISprite>(	_c._shop._go, "icon" );
		_c._shop._spPriceIcon				= util.GetComponent<UISprite>(	_c._shop._go, "btn_buy/price" );
		_c._shop._wtlPrice					= util.GetComponent<WT_Localize>( _c._shop._go, "btn_buy/price/label" );
		_c._shop._wtlPriceType				= util.GetComponent<WT_Localize>( _c._shop._go, "btn_buy/label" );
		_c._shop._wtlName					= util.GetComponent<WT_Localize>( _c._shop._go, "name" );
		_c._shop._wtlDesc					= util.GetComponent<WT_Localize>( _c._shop._go, "desc" );

		UIEventListener.Get(util.Find(_c._shop._go, "btn_buy")).onClick = this.OnClick_btn_buy_shop;

		// Passive Skill
		_c._passiveSkill._go				= util.Find(gameObject, "skill_passive"  );
		_c._passiveSkill._spIcon			= util.GetComponent<UISprite>(	_c._passiveSkill._go, "icon" );
		_c._passiveSkill._spPriceIcon		= util.GetComponent<UISprite>(	_c._passiveSkill._go, "btn_upgrade/price" );
		_c._passiveSkill._wtlName			= util.GetComponent<WT_Localize>( _c._passiveSkill._go, "name" );
		_c._passiveSkill._wtlLevel			= util.GetComponent<WT_Localize>( _c._passiveSkill._go, "level" );
		_c._passiveSkill._wtlCurVal			= util.GetComponent<WT_Localize>( _c._passiveSkill._go, "level/curVal" );
		_c._passiveSkill._goArrow			= util.Find( _c._passiveSkill._go, "level/arrow" );
		_c._passiveSkill._wtlIncVal			= util.GetComponent<WT_Localize>( _c._passiveSkill._go, "level/incVal" );
		_c._passiveSkill._wtlGold			= util.GetComponent<WT_Localize>( _c._passiveSkill._go, "btn_upgrade/price/label" );
		UIEventListener.Get(util.Find(_c._passiveSkill._go, "btn_upgrade")).onClick = this.OnClick_btn_upgrade_skill;

		// Active Skill
		_c._activeSkill._go					= util.Find(gameObject, "skill_active"  );
		_c._activeSkill._spIcon				= util.GetComponent<UISprite>(	_c._activeSkill._go, "icon" );
		_c._activeSkill._spPriceIcon		= util.GetComponent<UISprite>(	_c._activeSkill._go, "btn_upgrade/price" );
		_c._activeSkill._wtlName			= util.GetComponent<WT_Localize>( _c._activeSkill._go, "name" );
		_c._activeSkill._wtlDesc			= util.GetComponent<WT_Localize>( _c._activeSkill._go, "desc" );
		_c._activeSkill._wtlLevel			= util.GetComponent<WT_Localize>( _c._activeSkill._go, "level" );
		_c._activeSkill._wtlCurVal			= util.GetComponent<WT_Localize>( _c._activeSkill._go, "level/curVal" );
		_c._activeSkill._goArrow			= util.Find( _c._activeSkill._go, "level/arrow" );
		_c._activeSkill._wtlIncVal			= util.GetComponent<WT_Localize>( _c._activeSkill._go, "level/incVal" );
		_c._activeSkill._wtlGold				= util.GetComponent<WT_Localize>( _c._activeSkill._go, "btn_upgrade/price/label" );
		UIEventListener.Get(util.Find(_c._activeSkill._go, "btn_upgrade")).onClick = this.OnClick_btn_upgrade_skill;

		// Artifact 
		_c._artifact._go					= util.Find(gameObject, "artifact"  );
		_c._artifact._spIcon				= util.GetComponent<UISprite>(	_c._artifact._go, "icon" );
		_c._artifact._spPriceIcon			= util.GetComponent<UISprite>(	_c._artifact._go, "btn_upgrade/price" );
		_c._artifact._wtlName				= util.GetComponent<WT_Localize>( _c._artifact._go, "name" );
		_c._artifact._wtlLevel				= util.GetComponent<WT_Localize>( _c._artifact._go, "name/level" );
		_c._artifact._wtlPrice				= util.GetComponent<WT_Localize>( _c._artifact._go, "btn_upgrade/price/label" );
		_c._artifact._lblDesc1				= util.GetComponent<UILabel>( _c._artifact._go, "desc1" );
		_c._artifact._lblDesc2				= util.GetComponent<UILabel>( _c._artifact._go, "desc2" );
		UIEventListener.Get(util.Find(_c._artifact._go, "btn_upgrade")).onClick = this.OnClick_btn_upgrade_artifact;
		// A click on the row itself goes to OnClick_btn_bg, which only acts when the row shows an
		// artifact.
		UIEventListener.Get(gameObject).onClick = this.OnClick_btn_bg;

		// ArtifactGacha 
		_c._artifactGacha._go				= util.Find(gameObject, "artifact_gacha"  );
		_c._artifactGacha._spPriceIcon		= util.GetComponent<UISprite>(	_c._artifactGacha._go, "btn_upgrade/price" );
		_c._artifactGacha._wtlPrice			= util.GetComponent<WT_Localize>( _c._artifactGacha._go, "btn_upgrade/price/label" );
		_c._goRebirth						= util.Find( gameObject, "rebirth" );
		UIEventListener.Get(util.Find(_c._artifactGacha._go, "btn_upgrade")).onClick = this.OnClick_btn_artifact_gacha;
		UIEventListener.Get(util.Find(_c._goRebirth, "btn_upgrade")).onClick = this.OnClick_btn_rebirth;
	}

	/// <summary>
	/// Nulls every data reference so none from an earlier binding survives the type change, then
	/// leaves only the matching sub-panel active.
	/// </summary>
	void SetType( TYPE type )
	{
		_type				= type;
		_passiveSkill 		= null;
		_activeSkill		= null;
		_userArtifact		= null;
		_shopInfo			= null;

		_c._shop._go.SetActive( type == TYPE.SHOP );
		_c._activeSkill._go.SetActive( type == TYPE.ACTIVE_SKILL );
		_c._passiveSkill._go.SetActive( type == TYPE.PASSIVE_SKILL );
		_c._artifact._go.SetActive( type == TYPE.ARTIFACT );
		_c._artifactGacha._go.SetActive( type == TYPE.ARTIFACT_GACHA );
		_c._goRebirth.SetActive( type == TYPE.REBIRTH );
	}

	/// <summary>
	/// A priceType of 0 means a cash price with the cash icon and the "buy" label. Any other value
	/// shows the "ad_show" label with no price icon and hides the price text.
	/// </summary>
	public void Initialize( ShopInfo shopInfo )
	{
		if( !_bindComponent )
		{
			this.InitComponent();
			_bindComponent = true;
		}

		this.SetType( TYPE.SHOP );

		_shopInfo			= shopInfo;

		// A null offer returns after the switch to the shop panel and leaves its widgets as they
		// were.
		if( shopInfo == null )
			return;

		UtilForNGUI.SetSprite( _c._shop._spIcon, shopInfo.icon, string.Empty );
		_c._shop._wtlName.Set( StringManager.Instance.Get( shopInfo.name ) );

		_c._shop._wtlPrice.gameObject.SetActive( shopInfo.priceType == 0 );
		if( shopInfo.priceType == 0 )
		{
			_c._shop._spPriceIcon.spriteName = StringManager.Instance.GetIcon( ITEM_TYPE.CASH );
			_c._shop._wtlPriceType.SetKey( "buy" );
			_c._shop._wtlPriceType.Set();
			_c._shop._wtlPrice.Set( shopInfo.price );
		}
		else
		{
			_c._shop._spPriceIcon.spriteName = string.Empty;
			_c._shop._wtlPriceType.SetKey( "ad_show" );
			_c._shop._wtlPriceType.Set();
		}

		// The gold shown is the current stage's enemy total gold (count 1) times shopInfo.value.
		// For example, a total of 200 and a value of 3 display 600, formatted by GetNumberString.
		// AdjustShop uses the same formula, so the amount granted matches the text while the stage
		// is unchanged.
		if( shopInfo.type == SHOP_TYPE.SHOP_GOLD )
		{
			double goldGain = gameutil.GetEnemyTotalGold( GameGlobal.Instance._ingameData._curStage, 1 ) * shopInfo.value;
			string totalGoldSt = gameutil.GetNumberString( goldGain );
			_c._shop._wtlDesc.Set( StringManager.Instance.Get( shopInfo.desc, totalGoldSt ) );
		}
		else if( shopInfo.type == SHOP_TYPE.SHOP_FUSION )
		{
			// For fusion offers shopInfo.value is a ClickBuffInfo id; that buff's duration divided
			// by TimeManager.MIN_SEC is passed into the description.
			ClickBuffInfo info = DataManager.Instance._lstClickBuffInfo.Find( x => x.id == shopInfo.value );
			_c._shop._wtlDesc.Set( StringManager.Instance.Get( shopInfo.desc, info.duration / TimeManager.MIN_SEC ) );
		}

		// Only ad-paid fusion offers are stage-locked. With adUnlockStage 10, stage 7 shows the
		// overlay labelled 10 and stage 10 hides it. Every other shop offer clears the overlay.
		if( shopInfo.type == SHOP_TYPE.SHOP_FUSION &&  shopInfo.priceType == 1 )
		{
			int unlockStage = DataManager.Instance._stageDesignInfo.adUnlockStage;
			bool disabled = unlockStage > GameGlobal.Instance._ingameData._curStage;
			_c.disable.SetActive( disabled );
			_c._wtlDisable.Set( unlockStage );
		}
		else
		{
			_c.disable.SetActive( false );
		}
	}

	/// <summary>
	/// Shows the current value pair and, below max level, the next level's pair and the upgrade
	/// gold. At max level the arrow and increment are hidden and the gold label shows the
	/// "max_level" text.
	/// </summary>
	public void Initialize( PassiveSkill passiveSkill )
	{
		if( !_bindComponent )
		{
			this.InitComponent();
			_bindComponent = true;
		}

		this.SetType( TYPE.PASSIVE_SKILL );

		_passiveSkill 		= passiveSkill;

		UtilForNGUI.SetSprite( _c._passiveSkill._spIcon, _passiveSkill._info.icon, string.Empty );
		_c._passiveSkill._wtlName.Set( StringManager.Instance.Get( _passiveSkill._info.name ) );
		_c._passiveSkill._wtlLevel.Set( _passiveSkill._level );
		// The key is assigned before Set so that the description string is the one that formats
		// the two values.
		_c._passiveSkill._wtlCurVal._key = _passiveSkill._info.desc;
		_c._passiveSkill._wtlCurVal.Set( gameutil.GetNumberString( _passiveSkill._value ), gameutil.GetNumberString( _passiveSkill._value2 ) );
		_c._passiveSkill._spPriceIcon.spriteName = StringManager.Instance.GetIcon( ITEM_TYPE.GOLD );

		_c._passiveSkill._goArrow.SetActive( !_passiveSkill.IsMaxLevel() );
		_c._passiveSkill._wtlIncVal.gameObject.SetActive( !_passiveSkill.IsMaxLevel() );

		if( _passiveSkill.IsMaxLevel() )
		{
			_c._passiveSkill._wtlGold.Set( StringManager.Instance.Get( "max_level" ) );
		}
		else
		{
			_c._passiveSkill._wtlIncVal._key = _passiveSkill._info.desc;

			// The next level's values come from the level table at _level + 1; this branch runs
			// only when the skill is not at max level.
			double 	level_value 	= DataManager.Instance._dicPassiveSkillLevelInfo[ _passiveSkill._id ][ _passiveSkill._level + 1 ].value;
			double 	level_value2	= DataManager.Instance._dicPassiveSkillLevelInfo[ _passiveSkill._id ][ _passiveSkill._level + 1 ].value2;
			_c._passiveSkill._wtlIncVal.Set( gameutil.GetNumberString( level_value ), gameutil.GetNumberString( level_value2 ) );
			_c._passiveSkill._wtlGold.Set( gameutil.GetNumberString( _passiveSkill.GetUpgradeGold() ) );
		}

		// Locked while activeStage is greater than the current stage. With activeStage 5, stage 4
		// is locked and stage 5 is open. The label is filled even when the overlay is hidden.
		bool disabled = passiveSkill._info.activeStage > GameGlobal.Instance._ingameData._curStage;
		_c.disable.SetActive( disabled );
		_c._wtlDisable.Set( passiveSkill._info.activeStage );
	}

	/// <summary>
	/// Same layout as the passive overload, but with a single value formatted through the
	/// desc_increase key, and the next value taken from GetActiveSkillLevelInfo.
	/// </summary>
	public void Initialize( ActiveSkill activeSkill )
	{
		if( !_bindComponent )
		{
			this.InitComponent();
			_bindComponent = true;
		}

		this.SetType( TYPE.ACTIVE_SKILL );

		_activeSkill = activeSkill;

		// A null skill returns after the switch to the active-skill panel, leaving its widgets
		// unchanged.
		if( activeSkill == null )
			return;

		UtilForNGUI.SetSprite( _c._activeSkill._spIcon, _activeSkill._info.icon, 	string.Empty );
		_c._activeSkill._wtlName.Set( StringManager.Instance.Get( _activeSkill._info.name ) );
		_c._activeSkill._wtlDesc.Set( StringManager.Instance.Get( _activeSkill._info.desc ) );
		_c._activeSkill._wtlLevel.Set( _activeSkill._level );
		_c._activeSkill._wtlCurVal.SetKey( _activeSkill._info.desc_increase );
		_c._activeSkill._wtlCurVal.Set( gameutil.GetNumberString( activeSkill._value ) );
		_c._activeSkill._spPriceIcon.spriteName = StringManager.Instance.GetIcon( ITEM_TYPE.GOLD );

		_c._activeSkill._goArrow.SetActive( !activeSkill.IsMaxLevel() );
		_c._activeSkill._wtlIncVal.gameObject.SetActive( !activeSkill.IsMaxLevel() );

		if( activeSkill.IsMaxLevel() )
		{
			_c._activeSkill._wtlGold.Set( StringManager.Instance.Get( "max_level" ) );
		}
		else
		{
			_c._activeSkill._wtlIncVal.SetKey( _activeSkill._info.desc_increase );

			double value	= DataManager.Instance.GetActiveSkillLevelInfo( _activeSkill._id, _activeSkill._level + 1 ).value;
			_c._activeSkill._wtlIncVal.Set( gameutil.GetNumberString( value ) );
			_c._activeSkill._wtlGold.Set( gameutil.GetNumberString( activeSkill.GetUpgradeGold() ) );
		}

		bool disabled = activeSkill._info.activeStage > GameGlobal.Instance._ingameData._curStage;
		_c.disable.SetActive( disabled );
		_c._wtlDisable.Set( activeSkill._info.activeStage );
	}

	/// <summary>
	/// Artifacts are priced in gas and never stage-locked. The first description line comes from
	/// GetArtifactDesc for the current level, and the second formats desc2 with that level's
	/// addDamage.
	/// </summary>
	public void Initialize( User_Artifact userArtifact )
	{
		if( !_bindComponent )
		{
			this.InitComponent();
			_bindComponent = true;
		}

		SetType( TYPE.ARTIFACT );

		_userArtifact 		= userArtifact;

		int 				curLevel			= userArtifact.level;
		ArtifactInfo 		info 				= DataManager.Instance._dicArtifactInfo[ _userArtifact.id ];
		ArtifactLevelInfo	levelInfo			= DataManager.Instance.GetArtifactLevelInfo( _userArtifact.id, curLevel );

		UtilForNGUI.SetSprite( _c._artifact._spIcon, info.icon, 	string.Empty );
		_c._artifact._wtlName.Set( StringManager.Instance.Get( info.name ) );
		_c._artifact._wtlLevel.Set( curLevel );
		_c._artifact._lblDesc1.text = StringManager.Instance.GetArtifactDesc( userArtifact.id, curLevel );
		_c._artifact._lblDesc2.text = StringManager.Instance.Get( info.desc2, levelInfo.addDamage );
		_c._artifact._spPriceIcon.spriteName = StringManager.Instance.GetIcon( ITEM_TYPE.GAS );

		// The max check uses the level stored in the level-table entry. At max the price label
		// shows "max_level"; otherwise it shows the gas needed to upgrade from curLevel.
		if( levelInfo.level >= info._maxLevel )
		{
			_c._artifact._wtlPrice.Set( StringManager.Instance.Get("max_level") );
		}
		else
		{
			_c._artifact._wtlPrice.Set( DataManager.Instance.GetArtifactUpgradeGas( _userArtifact.id, curLevel )  );
		}

		_c.disable.SetActive( false );
	}

	/// <summary>
	/// Shows the draw price from gameutil in gas; the overlay is always cleared.
	/// </summary>
	public void InitializeArtifactGacha()
	{
		if( !_bindComponent )
		{
			this.InitComponent();
			_bindComponent = true;
		}

		SetType( TYPE.ARTIFACT_GACHA );

		long price = gameutil.GetArtifactGachaPrice();
		_c._artifactGacha._wtlPrice.Set( price );
		_c._artifactGacha._spPriceIcon.spriteName = StringManager.Instance.GetIcon( ITEM_TYPE.GAS );
		_c.disable.SetActive( false );
	}

	/// <summary>
	/// Locked until the current stage reaches rebirthStage. For example, rebirthStage 30 at stage
	/// 29 shows the overlay labelled 30.
	/// </summary>
	public void InitializeRebirth()
	{
		if( !_bindComponent )
		{
			this.InitComponent();
			_bindComponent = true;
		}
		
		SetType( TYPE.REBIRTH );

		int stage = DataManager.Instance._stageDesignInfo.rebirthStage;

		bool disabled = stage > GameGlobal.Instance._ingameData._curStage;
		_c.disable.SetActive( disabled );
		_c._wtlDisable.Set( stage );
	}

	// 광고를 보거나 돈을 지불해서 상점 특정 기능을 활성화 시킴
	void OnClick_btn_buy_shop( GameObject go )
	{
		// A fusion offer is refused while a fusion buff is active, before any wallet check or ad,
		// so nothing is charged or played.
		if( _shopInfo.type == SHOP_TYPE.SHOP_FUSION && ClickBuffManager.Instance.HasBuffType( CLICK_BUFF_TYPE.FUSION ) )
		{
			PopupManager.ShowToastID( "msg_already_fusion" );
			return;
		}

		// Cash offers must pass CheckWallet before AdjustShop deducts the price. A priceType other
		// than 0 or 1 does nothing on click.
		if( _shopInfo.priceType == 0 )
		{
			if( !gameutil.CheckWallet( ITEM_TYPE.CASH, _shopInfo.price, true ) )
			return;

			AdjustShop();
		}else if( _shopInfo.priceType == 1 )
		{
			// With no video ad available the click ends with the "ad_empty" toast. Otherwise the
			// start time is stamped and the ad is shown with OnAdFinish as its callback.
			if( !AdManager.Instance.IsAbleShowAnyVideoAd() )
			{
				PopupManager.ShowToastID( "ad_empty" );
				return;
			}

			_lastSkillUseTicks = System.DateTime.UtcNow.Ticks;

			AdManager.Instance.ShowAd( AdManager.AD_REWARD_TYPE.NONE, this.OnAdFinish );
		}
	}

	// 결과값을 보고 스킬 트리거
	void OnAdFinish( AdManager.AD_SHOW_RESULT result, AdManager.AD_REWARD_TYPE rewardType )
	{
		// Elapsed ad time goes to AddTicksActiveSkill whatever the result; a 30-second ad adds
		// 300,000,000 ticks. The reward is applied only on SUCCESS.
		long endTicks 	= System.DateTime.UtcNow.Ticks;
		long play_ticks		= endTicks - _lastSkillUseTicks;
		gameutil.AddTicksActiveSkill( play_ticks );

		if( result != AdManager.AD_SHOW_RESULT.SUCCESS )
			return;

		AdjustShop();
	}

	/// <summary>
	/// Gold offers credit the same amount shown in the description through the _gold setter. Cash
	/// is deducted only when priceType is 0, so ad rewards cost nothing. The data is saved and the
	/// wallet UI refreshed afterwards.
	/// </summary>
	void AdjustShop()
	{
		if( _shopInfo.type == SHOP_TYPE.SHOP_GOLD )
		{
			double gainGold = gameutil.GetEnemyTotalGold( GameGlobal.Instance._ingameData._curStage, 1 ) * _shopInfo.value;
			PopupManager.ShowToastWallet( ITEM_TYPE.GOLD, gainGold );

			GameGlobal.Instance._ingameData._gold += gainGold;

			if( _shopInfo.priceType == 0 )
			{
				GameGlobal.Instance._ingameData._cash -= _shopInfo.price;
			}

			GameGlobal.Instance.SaveIngameData();
		}
		else if( _shopInfo.type == SHOP_TYPE.SHOP_FUSION )
		{
			// The fusion check is repeated here because the ad path reaches this point only after
			// the ad finishes. When it fails, the method returns before the save and the wallet
			// refresh.
			if( ClickBuffManager.Instance.HasBuffType( CLICK_BUFF_TYPE.FUSION ) )
			{
				PopupManager.ShowToastID( "msg_already_fusion" );
				return;
			}

			ClickBuffManager.Instance.AddFusionBuff( _shopInfo.value );
			PopupManager.ShowToastID( "msg_fusion" );

			if( _shopInfo.priceType == 0 )
			{
				GameGlobal.Instance._ingameData._cash -= _shopInfo.price;
			}
			
			GameGlobal.Instance.SaveIngameData();
		}

		GameGlobal.Instance._gameScene._ui.RefreshWallet();
	}

	// 스킬 레벨업
	void OnClick_btn_upgrade_skill( GameObject go )
	{
		// The click event is sent first, even when the upgrade call that follows does nothing.
		EH.Send( EH.ON_CLICK_BUTTON, CLICK_BUTTON_TYPE.SKILL_UPGRADE );

		if( _type == TYPE.PASSIVE_SKILL )
		{
			GameGlobal.Instance._gameScene.UpgradePassiveSkill( _passiveSkill._id );
		}
		else if( _type == TYPE.ACTIVE_SKILL )
		{
			GameGlobal.Instance._gameScene.UpgradeActiveSkill( _activeSkill._id );
		}
	}

	void OnClick_btn_upgrade_artifact( GameObject go )
	{
		EH.Send( EH.ON_CLICK_BUTTON, CLICK_BUTTON_TYPE.SKILL_UPGRADE );

		GameGlobal.Instance._gameScene.ArtifactUpgrade( _userArtifact );
	}

	void OnClick_btn_bg( GameObject go )
	{
		if( _type == TYPE.ARTIFACT )
		{
			// The resale popup opens only for artifact rows; background clicks on other types are
			// ignored.
			PopupManager.Show<Popup_ArtifactReSell> ( _userArtifact );
		}
	}

	void OnClick_btn_artifact_gacha( GameObject go )
	{
		// Checks run in order: no draw once every artifact is owned, then a gas check for the
		// current price, then a confirm popup whose Yes button calls ArtifactGacha. No gas is
		// deducted here.
		if( gameutil.HasAllArtifact() )
		{
			PopupManager.ShowToastID("notice_max_artifact");
			return;
		}

		long price = gameutil.GetArtifactGachaPrice();
		if( !gameutil.CheckWallet( ITEM_TYPE.GAS, price, true ) )
			return;

		Popup_YesNo.ARG arg = new Popup_YesNo.ARG();
		arg._msg	= StringManager.Instance.Get("artifact_gacha_confirm");
		arg._cbYes 	= GameGlobal.Instance._gameScene.ArtifactGacha;
		PopupManager.Show<Popup_YesNo> ( arg );
	}

	void OnClick_btn_rebirth( GameObject go )
	{
		// The rebirth popup is opened with a null argument.
		PopupManager.Show<Popup_Rebirth> ( null );
	}
}
