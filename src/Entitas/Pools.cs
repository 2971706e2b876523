/*
 * Builds the one Game pool from the GameComponentIds tables; game stays null until SetAllPools
 * runs, and allPools makes a new array on each read.
 */
namespace Entitas {

    public partial class Pools {

        public static Pool CreateGamePool() {
            return CreatePool("Game", GameComponentIds.TotalComponents, GameComponentIds.componentNames, GameComponentIds.componentTypes);
        }

        public Pool[] allPools { get { return new [] { game }; } }

        public Pool game;

        public void SetAllPools() {
            game = CreateGamePool();
        }
    }
}
