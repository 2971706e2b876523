/*
 * Builds the cell grid for one world type, adding scene creation to the shared grid logic. The
 * constructor takes the grid size, cell prefab and spacing from the world's config, and fetches
 * the data provider and player data. Initialize then creates one cell per coordinate, row by row,
 * under a new parent object placed at the config's start position. Each cell's unlock state is
 * read from player progress when the cell is created.
 */
using System;
using System.Collections.Generic;
using Entitas;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Serialization;

namespace BrataRen.CityMerge.WorldArea
{
    public class WGridController : BaseGridController, IInitializeSystem
    {
        private readonly GameConfig _worldConfig;
        private readonly GameObject _cellPrefab;

        public WGridController(WorldType type, GameConfig worldConfig, WorldManager worldManager, GameDataContext gameDataContext, UINavigationController navigationController, CameraSizeController cameraSizeController) : base(worldManager, gameDataContext, navigationController, cameraSizeController)
        {
            _worldConfig = worldConfig;
            Type = type;
            GridSize = _worldConfig.gridSize;
            _cellPrefab = Resources.Load<GameObject>(_worldConfig.cellPrefabPath);

            DataProvider = Framework.Services.ServiceLocator.Instance.GetService<DataProvider>();
            PlayerData = DataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null);
        }
        
        public void Initialize()
        {
            Debug.Log("Creating Cells " + Type);
            Cells = new List<Cell>();
            
            var gridParent = new GameObject(string.Format("Grid_Sized_{2}_{0}_{1}", GridSize.x, GridSize.y, Type));
            // The config's start position is two-dimensional; its y becomes world z, so the grid
            // parent sits at height 0.
            gridParent.transform.position = new Vector3(_worldConfig.gridStartPos.x, 0, _worldConfig.gridStartPos.y);
            for (var y = 0; y < GridSize.y; y++)
            {
                for (var x = 0; x < GridSize.x; x++)
                {
                    CreateCell(x, y, gridParent);
                }
            }
        }
        
        private Cell CreateCell(int x, int y, GameObject gridParent)
        {
            var view = GameObject.Instantiate(_cellPrefab);
            view.transform.SetParent(gridParent.transform);
            // Cells are laid out in the parent's local x/y plane, spaced by cellSpacingFactor:
            // with a factor of 1.5, cell (2,3) sits at local (3, 4.5).
            view.transform.localPosition = new Vector3(x * _worldConfig.cellSpacingFactor, y * _worldConfig.cellSpacingFactor, 0);
            
            var cell = new Cell();
            cell.view = view;
            cell.type = Type;
            cell.coordinate = new CityIntVector2(x, y);
            var playerWorldData = GetPlayerNewWorldData();
            cell.isUnlocked = DataProvider.IsCellUnlocked(playerWorldData.Exp, cell.coordinate, playerWorldData.ProgressionPath);
            Cells.Add(cell);

            // A sort order of -y-1 gives row 0 the value -1 and row 3 the value -4, so higher rows
            // draw behind lower ones.
            SetGridCellProperties(cell, cell.isUnlocked, -y - 1);
            
            return cell;
        }

        public void UpdateSizeAndPositionInstant()
        {
            CameraSizeController.UpdateSizeAndPositionInstant();
        }
    }
}
