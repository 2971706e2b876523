/*
 * Keeps a registry of world entities, gives out numeric entity ids from a fixed table of 1000
 * slots, and rebuilds the player's saved buildings from that registry. AddEntity assigns a free id
 * only to an entity whose view id is -1, then locks the entity's id. RemoveEntity unlocks it. Both
 * then call PersistMapChanges by default. Query methods filter the registry by component and world
 * type, while GetEntityWithView searches the pool's grid group. Initialize must run before any
 * save, because it fetches the data provider that PersistMapChanges uses.
 */
using Entitas;
using BrataRen.CityMerge.Data;
using BrataRen.Framework;
using BrataRen.Framework.Services;
using UnityEngine;

namespace BrataRen.CityMerge {
  using System;
  using System.Collections.Generic;
  using BrataRen.CityMerge.WorldArea;
  using BrataRen.CityMerge.Controls;
  using Game.Scripts.Data;

  public class WorldManager : IInitializeSystem, IExecuteSystem, IDragHandler {
    DataProvider dataProvider;
    /// <summary>
    /// Static, so the table is shared by every WorldManager instance. The index is the entity id
    /// and true means taken, so ids run from 0 to 999.
    /// </summary>
    private readonly static bool[] Ids = new bool[1000];

    /// <summary>
    /// AddEntity rejects duplicates and locks ids, but entries added to this list directly skip
    /// both steps.
    /// </summary>
    public List<Entity> worldEntities = new List<Entity>();

    public void Initialize () {
      this.dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
    }

    public void Execute () {
      foreach (var item in this.worldEntities) {
      }
    }

    /// <summary>
    /// Destroys the view GameObject and then the pool entity, and only if the pool still holds it.
    /// It neither removes the entity from worldEntities nor releases its id; RemoveEntity does
    /// that.
    /// </summary>
    public void DestroyEntity (Entity entity) {
      if (Pools.sharedInstance.game.HasEntity(entity)) {
        UnityEngine.Object.Destroy(entity.view.view);
        Pools.sharedInstance.game.DestroyEntity(entity);
      }
    }

    public void AddEntity (Entity entity, bool persistChange = true) {
      if (this.worldEntities.Contains(entity)) {
        return;
      }

      this.worldEntities.Add(entity);

      // A free id is looked up for every new entity, even one that already has an id, so a full
      // table throws here after the entity was added to the list.
      int Id = GetAvailableId();
      string tag = "NONE";
      // Only an entity without an id (-1) takes the free slot. An existing id is kept, so a
      // restored entity with id 42 locks slot 42.
      if (entity.view.entityId == -1) {
        entity.view.entityId = Id;
        if (entity.hasCrate) {
          tag = entity.crate.crateId;
        } else if (entity.hasMysteryBox) {
          tag = entity.mysteryBox.crateId;
        } else if (entity.hasBuilding) {
          tag = entity.building.id;
        }
      }
      // The slot is marked taken whether the id was just assigned or came with the entity.
      LockId(entity.view.entityId);

      if (persistChange) {
        // Save Player world;
        this.PersistMapChanges();
      }
    }

    public void RemoveEntity (Entity entity, bool persistChange = true) {
      if (!this.worldEntities.Contains(entity)) {
        return;
      }

      this.worldEntities.Remove(entity);
      // The id is released only while the entity still has a view component.
      if (entity.hasView) {
        UnLockId(entity.view.entityId);
      }

      if (persistChange) {
        this.PersistMapChanges();
      }
    }
    
    /// <summary>
    /// Filter entities of the specified type
    /// </summary>
    public List<T> GetEntities<T> () where T : Entity {
      List<T> filteredEntities = new List<T>();

      // Loop all Entities to find match the specified tpye
      foreach (var entity in this.worldEntities) {
        // Uses a type cast, so only entities whose runtime type is T or derives from it are
        // returned.
        T tempEntity = entity as T;
        if (tempEntity != null) {
          filteredEntities.Add(tempEntity);
        }
      }

      return filteredEntities;
    }

    public void PersistMapChanges () {
      // Rebuilds the save from scratch. It clears the player buildings and each world's building
      // list, then re-adds every building or crate entity, so anything not in worldEntities drops
      // out of the save.
      PlayerData playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");

      playerData.playerBuildings.Clear();

      foreach (PlayerNewWorldData data in playerData.NewWorldData) {
        data.Buildings.Clear();
      }

      foreach (var item in this.worldEntities) {
        if (item.hasBuilding || item.hasCrate) {
          playerData.AddPlayerBuilding(item);
        }
      }

      // Writes the player data back under the same key it was read from.
      dataProvider.PersistData ("Data/defaultPlayerData", playerData);
    }

    public Entity GetEntityWithView (GameObject view) {
      // Searches the pool's grid group rather than worldEntities. It returns the first entity
      // whose view matches, or null if none does.
      Entity[] gridEntities = Pools.sharedInstance.game.GetGroup(GameMatcher.Grid).GetEntities();

      // If the search is a match then get out
      foreach (var item in gridEntities) {
        if (item.view.view == view) {
          return item;
        }
      }

      return null;
    }

    public List<Entity> GetAllGridEntities (WorldType type) {
      List<Entity> entities = new List<Entity>();
      foreach (var item in this.worldEntities) {
        // Both grid and world components are required before the world type is read.
        if (item.hasGrid && item.hasWorld && item.world.WorldType == type) {
          entities.Add(item);
        }
      }

      return entities;
    }

    public List<Entity> GetAllSoftCurrGenEntities () {
      List<Entity> entities = new List<Entity>();
      foreach (var item in this.worldEntities) {
        if (item.hasSoftCurrencyGenerator) {
          entities.Add(item);
        }
      }

      return entities;
    }

    public List<Entity> GetAllBuildingEntities (WorldType type) {
      List<Entity> entities = new List<Entity>();
      foreach (var item in this.worldEntities) {
        if (item.hasBuilding && item.world.WorldType == type) {
          entities.Add(item);
        }
      }

      return entities;
    }

    public List<Entity> GetAllCrateEntities (WorldType type) {
      List<Entity> entities = new List<Entity>();
      foreach (var item in this.worldEntities) {
        if (item.hasCrate && item.world.WorldType == type) {
          entities.Add(item);
        }
      }

      return entities;
    }

    public List<Entity> GetAllEntities (WorldType type) {
      List<Entity> entities = new List<Entity>();
      foreach (var item in this.worldEntities) {
        if (item.hasWorld && item.world.WorldType == type) {
          entities.Add(item);
        }
      }

      return entities;
    }

    public List<Entity> GetAllShakerEntities () {
      List<Entity> entities = new List<Entity>();
      foreach (var item in this.worldEntities) {
        if (item.hasShake) {
          entities.Add(item);
        }
      }

      return entities;
    }


    /// <summary>
    /// A linear scan that returns the lowest free slot; with 0 and 1 taken and 2 free, it returns
    /// 2. It does not reserve the slot, so callers must follow with LockId.
    /// </summary>
    public int GetAvailableId () {
      for (int j = 0; j < Ids.Length; j++) {
        if (!Ids[j]) {
          return j;
        }
      }

      throw new Exception("Not Available Entity Id!");
    }

    public void LockId (int id) {
      // Negative ids, including the -1 "no id" value, are ignored.
      if (id > -1) {
        Ids[id] = true;
      }
    }

    public void UnLockId (int id) {
      if (id > -1) {
        Ids[id] = false;
      }
    }

    #region IDragHandler

    /// <summary>
    /// Reports the drag as not handled.
    /// </summary>
    public bool OnDragStart (Entity entity) {
      return false;
    }

    public bool OnDragEnd (Entity entity) {
      return false;
    }
    #endregion
  }
}
