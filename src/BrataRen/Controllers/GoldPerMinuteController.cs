/*
 * Each frame, adds up the per-minute soft currency output of every generator entity that is not a
 * crate, split by world. It applies production doublers, publishes the totals to TrackerPayload,
 * stores per-second rates in the game data context, and raises the change event when a rate moved
 * by more than 0.001.
 */
using Entitas;
using BrataRen.CityMerge.Components;
using BrataRen.CityMerge.Trackers;
using BrataRen.CityMerge.WorldArea;
using System;

namespace BrataRen.CityMerge.Controllers
{
	public sealed class GoldPerMinuteController : IInitializeSystem, IExecuteSystem
    {
		public event CurrencyPerMinuteChange CurrencyPerMinuteChangeHandler;

		private WorldManager worldManager;
		private GameDataContext gameDataContext;
		private readonly World _world;

		public GoldPerMinuteController( WorldManager worldManager , GameDataContext gameDataContext , World world )
        {
			this.worldManager = worldManager;
			this.gameDataContext = gameDataContext;
			_world = world;
		}

        public void Initialize()
        {
        }

        public void Execute()
        {
            double currentCurrencyPerMinuteGreenLand = 0;
			double currentCurrencyPerMinuteSunset = 0;
			double currentCurrencyPerMinuteWinter = 0;

			foreach ( var entity in worldManager.GetEntities<Entity>() )
            {
                if (!entity.hasCrate && entity.hasSoftCurrencyGenerator)
                {
					switch ( entity.world.WorldType )
					{
						case WorldType.First:
							// Example: 10 every 5 seconds adds 10 / 5 * 60 = 120 per minute.
							currentCurrencyPerMinuteGreenLand += SoftCurrencyGenFactory.Instance.GetSoftCurrencyGen( entity , entity.world.WorldType ) / entity.softCurrencyGenerator.softCurrencyGenPeriod * 60;
							break;
						case WorldType.Second:
							currentCurrencyPerMinuteSunset += SoftCurrencyGenFactory.Instance.GetSoftCurrencyGen( entity , entity.world.WorldType ) / entity.softCurrencyGenerator.softCurrencyGenPeriod * 60;
							break;
						case WorldType.Third:
							currentCurrencyPerMinuteWinter += SoftCurrencyGenFactory.Instance.GetSoftCurrencyGen( entity , entity.world.WorldType ) / entity.softCurrencyGenerator.softCurrencyGenPeriod * 60;
							break;
					}
                }
            }
			
			// Flag 0 doubles the First world's output and flag 2 doubles the Third's; the Second
			// world is never doubled here.
			if (CityMergeServices.GetStackableService().EnableGoldProduction[0]) {
				currentCurrencyPerMinuteGreenLand *= 2;
			}
			if (CityMergeServices.GetStackableService().EnableGoldProduction[2]) {
				currentCurrencyPerMinuteWinter *= 2;
			}

            TrackerPayload.SetCurrencyPerMinute( currentCurrencyPerMinuteGreenLand );
			// The previous rates are read before SetGoldPerSec overwrites them, so the comparison
			// is against the last frame.
			double prev_greenland = gameDataContext.GetCurrentGoldPerSecond( WorldType.First );
			double greenland = currentCurrencyPerMinuteGreenLand / 60d;

			TrackerPayload.SetCurrencyPerMinuteSunset( currentCurrencyPerMinuteSunset );
			double sunset = currentCurrencyPerMinuteSunset / 60d;

			TrackerPayload.SetCurrencyPerMinuteWinter( currentCurrencyPerMinuteWinter );
			double prev_winter = gameDataContext.GetCurrentGoldPerSecond( WorldType.Third );
			double winter = currentCurrencyPerMinuteWinter / 60d;

			gameDataContext.SetGoldPerSec( greenland , WorldType.First );
			gameDataContext.SetGoldPerSec( sunset , WorldType.Second );
			gameDataContext.SetGoldPerSec( winter , WorldType.Third );

			// Only the First and Third worlds are compared, and the handler receives the
			// per-second rate.
			if ( Math.Abs( prev_greenland - greenland ) > 0.001 )
			{
				OnCurrencyPerMinuteChangeHandler( greenland );
			}

			if ( Math.Abs( prev_winter - winter ) > 0.001 )
			{
				OnCurrencyPerMinuteChangeHandler( winter );
			}
        }

		private void OnCurrencyPerMinuteChangeHandler( double currencyPerMinute )
		{
			var handler = CurrencyPerMinuteChangeHandler;
			if ( handler != null )
				handler( currencyPerMinute );
		}
    }
}
