/*
 * Marks which buildings a given building could merge with, then undoes those marks.
 * HighlightMerges scans every building entity in the World and highlights the grid cell of each
 * other building that has the same type and level and no crate. It records each touched cell and
 * max-level sprite, and Clear walks those records to reset them. Initialize must run before either
 * call, because it creates the two record lists. Calling HighlightMerges twice without Clear lists
 * the same cells twice, and Clear tolerates that because resetting a cell twice gives the same
 * result.
 */
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.CityMerge.Controllers
{
    public class MergeHighlighterController :
        Entitas.IInitializeSystem
    {
        private readonly World _world;
        /// <summary>
        /// Cells put into MergeHighlighted by HighlightMerges, kept so Clear can return them to
        /// Normal.
        /// </summary>
        private List<GridCellController> highlightedCells;
        /// <summary>
        /// MaxLevel sprites enabled during highlighting, kept so Clear can disable them again.
        /// </summary>
        private List<SpriteRenderer> maxLevelSprites;

        public MergeHighlighterController(World world)
        {
            _world = world;
        }

        public void Initialize()
        {
            highlightedCells = new List<GridCellController>();
            maxLevelSprites = new List<SpriteRenderer>();
        }

        public void HighlightMerges(Entitas.Entity building)
        {
            var buildings = _world.GetAllBuildingEntities();
            foreach (Entitas.Entity other in buildings)
            {
                // The given building is skipped by reference, so it never highlights its own cell.
                if(other != building)
                {
                    if(other.building.buildingType == building.building.buildingType)
                    {
                        if(other.building.level == building.building.level)
                        {
                            // Buildings still inside a crate are not offered as merge targets.
                            if (!other.hasCrate)
                            {
                                // The partner's grid position leads to the cell entity, whose view
                                // carries the GridCellController that draws the overlay.
                                var otherCell = _world.GridController.GetCell(other.grid.gridPosition);
                                var otherCellView = otherCell.view.GetComponent<GridCellController>();
                                otherCellView.SetState(GridCellController.CellState.MergeHighlighted);
                                highlightedCells.Add(otherCellView);

                                // For a level 38 partner, each of the three worlds runs the same
                                // lookup. It takes the first SpriteRenderer under the building's
                                // view, then that renderer's first child, and enables the child
                                // only if it is named MaxLevel.
                                if (World.ActiveWorld == WorldType.First && other.building.level == 38) {
                                    Debug.Log( "max building world first" );
                                    var maxLevelSprite = other.view.view.GetComponentInChildren<SpriteRenderer>().gameObject.transform.GetChild( 0 ).GetComponent<SpriteRenderer>();
                                    if ( maxLevelSprite != null && maxLevelSprite.gameObject.name == "MaxLevel" ) {
                                        maxLevelSprite.enabled = true;
                                        maxLevelSprites.Add( maxLevelSprite );
                                    }
                                }

                                if ( World.ActiveWorld == WorldType.Second && other.building.level == 38 ) {
                                    Debug.Log( "max building world second" );
                                    var maxLevelSprite = other.view.view.GetComponentInChildren<SpriteRenderer>().gameObject.transform.GetChild( 0 ).GetComponent<SpriteRenderer>();
                                    if ( maxLevelSprite != null && maxLevelSprite.gameObject.name == "MaxLevel" ) {
                                        maxLevelSprite.enabled = true;
                                        maxLevelSprites.Add( maxLevelSprite );
                                    }
                                }

                                if ( World.ActiveWorld == WorldType.Third && other.building.level == 38 ) {
                                    Debug.Log( "max building world third" );
                                    var maxLevelSprite = other.view.view.GetComponentInChildren<SpriteRenderer>().gameObject.transform.GetChild( 0 ).GetComponent<SpriteRenderer>();
                                    if ( maxLevelSprite != null && maxLevelSprite.gameObject.name == "MaxLevel" ) {
                                        maxLevelSprite.enabled = true;
                                        maxLevelSprites.Add( maxLevelSprite );
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public void Clear()
        {
            // Resetting to Normal hides the merge overlay only on unlocked cells, following
            // GridCellController.SetState.
            foreach(GridCellController gridCell in highlightedCells)
            {
                gridCell.SetState(GridCellController.CellState.Normal);
            }

            // Emptying the list keeps a later Clear from resetting cells that a newer highlight
            // pass did not touch.
            highlightedCells.Clear();

            //clear highlited max levels

            foreach ( SpriteRenderer maxLevel in maxLevelSprites ) {
                // Unity's null comparison also catches sprites whose objects have been destroyed
                // since they were highlighted.
                if ( maxLevel != null ) {
                    maxLevel.enabled = false;
                }
            }
            maxLevelSprites.Clear();
        }
    }
}
