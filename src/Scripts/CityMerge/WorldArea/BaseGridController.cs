/*
 * Shared grid logic for one world: a flat list of cells, each with a coordinate, lock flags and a
 * scene object, plus lookups that map world positions, coordinates and entities onto those cells.
 * Entities are not stored here; every occupancy query asks WorldManager for this Type's grid
 * entities and matches them by grid position. Unlock state comes from DataProvider, which decides
 * per coordinate from the world's player experience and progression path. A subclass must fill
 * Cells and GridSize and assign Type, DataProvider and PlayerData before these methods are used.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Entitas;
using Game.Scripts.Data;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace BrataRen.CityMerge.WorldArea
{
    public class BaseGridController
    {
        /// <summary>
        /// Most lookups scan this list linearly, so each call costs one pass over every cell.
        /// </summary>
        public List<Cell> Cells;
        public CityIntVector2 GridSize;
        public WorldType Type { get; protected set; }
        protected WorldManager WorldManager;
        protected DataProvider DataProvider;
        protected PlayerData PlayerData;
        protected GameDataContext GameDataContext;
        protected UINavigationController NavigationController;
        protected CameraSizeController CameraSizeController;
        /// <summary>
        /// DataProvider and PlayerData are not set here; the subclass constructor supplies them.
        /// </summary>
        public BaseGridController(WorldManager worldManager, GameDataContext gameDataContext, UINavigationController navigationController, CameraSizeController cameraSizeController)
        {
            WorldManager = worldManager;
            GameDataContext = gameDataContext;
            NavigationController = navigationController;
            CameraSizeController = cameraSizeController;
        }

        /// <summary>
        /// A locked cell is always set to Hidden, whatever state is passed in.
        /// </summary>
        public void SetGridCellProperties(Cell cell, bool isUnlocked, int sortOrder = 0, GridCellController.CellState state = GridCellController.CellState.Normal)
        {
            var gridCellController = cell.view.GetComponent<GridCellController>();
            gridCellController.SetSortOrder(sortOrder);
            gridCellController.SetUnlocked(isUnlocked);
            gridCellController.SetState(isUnlocked ? state : GridCellController.CellState.Hidden);
        }

        #region Grid

        /// <summary>
        /// Returns the scene position of the closest cell, whether locked or not; with no cells it
        /// returns Vector3.zero.
        /// </summary>
        public Vector3 WorldToCellPosition(Vector3 worldPosition)
        {
            var shortestPath = float.PositiveInfinity;
            var foundPosition = Vector3.zero;
            
            foreach (var cell in Cells)
            {
                var distance = Vector3.Distance(cell.view.transform.position, worldPosition);
                if (distance < shortestPath)
                {
                    shortestPath = distance;
                    foundPosition = cell.view.transform.position;
                }
            }

            return foundPosition;
        }

        /// <summary>
        /// Counts unlocked cells that have no entity at their coordinate, using the 1x1 occupancy
        /// check.
        /// </summary>
        public int GetNumEmptyCells()
        {
            var count = 0;
            var unlockedCells = GetUnlockedCells();
            foreach (var cell in unlockedCells)
            {
                if (IsOccupied(cell.coordinate.x, cell.coordinate.y) == false)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Unlike WorldToCellPosition, only unlocked cells are candidates, and the result is null
        /// when no cell is unlocked.
        /// </summary>
        public Cell GetNearbyCell(Vector3 worldPosition)
        {
            var shortestPath = float.PositiveInfinity;
            Cell foundCell = null;
            
            foreach (var cell in Cells)
            {
                if (cell.isUnlocked)
                {
                    var distance = Vector3.Distance(cell.view.transform.position, worldPosition);
                    if (distance < shortestPath || foundCell == null)
                    {
                        shortestPath = distance;
                        foundCell = cell;
                    }
                }
            }

            return foundCell;
        }

        public Vector3 GetCellPosition(CityIntVector2 coord)
        {
            return GetCellPosition(coord.x, coord.y);
        }
		
        public Vector3 GetCellPosition(int x, int y)
        {
            return GetCell(x, y).view.transform.position;
        }

        public Cell GetCell(CityIntVector2 coordinates)
        {
            return GetCell(coordinates.x, coordinates.y);
        }
        
        /// <summary>
        /// Throws instead of returning null, so GetCellPosition, IsCellTempLocked and
        /// SetCellTempLock also throw for coordinates that have no cell.
        /// </summary>
        public Cell GetCell(int x, int y)
        {
            foreach (var cell in Cells)
            {
                if (cell.coordinate.x == x && cell.coordinate.y == y)
                {
                    return cell;
                }
            }
            
            throw new ArgumentOutOfRangeException(string.Format("There is no cell registered at x: {0} y: {1} coordinate", x, y));
        }
        
        public bool IsOccupied(int xPos, int yPos, Entity ignoreEntity = null)
        {
            return IsOccupied(xPos, yPos, new CityIntVector2(1, 1), ignoreEntity);
        }

        public bool IsCellTempLocked(CityIntVector2 gridPos)
        {
            return IsCellTempLocked(gridPos.x, gridPos.y);
        }

        public bool IsCellTempLocked(int xPos, int yPos)
        {
            var cell = GetCell(xPos, yPos);
            return cell != null && cell.isTempLocked;
        }

        /// <summary>
        /// A temporary lock marks a destination while an entity tweens toward it;
        /// LerpEntityToPosition sets the lock and clears it.
        /// </summary>
        public void SetCellTempLock(int xPos, int yPos, bool locked)
        {
            var cell = GetCell(xPos, yPos);
            cell.isTempLocked = locked;
        }

        public List<Cell> GetUnlockedCells()
        {
            var unlockedCells = new List<Cell>();
            foreach (var c in Cells)
            {
                if (c.isUnlocked)
                {
                    unlockedCells.Add(c);
                }
            }

            return unlockedCells;
        }
        
        /// <summary>
        /// Returns false for any coordinate outside the grid, because the loops never reach it.
        /// When a footprint of the given dimension would run past the far edge, the lookup position
        /// is pulled back until it fits. For example, with GridSize.y 5, yPos 4 and dimension.y 2,
        /// IsValidY fails (4+2-1 is not below 5), so posY becomes 5-2 = 3. The entity is read at
        /// the adjusted position, while the unlock test uses the original one.
        /// </summary>
        public bool IsOccupied(int xPos, int yPos, CityIntVector2 dimension, Entity ignoreEntity = null)
        {
            for (var y = 0; y < GridSize.y; y++)
			{
                for (var x = 0; x < GridSize.x; x++)
                {
                    if (y == yPos && x == xPos)
                    {
                        var posY = y;
                        var posX = x;
                        if (IsValidPosition(posX, posY, dimension) == false)
                        {
                            if (IsValidY(posY, dimension.y) == false)
                            {
                                posY -= posY + dimension.y - GridSize.y;
                            }

                            if (IsValidX(posX, dimension.x) == false)
                            {
                                posX -= posX + dimension.x - GridSize.x;
                            }
                        }

                        var entity = GetEntity(posX, posY);
                        // A cell counts as occupied when it is unlocked and holds an entity other
                        // than ignoreEntity, so an entity can test its own spot without colliding
                        // with itself.
                        return IsCellUnlocked(x, y) && entity != null && (ignoreEntity == null || ignoreEntity != entity);
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// True only when an entity sits at the cell's coordinate and Cells contains an unlocked
        /// cell with that same coordinate.
        /// </summary>
        public bool IsOccupied(Cell cell)
        {
            var occupied = false;
            var entity = GetEntity(cell.coordinate.x, cell.coordinate.y);
            if (entity != null)
            {
                foreach (var c in Cells)
                {
                    if (c.isUnlocked && c.coordinate == cell.coordinate)
                    {
                        occupied = true;
                        break;
                    }
                }
            }

            return occupied;
        }

        public bool IsValidPosition(int x, int y, CityIntVector2 dimension)
        {
            return IsValidX(x, dimension.x) && IsValidY(y, dimension.y);
        }

        /// <summary>
        /// Checks that the whole span from x to x+xDimension-1 lies inside the grid: with
        /// GridSize.x 4, x 3 fits a width of 1 but not a width of 2.
        /// </summary>
        public bool IsValidX(int x, int xDimension = 1)
        {
            return x + xDimension - 1 < GridSize.x && x >= 0;
        }

        public bool IsValidY(int y, int yDimension = 1)
        {
            return y + yDimension - 1 < GridSize.y && y >= 0;
        }
        
        public void ClearCell(int x, int y)
        {
        }
        
        #endregion
        
        #region Entity
        
        public Entity GetEntity(int x, int y)
        {
            return GetEntity(new CityIntVector2(x, y));
        }
        
        /// <summary>
        /// Matches on exact grid position, so an entity is found only at its stored coordinate;
        /// returns null when nothing matches.
        /// </summary>
        public Entity GetEntity(CityIntVector2 gridPosition)
        {
            var entityList = WorldManager.GetAllGridEntities(Type);
            foreach (var entity in entityList)
            {
                if (entity.grid.gridPosition == gridPosition)
                {
                    return entity;
                }
            }
            return null;
        }

        /// <summary>
        /// Passes the entity as ignoreEntity, so placing it again at its current position is not
        /// blocked by the entity itself.
        /// </summary>
        public bool PositionEntity(Entity gridObject, bool persistChange = true)
        {
            return PositionEntity(gridObject, gridObject.grid.gridPosition.x, gridObject.grid.gridPosition.y, persistChange, gridObject);
        }

        /// <summary>
        /// Returns true when the target was occupied, which means the move failed. In both cases
        /// the entity is tagged with this world and added to WorldManager. Its position, view and
        /// saved grid data change only when the move succeeds.
        /// </summary>
        public bool PositionEntity(Entity gridObject, int xPos, int yPos, bool persistChange = true, Entity ignoreEntity = null)
        {
            var isOccupied = IsOccupied(xPos, yPos, gridObject.grid.dimensions, ignoreEntity);
            if (isOccupied == false)
            {
                gridObject.grid.gridPosition.x = xPos;
                gridObject.grid.gridPosition.y = yPos;
                gridObject.view.SetViewToPosition(GetCellPosition(xPos, yPos));
                // Lower rows get higher layer orders, so they draw over rows further back: with
                // GridSize.y 6, yPos 2 gives order 4 and yPos 5 gives order 1.
                gridObject.view.SetViewLayerOrder(Mathf.Clamp(GridSize.y - yPos, 0, GridSize.y));
            }

            gridObject.world.WorldType = Type;
            WorldManager.AddEntity(gridObject, persistChange);
            if (isOccupied == false)
            {
                DataProvider.UpdateDataGridPositions(gridObject.view.entityId, xPos, yPos);
            }
            return isOccupied;
        }
        
        /// <summary>
        /// Same contract as PositionEntity, but the view moves over duration seconds. The
        /// destination is temp-locked at once and released in the tween callback, which also
        /// applies the layer order only after arrival. The grid position and saved data are updated
        /// immediately.
        /// </summary>
        public bool LerpEntityToPosition(Entity gridObject, int xPos, int yPos, bool persistChange = true, Entity ignoreEntity = null, LeanTweenType easeType = LeanTweenType.linear, float duration = 1.0f)
        {
            var isOccupied = IsOccupied(xPos, yPos, gridObject.grid.dimensions, ignoreEntity);
            if (isOccupied == false)
            {
                gridObject.grid.gridPosition.x = xPos;
                gridObject.grid.gridPosition.y = yPos;

                SetCellTempLock(xPos, yPos, true);
                gridObject.view.LerpViewToPosition(GetCellPosition(xPos, yPos), duration, easeType, () =>
                {
                    SetCellTempLock(xPos, yPos, false);
                    gridObject.view.SetViewLayerOrder(Mathf.Clamp(GridSize.y - yPos, 0, GridSize.y));
                });
            }

            gridObject.world.WorldType = Type;
            WorldManager.AddEntity(gridObject, persistChange);
            if (isOccupied == false)
            {
                DataProvider.UpdateDataGridPositions(gridObject.view.entityId, xPos, yPos);
            }
            return isOccupied;
        }
        
        #endregion

        #region Unlock Cells
        
        public bool IsCellUnlocked(int x, int y)
        {
            return IsCellUnlocked(new CityIntVector2(x, y));
        }

        /// <summary>
        /// Reads the current experience and progression path on each call instead of the cell's
        /// cached isUnlocked flag.
        /// </summary>
        public bool IsCellUnlocked(CityIntVector2 coord)
        {
            var playerWorldData = GetPlayerNewWorldData();
            return DataProvider.IsCellUnlocked(playerWorldData.Exp, coord, playerWorldData.ProgressionPath);
        }
        
        /// <summary>
        /// Only turns locked cells into unlocked ones, never the reverse. When at least one cell
        /// opens, the camera refits right away, and the unlock sound plays after the configured
        /// zoom-out time.
        /// </summary>
        public void TryUnlockCells()
        {
            var cellUnlocked = false;
            var playerWorldData = GetPlayerNewWorldData();
            foreach (var c in Cells)
            {
                if (c.isUnlocked == false && DataProvider.IsCellUnlocked(playerWorldData.Exp, c.coordinate, playerWorldData.ProgressionPath))
                {
                    c.isUnlocked = true;
                    var cellController = c.view.GetComponent<GridCellController>();
                    cellController.SetUnlocked(true, true);
                    cellController.SetState(GridCellController.CellState.Normal);
                    cellUnlocked = true;
                }
            }

            if (cellUnlocked)
            {
                CameraSizeController.UpdateSizeAndPosition();
                var gameConfig = DataProvider.GetSingleData<GameConfig>("Data/gameConfig", null);
                LeanTween.delayedCall(gameConfig.cameraZoomOutTime, () =>
                {
                    // The level-up popup is skipped when the First world's level equals the Sunset
                    // activation level, unless the Second world is active. It also needs the
                    // persisted "Shop" flag, and it is not pushed when an info panel is already
                    // the current view.
                    if (DataProvider.GetRealPlayerLevel(WorldType.First) != World.SunsetWorldActivationLevel || World.ActiveWorld == WorldType.Second)
                    {
                        var service = ServiceLocator.Instance.GetService<IPersistencyService>();
                        if (service.GetBool("Shop", false) == true)
                        {
                            if (NavigationController.CurrentView != null)
                            {
                                if (NavigationController.CurrentView.viewId != "info_panel")
                                {
                                    GameDataContext.SetInfoPopup("LEVEL UP!", "MORE SPACE HAS\nBEEN UNLOCKED", "off");
                                    NavigationController.PushView("info_panel");
                                }
                            }
                            else
                            {
                                GameDataContext.SetInfoPopup("LEVEL UP!", "MORE SPACE HAS\nBEEN UNLOCKED", "off");
                                NavigationController.PushView("info_panel");
                            }
                        }                        
                    }
                    
                    BrataRen.CityMerge.Audio.AudioController.Inst.PlayEffect("landUnlocked");
                });
            }
        }

        /// <summary>
        /// Indexes the player's world data by the numeric value of Type, so that array must be
        /// ordered like the WorldType enum.
        /// </summary>
        protected PlayerNewWorldData GetPlayerNewWorldData()
        {
            return PlayerData.NewWorldData[(int) Type];
        }

        /// <summary>
        /// Re-checks only the cells that are currently unlocked and relocks those that no longer
        /// qualify; locked cells stay locked.
        /// </summary>
        public void ClearCells()
        {
            var playerWorldData = GetPlayerNewWorldData();
            foreach (var cell in Cells)
            {
                if (cell.isUnlocked)
                {
                    var isUnlocked = DataProvider.IsCellUnlocked(playerWorldData.Exp, cell.coordinate, playerWorldData.ProgressionPath);
                    cell.isUnlocked = isUnlocked;
                    var cellController = cell.view.GetComponent<GridCellController>();
                    cellController.SetUnlocked(isUnlocked, true);
                    cellController.SetState(isUnlocked ? GridCellController.CellState.Normal : GridCellController.CellState.Hidden);
                }
            }
        }
        
        #endregion

        /// <summary>
        /// Selects unlocked cells in a square around center, center included: range 1 at (3,3)
        /// covers x and y from 2 to 4, which is at most nine cells.
        /// </summary>
        public List<Cell> GetPartyCells(int range, CityIntVector2 center)
        {
            var cells = new List<Cell>();
            foreach (var c in Cells)
            {
                if (c.isUnlocked)
                {
                    if (Math.Abs(c.coordinate.x - center.x) <= range && Math.Abs(c.coordinate.y - center.y) <= range)
                    {
                        cells.Add(c);
                    }
                }
            }

            return cells;
        }
    }
}
