/*
 * Builds a grid map from MapInfo, turns its blocks into an enemy route, and swaps the background,
 * tile art and music by stage. LoadMap fills _lstBlock from the existing children of the "blocks"
 * object and collects the unit blocks. It then walks the route with MakePaths, marks the map
 * loaded and lays the children out on a centred grid. Stage-clear and game-start events reach
 * ReplaceBG only after loading. Block indices are row-major, index = y * width + x, and both the
 * route walk and the layout rely on this.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Map : MonoBehaviour
{
	public	List<Block>						_lstBlock			=	new List<Block>();
	private	List<UnitBlock>					_lstUnitBlock		=	new List<UnitBlock>();
	private	List<Path>						_lstPath			=	new List<Path>();

	private	MapInfo							_mapInfo;
	private	GameObject						_pivotBlock;
	/// <summary>
	/// Set near the end of LoadMap; events that arrive earlier are ignored because there are no
	/// blocks to retile.
	/// </summary>
	private	bool							_isLoaded;
	private	MapResourceSetInfo				_curMapResourceSetInfo;

	private void OnEnable()
	{
		EH.ON_STAGE_CLEAR		+=	ON_STAGE_CLEAR;
		EH.ON_GAMESCENE_START	+=	ON_GAMESCENE_START;
	}

	private void OnDisable()
	{
		EH.ON_STAGE_CLEAR		-=	ON_STAGE_CLEAR;
		EH.ON_GAMESCENE_START	-=	ON_GAMESCENE_START;
	}

	private void ON_STAGE_CLEAR(int stage)
	{
		if (_isLoaded == false)
			return;

		// Art is prepared for the stage about to start, which is one past the cleared stage.
		ReplaceBG(stage + 1);
	}

	private void ON_GAMESCENE_START()
	{
		if (_isLoaded == false)
			return;

		ReplaceBG(GameGlobal.Instance._ingameData._curStage);
	}

	private MapResourceSetInfo GetMapResourceInfo(int stage)
	{
		// Every five stages share a resource set, and the sets cycle through the list. Stages 1-5
		// use index 0 and stages 6-10 use index 1. With 3 sets, stage 16 gives index 3, and 3 % 3
		// = 0.
		int	index	=	(stage - 1) / 5;
		int	realIndex	=	index % DataManager.Instance._lstMapResourceInfo.Count;
		return DataManager.Instance._lstMapResourceInfo[realIndex];
	}

	private void ReplaceBG(int stage)
	{
		MapResourceSetInfo	info	=	GetMapResourceInfo(stage);
		if (info == null)
			return;

		// Nothing is reloaded while the stage stays within the same set.
		if (_curMapResourceSetInfo != null && info.id == _curMapResourceSetInfo.id)
			return;

		_curMapResourceSetInfo	=	info;

		// bg
		SpriteRenderer	sr	=	util.GetComponent<SpriteRenderer>(gameObject, "bg");
		sr.sprite			=	ResourceManager.Load<Sprite>(info.bg);

		// block
		foreach (UnitBlock unitBlock in _lstUnitBlock)
		{
			unitBlock._block.SetTile(info);
		}

		// bgm
		SoundManager.Instance.PlayBgm(info.bgm);
	}

	private void RepositionBlocks()
	{
		float				blockSize	=	Settings._blockSize;
		// These offsets centre the grid on the pivot. With width 5 and block size 1, startX = -2,
		// so the columns sit at -2 through 2. The row count is taken as block count divided by
		// width.
		float				startX		=	-(_mapInfo.width - 1) * blockSize / 2;
		float				startY		=	(_lstBlock.Count / _mapInfo.width - 1) * blockSize / 2;

		// Walks every child of the pivot and uses its child order as the grid index.
		for (int ix = 0; ix < _pivotBlock.transform.childCount; ++ix)
		{
			Transform	trans	=	_pivotBlock.transform.GetChild(ix);

			int	PosX	=	ix % _mapInfo.width;
			int PosY	=	ix / _mapInfo.width;

			float	newX	=	startX + PosX * blockSize;
			float	newY	=	startY - PosY * blockSize;

			trans.localPosition	=	new Vector3(newX, newY, 0);
		}
	}

	public void LoadMap(MapInfo mapInfo)
	{
		_mapInfo	=	mapInfo;
		_pivotBlock	=	util.Find(gameObject, "blocks");

		// blocks
		{
			_lstBlock.Clear();
			_lstUnitBlock.Clear();
			int	ix	=	0;
			foreach (BlockInfo info in mapInfo.blocks)
			{
				// Children of the pivot are reused in order, so the pivot needs at least as many
				// children as mapInfo has blocks.
				GameObject go		=	_pivotBlock.transform.GetChild(ix).gameObject;
				// Removes the previous block visuals from this cell before Block.Create builds new
				// ones.
				NGUITools.DestroyChildren(go.transform);

				Block	block	=	Block.Create(info, go);
				// The block's index is its position in _lstBlock, which matches the row-major
				// layout used by GetNextBlock.
				block.Initialize(this, info, _lstBlock.Count);
				_lstBlock.Add(block);

				// units
				if (gameutil.GetBlockTypeFamily(block._blockInfo.type) == BLOCK_TYPE.UNIT)
				{
					UnitBlock	unitBlock	=	new UnitBlock();
					unitBlock._block		=	block;
					_lstUnitBlock.Add(unitBlock);
				}

				++ix;
			}
		}

		// paths
		MakePaths();

		_isLoaded	=	true;
		RepositionBlocks();
	}

	private bool IsBlockInPath(Block block)
	{
		// Matches by GameObject instance id, which detects the same block appearing again in the
		// route.
		int	index	=	_lstPath.FindIndex(x=>x._block.gameObject.GetInstanceID() == block.gameObject.GetInstanceID());
		return index != -1;
	}

	private void MakePaths()
	{
		_lstPath.Clear();
		Path	prevPath	=	null;
		int		maxCount	=	0;
		while (true)
		{
			// The first step is the ENEMY_PASS_START block; each later step moves one cell from
			// the previous block in that step's direction.
			Block	block		=	prevPath == null ? GetNextBlock(null) : GetNextBlock(prevPath);

			Path	path		=	new Path();
			path._index			=	_lstPath.Count;
			path._block			=	block;
			path._dir			=	path._block._blockInfo.passDir1;

			// 이미 존재하는 길이면 pass2으로 이동
			if (IsBlockInPath(path._block) && path._block._blockInfo.passDir2 != BLOCK_PASS_DIR.NONE)
				path._dir		=	path._block._blockInfo.passDir2;

			_lstPath.Add(path);
			prevPath	=	path;

			// 종점에 도착하기
			if (path._block._blockInfo.type == BLOCK_TYPE.ENEMY_PASS_END)
				break;

			// Stops after 1000 steps so that a route that never reaches an end block cannot loop
			// forever.
			++maxCount;
			if (maxCount > 1000)
			{
				WTLog.LogError("Too long paths");
				break;
			}
		}
	}

	public Path GetNextPath(int curPathIndex)
	{
		// Wraps from the last route entry back to the first.
		if (curPathIndex == _lstPath.Count - 1)
			return _lstPath[0];

		return _lstPath[curPathIndex + 1];
	}

	private Block GetNextBlock(Path from)
	{
		if (from == null)
			return GetStartBlock();

		// Only blocks in the ENEMY_PASS family carry pass directions.
		if (gameutil.GetBlockTypeFamily(from._block._blockInfo.type) != BLOCK_TYPE.ENEMY_PASS)
		{
			WTLog.LogError("GetNextBlock failed.");
			return null;
		}

		int	index	=	-1;
		// Neighbours are found by index arithmetic on the row-major grid. With width 7 and the
		// current block at 10, UP gives 3 and RIGHT_DOWN gives 10 + 1 + 7 = 18.
		switch (from._dir)
		{
			case BLOCK_PASS_DIR.UP:
				index	=	from._block._index - _mapInfo.width;
				break;
			case BLOCK_PASS_DIR.DOWN:
				index	=	from._block._index + _mapInfo.width;
				break;
			case BLOCK_PASS_DIR.LEFT:
				index	=	from._block._index - 1;
				break;
			case BLOCK_PASS_DIR.RIGHT:
				index	=	from._block._index + 1;
				break;
			case BLOCK_PASS_DIR.RIGHT_UP:
				index	=	(from._block._index + 1) - _mapInfo.width;
				break;
			case BLOCK_PASS_DIR.RIGHT_DOWN:
				index	=	(from._block._index + 1) + _mapInfo.width;
				break;
			case BLOCK_PASS_DIR.LEFT_UP:
				index	=	(from._block._index - 1) - _mapInfo.width;
				break;
			case BLOCK_PASS_DIR.LEFT_DOWN:
				index	=	(from._block._index - 1) + _mapInfo.width;
				break;

			default:
				WTLog.LogError("GetNextBlock failed.");
				return null;
		}

		return GetBlock(index);
	}

	public Block GetBlock(int index)
	{
		// Indices that fail HasIndex return null.
		if (_lstBlock.HasIndex(index) == false)
			return null;

		return _lstBlock[index];
	}


	public Block GetStartBlock()
	{
		// Returns the first start block, or null if there is none.
		Block	block	=	_lstBlock.Find(x=>x._blockInfo.type == BLOCK_TYPE.ENEMY_PASS_START);
		return block;
	}

	public Block	GetNearestBlock(Vector3 pos)
	{
		// Stores each unit block's distance to pos, then sorts the list so the nearest comes
		// first. That block is returned only if it lies within 100 units, otherwise null.
		foreach (UnitBlock	unitBlock in _lstUnitBlock)
		{
			unitBlock._distance	=	Vector3.Distance(unitBlock._block.transform.position, pos);
		}

		_lstUnitBlock.Sort((lhs, rhs)=>lhs._distance.CompareTo(rhs._distance));

		if (_lstUnitBlock[0]._distance < 100.0f)
			return _lstUnitBlock[0]._block;

		return null;
	}

	/// <summary>
	/// Pairs a unit block with a scratch distance used by GetNearestBlock for sorting.
	/// </summary>
	private class UnitBlock
	{
		public Block		_block;
		public float		_distance;
	}

	/// <summary>
	/// One route step: its position in _lstPath, its block, and the direction taken when leaving
	/// that block.
	/// </summary>
	public class Path
	{
		public int				_index;
		public Block			_block;
		public BLOCK_PASS_DIR	_dir;
	}
}
