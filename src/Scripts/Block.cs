/*
 * Map tile component that chooses and builds its prefab from the block type family, and for unit
 * blocks shows the tile art named by the map resource set. Create builds the object and attaches
 * the component; Initialize must follow before SetTile, because it finds the spawn and normal tile
 * groups that SetTile toggles.
 */
using System;
using UnityEngine;

public class Block : MonoBehaviour
{
	public enum STATE
	{
		NONE = 0,

		LANDING,
	}
	
	public Map _map { get; private set; }
	public BlockInfo _blockInfo { get; private set; }
	public int _index { get; private set; }
	public GameObject _go;
	public Transform _tr;
	GameObject _goTileSpawn;
	GameObject _goTileNormal;
	public Unit _unit { get; private set; }
	public STATE _state { get; private set; }

	/// <summary>
	/// Maps a pass direction to its prefab path; NONE and any unlisted direction give an empty
	/// path.
	/// </summary>
	static string GetPathPrefabPath(BLOCK_PASS_DIR dir)
	{
	    if (dir == BLOCK_PASS_DIR.UP)
		    return "Prefab/Map/Block_UP";

	    if (dir == BLOCK_PASS_DIR.DOWN)
		    return "Prefab/Map/Block_DOWN";

	    if (dir == BLOCK_PASS_DIR.LEFT)
		    return "Prefab/Map/Block_LEFT";

	    if (dir == BLOCK_PASS_DIR.RIGHT)
		    return "Prefab/Map/Block_RIGHT";

	    if (dir == BLOCK_PASS_DIR.CROSS)
		    return "Prefab/Map/Block_CROSS";

	    if (dir == BLOCK_PASS_DIR.RIGHT_UP)
		    return "Prefab/Map/Block_RIGHT_UP";

	    if (dir == BLOCK_PASS_DIR.RIGHT_DOWN)
		    return "Prefab/Map/Block_RIGHT_DOWN";

	    if (dir == BLOCK_PASS_DIR.LEFT_UP)
		    return "Prefab/Map/Block_LEFT_UP";

	    if (dir == BLOCK_PASS_DIR.LEFT_DOWN)
		    return "Prefab/Map/Block_LEFT_DOWN";
		return string.Empty;
	}

	/// <summary>
	/// Families other than enemy-pass, unit and none leave the path empty.
	/// </summary>
	public static Block Create(BlockInfo blockInfo, GameObject goParent)
	{
		string blockPrefabPath = string.Empty;
		if( gameutil.GetBlockTypeFamily( blockInfo.type) == BLOCK_TYPE.ENEMY_PASS)
		{
			blockPrefabPath = GetPathPrefabPath(blockInfo.passDir1);
		}
		else if( gameutil.GetBlockTypeFamily( blockInfo.type) == BLOCK_TYPE.UNIT)
		{
			blockPrefabPath = "Prefab/Map/Block_UNIT";
		}
		else if( gameutil.GetBlockTypeFamily( blockInfo.type) == BLOCK_TYPE.NONE)
		{
			blockPrefabPath = "Prefab/Map/Block_NONE";
		}
		GameObject go = ResourceManager.Instantiate(blockPrefabPath, goParent);
		go.transform.localScale = Vector3.one * Settings._prefabScale;
		
		Block block = go.AddComponent< Block >();
		block._go = go;
		block._tr = go.transform;

		// An enemy-pass block stacks a second direction prefab under the first when passDir2 is
		// set, making junction shapes.
		if( gameutil.GetBlockTypeFamily( blockInfo.type) == BLOCK_TYPE.ENEMY_PASS)
		{
			string blockPrefabPath2 = GetPathPrefabPath(blockInfo.passDir2);
			if( blockInfo.passDir2 != BLOCK_PASS_DIR.NONE)
			{
				GameObject realBlockGo2 = ResourceManager.Instantiate(blockPrefabPath2, go);
				realBlockGo2.transform.localScale = Vector3.one;
			}
			// Setting every sprite, including inactive ones, to a colour with zero alpha makes
			// enemy-pass blocks invisible while their objects stay in the scene.
			SpriteRenderer[] arrRenderer = go.GetComponentsInChildren<SpriteRenderer>(true);
			foreach( var renderer in arrRenderer)
			{
				renderer.color = new Color(0,0,0,0);
			}
		}
		return block;
	}

	public void Initialize(Map map, BlockInfo blockInfo, int index)
	{
		_map = map;
		_blockInfo = blockInfo;
		_index = index;
		// Only unit-family blocks have these tile groups; for other blocks the fields stay null
		// and SetTile cannot be used.
		if (gameutil.GetBlockTypeFamily(blockInfo.type) == BLOCK_TYPE.UNIT)
		{
			_goTileSpawn = util.Find(_go, "spawn");
			_goTileNormal = util.Find(_go, "normal");
		}
	}

	public void SetState(STATE state)
	{
		_state = state;
	}

	public void SetUnit(Unit unit)
	{
		_unit = unit;
	}

	/// <summary>
	/// Of the visible group, only the child whose name equals the configured tile name stays
	/// active; if no name matches, every tile in that group is hidden.
	/// </summary>
	public void SetTile(MapResourceSetInfo info)
	{
		bool isSpawn = _blockInfo.type == BLOCK_TYPE.UNIT_SPAWN;

		_goTileSpawn.SetActive(isSpawn);
		_goTileNormal.SetActive(!isSpawn);

		if (isSpawn) //소환 가능 타입이라면
		{
			for (int i = 0; i < _goTileSpawn.transform.childCount; i++)
			{
				GameObject goTile = _goTileSpawn.transform.GetChild(i).gameObject;
				goTile.SetActive( goTile.name.Equals(info.spawnTile ) );
			}
		}
		else
		{
			for (int i = 0; i < _goTileNormal.transform.childCount; i++)
			{
				GameObject goTile = _goTileNormal.transform.GetChild(i).gameObject;
				goTile.SetActive( goTile.name.Equals(info.unitTile ) );
			}
		}
	}

}
