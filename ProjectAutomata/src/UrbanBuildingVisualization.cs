/*
 * Abstract base that places a building's visual model. On a fresh build it chooses a rotation and
 * corner flag, either from the building itself, at random or by facing adjacent road, and builds
 * the model from the subclass's prefab. After a savegame load it rebuilds from the saved rotation
 * and corner with the subclass's savegame prefab. The model is rotated, centred on the footprint
 * and then reported to every IVisualizationChangedListener on the same object, which Awake
 * collects beforehand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public abstract class UrbanBuildingVisualization : BuildingBehaviour, IBuildingBuiltCallbackReceiver, IWorldReadyListener, IVisuals
    {
	public enum RotationType
	{
	    FACE_ROAD,
	    ANY_ROTATION,
	    DO_NOT_ROTATE,
	}
	/// <summary>
	/// Any value other than DO_NOT_ROTATE and ANY_ROTATION takes the road-facing search in
	/// GetRotation.
	/// </summary>
	public RotationType visualizationRotation;
	/// <summary>
	/// _rotation holds a Direction value and _corner tells whether a road corner was found. Both
	/// are saved so RestoreVisualization can reuse them.
	/// </summary>
	[SavegameSerialized]
	protected int _rotation;
	[SavegameSerialized]
	protected bool _corner;
	private List<IVisualizationChangedListener> _visualsChangedListeners = new List<IVisualizationChangedListener>();

	protected abstract GameObject GetVisualizationPrefab();
	protected abstract GameObject GetSavegameVisualizationPrefab();
	protected abstract GameObject GetVisualizationRuntimeInstance(GameObject visualizationPrefab);

	public GameObject visualizationInstance
        {
	    get;
	    private set;
        }

	private void InitializeVisualization()
	{
	    var tile = Tile.GetIndex(transform.position);
	    GetRotation(tile, out _rotation, out _corner);
	    var visualizationPrefab = GetVisualizationPrefab();
	    InitializeVisualationRuntimeInstance(visualizationPrefab);
        }

        private void RestoreVisualization()
	{
	    var visualizationPrefab = GetSavegameVisualizationPrefab();
	    InitializeVisualationRuntimeInstance(visualizationPrefab);
        }

        private void InitializeVisualationRuntimeInstance(GameObject visualizationPrefab)
	{
	    var width = building.topology.width;
	    var height = building.topology.height;
	    // Local offset to the footprint centre: a 3×2 building gives (1, 0, 0.5).
	    var tileCenter = new Vector3((width - 1) * 0.5f, 0f, (height - 1) * 0.5f);
	    visualizationInstance = GetVisualizationRuntimeInstance(visualizationPrefab);
	    visualizationInstance.transform.rotation = Tile.GetRotation((Direction) _rotation);
	    visualizationInstance.transform.localPosition = tileCenter;
	    foreach(var visualsChangedListener in _visualsChangedListeners)
            {
	        visualsChangedListener.OnVisualizationChanged(visualizationInstance);
	    }
        }

        private void GetRotation(int tile, out int rotation, out bool corner)
	{
	    if(visualizationRotation == RotationType.DO_NOT_ROTATE)
            {
	        rotation = Tile.GetDirection(building.transform.rotation);
	        corner = false;
	        return;
	    }
	    if(visualizationRotation == RotationType.ANY_ROTATION)
            {
	        rotation = UnityEngine.Random.Range(0, 4);
	        corner = false;
	        return;
	    }
	    // A single-tile building uses the neighbour test; anything larger checks whole sides of
	    // its surrounding path.
	    if(Mathf.Max(building.topology.width, building.topology.height) == 1)
            {
	        GetSmallVisualizationRotation(tile, out rotation, out corner);
	        return;
	    }
	    GetLargeVisualizationRotation(tile, out rotation, out corner);
	}

	private void GetSmallVisualizationRotation(int tile, out int rotation, out bool corner)
	{
	    var roadNetwork = ConnectivityNetworks.Road;
	    var northTile = tile + Tile.dir4[(int) Direction.North];
	    var eastTile = tile + Tile.dir4[(int) Direction.East];
	    var southTile = tile + Tile.dir4[(int) Direction.South];
	    var westTile = tile + Tile.dir4[(int) Direction.West];
	    // A corner is two road neighbours at right angles, and the first found in the order NE,
	    // SE, SW, NW sets the rotation, so roads east and south give East with corner true.
	    var hasNorthEastConnection = roadNetwork.At(northTile) && roadNetwork.At(eastTile);
	    var hasSouthEastConnection = roadNetwork.At(eastTile) && roadNetwork.At(southTile);
	    var hasSouthWestConnection = roadNetwork.At(southTile) && roadNetwork.At(westTile);
	    var hasNorthWestConnection = roadNetwork.At(westTile) && roadNetwork.At(northTile);
	    if(hasNorthEastConnection)
            {
	        rotation = (byte) Direction.North;
	    }
            else if(hasSouthEastConnection)
            {
	        rotation = (byte) Direction.East;
	    }
            else if(hasSouthWestConnection)
            {
	        rotation = (byte) Direction.South;
	    }
            else if(hasNorthWestConnection)
            {
	        rotation = (byte) Direction.West;
	    }
            else
            {
		// 255 marks that no road was found yet. Failing a corner, the first road neighbour in dir4
		// order is used, and a tile with no road neighbour throws.
		rotation = 255;
		for(var i = 0; i < 4; ++i)
		{
		    var tileInDirection = tile + Tile.dir4[i];
		    if(roadNetwork.At(tileInDirection))
		    {
			rotation = (byte) Tile.directions[i];
			break;
		    }
		}
		if(rotation == 255)
		{
		    throw new InvalidOperationException();
		}
	    }
	    corner = hasNorthEastConnection || hasSouthEastConnection || hasSouthWestConnection || hasNorthWestConnection;
	}

	private void GetLargeVisualizationRotation(int tile, out int rotation, out bool corner)
	{
	    corner = false;
	    var roadNetwork = ConnectivityNetworks.Road;
	    var direction = (Direction) Tile.GetDirection(transform.rotation);
	    // Width and height are swapped for east or west facing so they match the side lengths
	    // along the rotated path.
	    var buildingWidth = direction == Direction.South || direction == Direction.North ? building.topology.width : building.topology.height;
	    var buildingHeight = direction == Direction.South || direction == Direction.North ? building.topology.height : building.topology.width;
	    var pathLength = building.topology.width;
	    var path = ListPool<int>.Get();
	    building.topology.GetPathAroundBuilding(tile, direction, path, PathHelper.MakePathOptions.DO_NOT_INCLUDE_CORNERS);
	    var currentIndex = 0;
	    // A random side is the starting point, and currentIndex skips the earlier sides, which run
	    // width, height, width, height along the path.
	    var currentRotation = UnityEngine.Random.Range(0, 4);
	    if(currentRotation >= 1)
            {
                currentIndex += buildingWidth;
            }
	    if(currentRotation >= 2)
            {
                currentIndex += buildingHeight;
            }
	    if(currentRotation >= 3)
            {
                currentIndex += buildingWidth;
            }
	    // Sides are visited in turn, wrapping by path length. A side is taken only when its length
	    // equals the topology width and every tile on it is road: roadScore counts down from the
	    // side length, and reaching zero returns that side's rotation. After four sides without a
	    // match, the method throws.
	    for(var i = 0; i < 4; ++i)
            {
	        var sideLength = currentRotation == 0 || currentRotation == 2 ? buildingWidth : buildingHeight;
	        if(pathLength == sideLength)
                {
		    var roadScore = sideLength;
		    for(var j = 0; j < sideLength; ++j)
                    {
		        var pathIndex = path[currentIndex + j];
		        if(!roadNetwork.At(pathIndex))
                        {
			    break;
		        }
		        if(--roadScore != 0)
                        {
			    continue;
		        }
		        rotation = currentRotation;
		        ListPool<int>.Return(path);
		        return;
		    }
		}
	        currentIndex = (currentIndex + sideLength) % path.Count;
	        currentRotation = (currentRotation + 1) % 4;
	    }
	    ListPool<int>.Return(path);
	    throw new InvalidOperationException();
	}

        public void Awake()
	{
	    GetComponents<IVisualizationChangedListener>(_visualsChangedListeners);
        }

        public virtual void OnBuilt(Building building)
	{
	    InitializeVisualization();
        }

        /// <summary>
        /// A fresh build is handled by OnBuilt, so only a savegame load restores here.
        /// </summary>
        public virtual void OnWorldBecameReady(bool isLoadedFromSavegame)
	{
	    if(!isLoadedFromSavegame)
            {
	        return;
	    }
	    RestoreVisualization();
        }
    }
}
