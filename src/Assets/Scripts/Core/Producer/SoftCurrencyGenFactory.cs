/*
 * Holds per-level soft currency production rates for three worlds in a ScriptableObject asset
 * loaded from Resources on first use, and computes an entity's rate. The rate is the table value
 * at the building's level times the world's prestige bonus from saved player data. In the first
 * two worlds it is also doubled while a party house is having fun; in the third it is halved while
 * a house is frozen.
 */
using BrataRen.CityMerge.Data;
using BrataRen.Framework;
using BrataRen.Framework.Services;
using Entitas;
using UnityEngine;

namespace BrataRen.CityMerge {
  using BrataRen.CityMerge.Components;
  using BrataRen.CityMerge.WorldArea;
  [CreateAssetMenu]
  public class SoftCurrencyGenFactory : ScriptableObject {
    [SerializeField]
    private double[] softCurrencyGen;
    [SerializeField]
    private double[] softCurrencyGenSecondWorld;
    [SerializeField]
    private double[] softCurrencyGenThirdWorld;
    private static SoftCurrencyGenFactory instance;

    private SoftCurrencyGenFactory () { }

    public static SoftCurrencyGenFactory Instance {
      get {
        // Cached after the first load; if Resources.Load finds no asset it returns null, and the
        // load is tried again on the next access.
        return instance ?? (instance = Resources.Load<SoftCurrencyGenFactory>("SoftCurrencyGenFactory"));
      }
    }

    public double GetSoftCurrencyGen (Entity entity, WorldType worldType) {
      // The level indexes the rate arrays directly, so it must lie within the selected world's
      // array.
      int currLevel = entity.building.level;
      int partyMultiplier = (entity.hasPartyHouse && entity.partyHouse.HavingFun) ? 2 : 1;
      float frozenMultiplier = (entity.hasFrozenHouse && entity.frozenHouse.State == FrozenHouseState.Frozen) ? 0.5f : 1f;
      DataProvider dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
      PlayerData playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
      double softCurrGen = 0;
      // The world type cast to int indexes NewWorldData, so that list needs an entry for each
      // world.
      double prestigeBonus = playerData.NewWorldData[(int)worldType].PrestigeBonus;

      switch (worldType) {
        case WorldType.First:
          // For example, a rate of 10 at this level, with a party running and a bonus of 1.5,
          // gives 10 * 2 * 1.5 = 30.
          softCurrGen = softCurrencyGen[currLevel] * partyMultiplier * prestigeBonus;
          break;
        case WorldType.Second:
          softCurrGen = softCurrencyGenSecondWorld[currLevel] * partyMultiplier * prestigeBonus;
          break;
        case WorldType.Third:
          softCurrGen = softCurrencyGenThirdWorld[currLevel] * frozenMultiplier * prestigeBonus;
          break;
      }
      return softCurrGen;
    }
  }
}
