/*
 * Handles a building dropped on a world's grid and the merging of two equal buildings. OnDragEnd
 * finds the cell under the pointer and then snaps the building back, swaps it with the occupant,
 * moves it into a free unlocked cell, or merges it with an occupant of the same type and level.
 * MergeBuildings replaces both buildings with the next-level building, grants experience, reports
 * to achievements and tracking, unlocks cells and discoveries, plays effects, and raises events.
 * AchievementManager.Instance must exist before any move or merge, and DataProvider must be
 * registered before construction.
 */
using Entitas;
using Game.Scripts.Controllers.GAchievement;
using Game.Scripts.Data.GAchievement;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Controls;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.FX;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Pooling;
using BrataRen.Framework.Services;
using BrataRen.Framework.UI;
using UnityEngine;

namespace BrataRen.CityMerge.Controllers
{

	public class GameController : IInitializeSystem, IDragHandler
	{

		public delegate void Merge ();
		/// <summary>
		/// Static, so it is shared by every GameController and fires after a merge in any world.
		/// </summary>
		public static event Merge OnTutorialMerge;

		private DataProvider dataProvider;
		private readonly World _world;
		private readonly GameDataContext gameDataContext;
		private UINavigationController uiNavigationController;
		private GameConfig gameConfig;

		public GameController( World world, GameDataContext gameDataContext )
		{
			_world = world;
			this.gameDataContext = gameDataContext;

			dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			gameConfig = _world.WorldConfig;
			uiNavigationController = _world.NavigationController;
		}

		public event BuildingMoveEvent BuildingMoveEvent;
		public event BuildingMergeEvent BuildingMergeEvent;
		public event BuildingMergeEndEvent BuildingMergeEndEvent;

		public void Initialize()
		{
		}

		/// <summary>
		/// Dragging is never refused.
		/// </summary>
		public bool OnDragStart( Entity entity )
		{
			return true;
		}


		/// <summary>
		/// Returns true only when a merge happened; every other outcome, including an entity
		/// without a building, returns false.
		/// </summary>
		public bool OnDragEnd( Entity entity )
		{
			var position = DraggingController.GetMouseTerrainPos ();
			var gridController = _world.GridController;
			var nearbyCell = gridController.GetNearbyCell( position );

			if ( entity.hasBuilding )
			{
				// A temporarily locked cell sends the building back to its own position.
				var isLocked = gridController.IsCellTempLocked( nearbyCell.coordinate.x , nearbyCell.coordinate.y );
				if ( isLocked )
				{
					gridController.PositionEntity( entity , true );
					return false;
				}

				if ( gridController.IsOccupied( nearbyCell ) )
				{
					var occupyingEntity = gridController.GetEntity( nearbyCell.coordinate );
					// A merge needs the same type and level, an occupant that is not a crate, and
					// an occupant other than the dragged entity itself.
					if ( occupyingEntity != null 
						&& occupyingEntity.hasBuilding 
                        && entity.building.buildingType == occupyingEntity.building.buildingType 
						&& entity.building.level == occupyingEntity.building.level 
						&& !occupyingEntity.hasCrate && occupyingEntity != entity )
					{
						MergeBuildings( entity , occupyingEntity );
						return true;
					}
					else
					{
						// Both old positions are read before either lerp starts, so the two
						// buildings trade cells; each call names the other entity.
						var oldOccupyingPosition = occupyingEntity.grid.gridPosition;
						var oldDraggedPosition = entity.grid.gridPosition;
						gridController.LerpEntityToPosition( entity , oldOccupyingPosition.x , oldOccupyingPosition.y , true , occupyingEntity );
						gridController.LerpEntityToPosition( occupyingEntity , oldDraggedPosition.x , oldDraggedPosition.y , true , entity );

						// A swap counts as one Move for the achievement system.
						AchievementManager.Instance.Update( AchievementType.Move , _world.Type );

						// Listeners receive each building's position from before the move.
						OnBuildingMoveEvent( entity , oldDraggedPosition );
						OnBuildingMoveEvent( occupyingEntity , oldOccupyingPosition );
					}
				}
				else
				{
					// An empty cell accepts the building only when it is unlocked; otherwise the
					// building returns to its own cell.
					if ( gridController.IsCellUnlocked( nearbyCell.coordinate ) )
					{
						gridController.LerpEntityToPosition( entity , nearbyCell.coordinate.x , nearbyCell.coordinate.y , true , entity );
						AchievementManager.Instance.Update( AchievementType.Move , _world.Type );
						OnBuildingMoveEvent( entity , entity.grid.gridPosition );
					}
					else if ( !gridController.IsCellUnlocked( nearbyCell.coordinate ) )
					{
						gridController.PositionEntity( entity , true );
					}
				}

				// Runs after every non-merge drop; the merge path has already returned.
				entity.animator.animator.SetTrigger( "idle" );
			}

			return false;
		}

		/// <summary>
		/// Two level-3 buildings become the level-4 building of the same type. When justLogical is
		/// true, the discovery panel and visual effects are skipped, but data, achievements,
		/// tracking and events are still updated.
		/// </summary>
		public void MergeBuildings( Entity dragged , Entity collided , bool justLogical = false )
		{
			int level = dragged.building.level + 1;

			var merged = dataProvider.GetBuildingByTypeAndLevel( dragged.building.buildingType , _world.Type , level );
			var gridController = _world.GridController;
			var worldManager = _world.WorldManager;

			// No building exists at the next level, so nothing merges and the dragged building
			// goes back into place.
			if ( merged == null )
			{
				Debug.Log( string.Format( "{0} & {1} have reached max level" , dragged.building.id , collided.building.id ) );
				gridController.PositionEntity( dragged );
			}
			else
			{
				merged.world.WorldType = _world.Type;
				worldManager.RemoveEntity( dragged , true );
				worldManager.RemoveEntity( collided , true );
				// The merged building takes the collided building's cell.
				gridController.PositionEntity( merged , collided.grid.gridPosition.x , collided.grid.gridPosition.y );
				dataProvider.GainExperience( merged.experience.expGain , _world.Type );
				// When this world's experience is exactly 1 after the gain, the starter pack
				// button state is refreshed; this applies only to the Second and Third worlds.
				if ( _world.Type == WorldType.Second && dataProvider.GetSingleData<PlayerData>( "Data/defaultPlayerData" ).GetExperience(WorldType.Second) == 1 )
				{
					gameDataContext.SetStarterpackButtonImageState();
				}
				if ( _world.Type == WorldType.Third && dataProvider.GetSingleData<PlayerData>( "Data/defaultPlayerData" ).GetExperience(WorldType.Third) == 1 )
				{
					gameDataContext.SetStarterpackButtonImageState();
				}

				AchievementManager.Instance.Update( AchievementType.Merge, _world.Type );
				Trackers.MergeTracker.Track( merged.building.buildingType , merged.building.id , merged.building.level );
				OnBuildingMergeEvent( dragged , collided );
				OnBuildingMergeEndEvent( merged );

				// The old entities are destroyed only after the merge events, so handlers can
				// still read them.
				worldManager.DestroyEntity( dragged );
				worldManager.DestroyEntity( collided );
				gridController.TryUnlockCells();
				//just at this time we try to add to unlocked buildingids because we want just merged ones
				if ( dataProvider.AddUnlockedBuilding( merged.building.id , _world.Type ) && !justLogical )
				{
					//if you succeed to unlock a new building you should add to uimanager to show the new building panel
					var buildingData = dataProvider.GetBuildingDataById( merged.building.id );
					// The sprite is chosen by the building's level and world type.
					Sprite sprite = BuildingImageFactory.Instance.GetBuildingImage( buildingData.level , buildingData.worldType );

					gameDataContext.SetDiscoveredBuilding( sprite , buildingData.displayName );
					uiNavigationController.PushView( "new_building_panel" , false );
				}

				((MergeCityNavigationController)uiNavigationController).CheckProgressButtonIndicatorState();

				if ( !justLogical )
				{
					// Shows a floating "+N" experience label where the merged building stands.
					GameObject mergeXP = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject( "mergeFX" );
					mergeXP.transform.position = merged.view.view.transform.position;
					mergeXP.GetComponent<TMPTextSetter>().SetText( string.Format( "+{0}" , merged.experience.expGain ) );

					GameObject expBar = GameObject.FindGameObjectWithTag( "ExperienceBarPivot" );

					if ( expBar != null )
					{
						var movementTime = gameConfig.expFXTime;
						GameObject xpFX = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject( "xpFX" );
						xpFX.transform.position = merged.view.view.transform.position;
						// The XP effect flies to the experience bar over expFXTime and is hidden
						// after another expFXTime.
						LeanTween.move( xpFX , GameObject.FindGameObjectWithTag( "ExperienceBarPivot" ).transform.position,movementTime ).setOnComplete(
							() =>
							{
								LeanTween.delayedCall( movementTime, () =>
								{
									xpFX.SetActive( false );
								} );
							}
						);

						LeanTween.delayedCall( movementTime, () =>
						{
							GameObject icon = GameObject.FindGameObjectWithTag( "XpIcon" );
							// Cancelling running tweens and resetting the scale keeps quick merges
							// from stacking pulses. The icon grows to twice its size and shrinks
							// back, taking 0.15 s each way.
							LeanTween.cancel( icon );
							icon.transform.localScale = Vector3.one;
							LeanTween.scale( icon , Vector3.one * 2f , 0.15f ).setEase( LeanTweenType.easeOutCubic ).setOnComplete(
								() =>
								{
									LeanTween.scale( icon , Vector3.one , 0.15f ).setEase( LeanTweenType.easeInCubic );
								} );
						} );
					}

					merged.animator.animator.SetTrigger( "Spawn" );
				}
				if ( OnTutorialMerge != null )
				{
					OnTutorialMerge();
				}
				// A merge frees one cell, so if any cell is empty the world's full flag is
				// cleared.
				if (_world.GridController.GetNumEmptyCells() != 0)
				{
					switch (_world.Type)
					{
						case WorldType.Second:
                            gameDataContext.UpdateSunsetIsFull(false);
							break;
						case WorldType.First:
                            gameDataContext.UpdateGreenlandIsFull(false);
							break;
						case WorldType.Third:
                            gameDataContext.UpdateWinterIsFull(false);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Adds 2^level for each building. For levels 1, 1 and 3 that gives 2 + 2 + 8 = 12. A merge
		/// of two level-L buildings into one level-L+1 building leaves the total unchanged.
		/// </summary>
		public string GetTotalBuilding()
		{
			var buildings = _world.GetAllBuildingEntities();
			int total = 0;
			foreach ( var e in buildings )
			{
				total = (int)( total + Mathf.Pow( 2 , e.building.level ) );
			}

			return total.ToString();
		}

		protected virtual void OnBuildingMoveEvent( Entity building , CityIntVector2 oldPosition )
		{
			var handler = BuildingMoveEvent;
			if ( handler != null )
				handler( building , oldPosition );
		}

		protected virtual void OnBuildingMergeEvent( Entity dragged , Entity collided )
		{
			var handler = BuildingMergeEvent;
			if ( handler != null )
				handler( dragged , collided );
		}

		protected virtual void OnBuildingMergeEndEvent( Entity merged )
		{
			var handler = BuildingMergeEndEvent;
			if ( handler != null )
				handler( merged );
		}
	}
}
