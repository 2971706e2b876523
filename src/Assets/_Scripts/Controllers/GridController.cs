/*
 * Builds and queries the city grid. The constructor reads grid size, cell prefab, spacing and
 * start position from game config, along with the default player data. Initialize then creates one
 * cell view per coordinate under a parent object. Later calls find cells by coordinate or nearest
 * world position, test occupancy against the entities the world manager holds, and place or tween
 * entities onto cells, registering them with the world manager. Each Cell caches its unlock state,
 * and TryUnlockCells refreshes it from the player's experience, which can trigger a camera refit
 * and a delayed level-up popup. Initialize must run before any lookup, because the cell list is
 * created there.
 */
using BrataRen.CityMerge;
using System;
using System.Collections.Generic;
using BrataRen.Framework.Services;
using UnityEngine;
using BrataRen.CityMerge.Data;
using BrataRen.Framework.UI;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.WorldArea;
using BrataRen.CityMerge.Audio;

namespace BrataRen.CityMerge.Controllers
{
    using Entitas;

    public class GridController : IInitializeSystem
    {
        private GameObject cellPrefab;
        private float cellSpacingFactor;
        private CityIntVector2 gridSize;
        private CityVector2 gridStartPos;
        private WorldManager worldManager;
        private DataProvider dataProvider;
        private PlayerData playerData;
        /// <summary>
        /// Filled row by row in Initialize and null until then, so every lookup before Initialize
        /// fails.
        /// </summary>
        private List<Cell> cells;
        private GameObject gridParent;

        private GameDataContext gameDataContext;
        private UINavigationController navigationController;
        private CameraSizeController cameraSizeController;


        public GridController(WorldManager worldManager, GameDataContext gameDataContext, UINavigationController navigationController, CameraSizeController cameraSizeController) {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            this.worldManager = worldManager;
            this.gameDataContext = gameDataContext;
            this.navigationController = navigationController;
            this.cameraSizeController = cameraSizeController;

            // Both assets are read once here. Unlock checks later take the experience from this
            // PlayerData instance.
            var config = dataProvider.GetSingleData<GameConfig>("Data/gameConfig");
            playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            gridSize = config.gridSize;
            cellPrefab = Resources.Load<GameObject>(config.cellPrefabPath);
            cellSpacingFactor = config.cellSpacingFactor;
            gridStartPos = config.gridStartPos;
        }

        public CityIntVector2 GridSize
        {
            get
            {
                return gridSize;
            }
        }

        public void Initialize()
        {
            cells = new List<Cell>();
            // The parent sits at the configured start position on the XZ plane, so start y becomes
            // world z. Cells are placed relative to it.
            gridParent = new GameObject(string.Format("Grid_Sized_{0}_{1}", GridSize.x, GridSize.y));
            gridParent.transform.position = new Vector3(gridStartPos.x, 0f, gridStartPos.y);

            for (var y = 0; y < gridSize.y; ++y)
            {
                for (var x = 0; x < gridSize.x; ++x)
                {
                    CreateCell(x, y);
                }
            }
        }

        private Cell CreateCell(int x, int y)
        {
            var cellView = GameObject.Instantiate(cellPrefab);
            cellView.transform.SetParent(gridParent.transform);
            // Cells are laid out in the parent's local X/Y plane, one spacing step per index. With
            // spacing 1.5, cell (2,3) sits at local (3, 4.5, 0).
            cellView.transform.localPosition = new Vector3(x * cellSpacingFactor, y * cellSpacingFactor);

            Cell cell = new Cell();
            cell.view = cellView;
            cell.type = WorldType.First;
            cell.coordinate = new CityIntVector2(x, y);
            // Cached unlock flag, computed once from current experience. TryUnlockCells updates it
            // later.
            cell.isUnlocked = dataProvider.IsCellUnlocked(playerData.GetExperience(WorldType.First), cell.coordinate, "Data/player_progression_data");

            cells.Add(cell);
            // Sort order -y-1 gives row 0 the order -1 and row 3 the order -4, so lower rows draw
            // above higher ones.
            SetGridCellProperties(cell, cell.isUnlocked, -y - 1);
            return cell;
        }

        private void SetGridCellProperties(Cell cell, bool isUnlocked, int sortOrder = 0, GridCellController.CellState state = GridCellController.CellState.Normal)
        {
            var cellView = cell.view.GetComponent<GridCellController>();
            cellView.SetSortOrder(sortOrder);
            cellView.SetUnlocked(isUnlocked, false);
            cellView.SetState(isUnlocked ? GridCellController.CellState.Normal : GridCellController.CellState.Hidden);
        }

        public Vector3 WorldToCellPosition(Vector3 worldPosition)
        {
            // Linear scan over every cell, locked or not. Returns Vector3.zero when the grid has
            // no cells.
            Vector3 closestCellPosition = Vector3.zero;
            float closestDistance = Mathf.Infinity;
            foreach (Cell cell in cells)
            {
                var distance = Vector3.Distance(cell.view.transform.position, worldPosition);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestCellPosition = cell.view.transform.position;
                }
            }
            return closestCellPosition;
        }

        public int GetNumEmptyCells()
        {
            int emptyCells = 0;
            var allCells = GetUnlockedCells();
            foreach (Cell cell in allCells)
            {
                if (!IsOccupied(cell.coordinate.x, cell.coordinate.y))
                    emptyCells++;
            }
            return emptyCells;
        }

        public Cell GetNearbyCell(Vector3 worldPosition)
        {
            float closestDistance = Mathf.Infinity;
            Cell closestCell = null;
            foreach (Cell cell in cells)
            {
                var distance = Vector3.Distance(cell.view.transform.position, worldPosition);
                // The null check accepts the first cell outright, so any non-empty grid yields a
                // cell. The result is null only when there are no cells.
                if (distance < closestDistance || closestCell == null)
                {
                    closestDistance = distance;
                    closestCell = cell;
                }
            }
            return closestCell;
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
        /// Linear search. Unknown coordinates throw ArgumentOutOfRangeException instead of
        /// returning null, so IsCellTempLocked and SetCellTempLock throw for them too.
        /// </summary>
        public Cell GetCell(int x, int y)
        {
            foreach (Cell cell in cells)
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
            return (cell != null && cell.isTempLocked == true);
        }

        /// <summary>
        /// A temp lock marks a cell as a tween destination; LerpEntityToPosition sets it and clears
        /// it.
        /// </summary>
        public void SetCellTempLock(int xPos, int yPos, bool locked)
        {
            var cell = GetCell(xPos, yPos);
            cell.isTempLocked = locked;
        }

        /// <summary>
        /// Builds a new list on every call from the cached isUnlocked flags, so callers may change
        /// it freely.
        /// </summary>
        public List<Cell> GetUnlockedCells()
        {
            List<Cell> unlockedCells = new List<Cell>();
            foreach (Cell cell in cells)
            {
                if (cell.isUnlocked) unlockedCells.Add(cell);
            }
            return unlockedCells;
        }

        public bool IsOccupied(int xPos, int yPos, CityIntVector2 dimension, Entity ignoreEntity = null)
        {
            // The nested loop matches only when (xPos, yPos) lies inside the grid. Coordinates
            // outside it fall through and report unoccupied.
            for (var y = 0; y < gridSize.y; ++y)
            {
                for (var x = 0; x < gridSize.x; ++x)
                {
                    if (y == yPos && x == xPos)
                    {
                        int posY = y;
                        int posX = x;

                        // A footprint that would run past the grid edge has its anchor shifted
                        // back so it ends on the last row or column. With grid height 5, y 4 and
                        // height 2, posY becomes 4 - (4 + 2 - 5) = 3.
                        if (!IsValidPosition(posX, posY, dimension))
                        {
                            if (!IsValidY(posY, dimension.y))
                            {
                                posY -= posY + dimension.y - gridSize.y;
                            }
                            if (!IsValidX(posX, dimension.x))
                            {
                                posX -= posX + dimension.x - gridSize.x;
                            }
                        }

                        // Only the shifted anchor cell is looked up. Unlock status comes from the
                        // original coordinate, and a locked cell always reports unoccupied.
                        var entity = GetEntity(posX, posY);
                        var cellUnlocked = IsCellUnlocked(x, y);
                        // The ignored entity lets a moving entity test a cell it already holds
                        // without blocking itself.
                        return (entity != null && cellUnlocked && (ignoreEntity == null || ignoreEntity != entity));
                    }
                }
            }

            return false;
        }

        public bool IsValidPosition(int x, int y, CityIntVector2 dimension)
        {
            return IsValidX(x, dimension.x) && IsValidY(y, dimension.y);
        }

        public bool IsValidX(int x, int xDimension = 1)
        {
            // True when the span x to x+xDimension-1 lies within 0 to gridSize.x-1. For width 5
            // and dimension 2, x 3 is valid and x 4 is not.
            return ((x + xDimension - 1) < gridSize.x) && (x >= 0);
        }

        public bool IsValidY(int y, int yDimension = 1)
        {
            return ((y + yDimension - 1) < gridSize.y) && (y >= 0);
        }

        public void ClearCell(int x, int y)
        {
        }

        public Entity GetEntity(int x, int y)
        {
            return GetEntity(new CityIntVector2(x, y));
        }
        public Entity GetEntity(CityIntVector2 gridPosition)
        {
            // Scans all WorldType.First grid entities on each call and returns the first whose
            // position equals the request, or null.
            var entities = worldManager.GetAllGridEntities(WorldType.First);
            foreach (Entity entity in entities)
            {
                if (entity.grid.gridPosition == gridPosition)
                {
                    return entity;
                }
            }
            return null;
        }

        public bool PositionEntity(Entity gridObject, bool persistChange = true)
        {
            // Re-places the entity at its stored position, ignoring itself so its own occupancy
            // does not block it.
            return PositionEntity(gridObject, gridObject.grid.gridPosition.x, gridObject.grid.gridPosition.y, persistChange, gridObject);
        }

        public bool PositionEntity(Entity gridObject, int xPos, int yPos, bool persistChange = true, Entity ignoreEntity = null)
        {
            // The result is the occupied flag, so true means the move was refused and the entity
            // keeps its old position and view.
            var result = IsOccupied(xPos, yPos, gridObject.grid.dimensions, ignoreEntity);
            if (result == false)
            {
                gridObject.grid.gridPosition.x = xPos;
                gridObject.grid.gridPosition.y = yPos;

                gridObject.view.SetViewToPosition(GetCellPosition(xPos, yPos));
                // Layer order is grid height minus row, clamped to 0 through height. In a 6-row
                // grid, row 2 gets 4, so lower rows draw in front.
                gridObject.view.SetViewLayerOrder(Mathf.Clamp(GridSize.y - yPos, 0, GridSize.y));
            }
            // The entity goes to the world manager whether or not it moved, with persistChange
            // passed through.
            worldManager.AddEntity(gridObject, persistChange);
            return result;
        }

        public bool LerpEntityToPosition(Entity gridObject, int xPos, int yPos, bool persistChange = true, Entity ignoreEntity = null, LeanTweenType easeType = LeanTweenType.linear, float duration = 1f)
        {
            var result = IsOccupied(xPos, yPos, gridObject.grid.dimensions, ignoreEntity);
            if (result == false)
            {
                gridObject.grid.gridPosition.x = xPos;
                gridObject.grid.gridPosition.y = yPos;

                // The target cell stays temp-locked while the tween runs. The completion callback
                // clears the lock and only then sets the layer order.
                SetCellTempLock(xPos, yPos, true);

                gridObject.view.LerpViewToPosition(GetCellPosition(xPos, yPos), duration, easeType, () =>
                {
                    SetCellTempLock(xPos, yPos, false);
                    gridObject.view.SetViewLayerOrder(Mathf.Clamp(GridSize.y - yPos, 0, GridSize.y));
                });
            }
            worldManager.AddEntity(gridObject, persistChange);
            return result;
        }

        public bool IsCellUnlocked(int x, int y)
        {
            return IsCellUnlocked(new CityIntVector2(x, y));
        }

        public bool IsCellUnlocked(CityIntVector2 coord)
        {
            // Queries the progression data with current experience on every call, unlike the
            // cached Cell.isUnlocked flag that GetUnlockedCells reads.
            return dataProvider.IsCellUnlocked(playerData.GetExperience(WorldType.First), coord, "Data/player_progression_data");
        }

        public void TryUnlockCells()
        {
            bool cellUnlocked = false;
            foreach (Cell cell in cells)
            {
                // Only cells still flagged locked that now qualify are switched, so repeat calls
                // do nothing until experience crosses a new threshold.
                if (!cell.isUnlocked && dataProvider.IsCellUnlocked(playerData.GetExperience(WorldType.First), cell.coordinate, "Data/player_progression_data"))
                {
                    cell.isUnlocked = true;
                    
                    var cellView = cell.view.GetComponent<GridCellController>();
                    cellView.SetUnlocked(true);
                    cellView.SetState(GridCellController.CellState.Normal);

                    cellUnlocked = true;
                }
            }

            if(cellUnlocked)
            {
                // The camera refits once per call, however many cells opened. The level-up popup,
                // info panel push and sound wait for the configured zoom-out time.
                cameraSizeController.UpdateSizeAndPosition();

                LeanTween.delayedCall(dataProvider.GetSingleData<GameConfig>("Data/gameConfig").cameraZoomOutTime, () =>
                {
                    gameDataContext.SetInfoPopup("LEVEL UP!", "MORE SPACE HAS\nBEEN UNLOCKED", "off");
                    navigationController.PushView("info_panel", false);
                    BrataRen.CityMerge.Audio.AudioController.Inst.PlayEffect("landUnlocked", false );
                });
                
            }
        }
    }
}
