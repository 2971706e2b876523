/*
 * Gives the partial Entity typed access to the GridComponent at index GameComponentIds.Grid,
 * storing a dimensions vector and a grid position. GameMatcher adds a matcher for entities that
 * hold that component.
 */
using Entitas;

namespace Entitas {

    public partial class Entity {

        public BrataRen.CityMerge.Components.GridComponent grid { get { return (BrataRen.CityMerge.Components.GridComponent)GetComponent(GameComponentIds.Grid); } }

        public bool hasGrid { get { return HasComponent(GameComponentIds.Grid); } }

        public Entity AddGrid(BrataRen.CityMerge.CityIntVector2 newDimensions, BrataRen.CityMerge.CityIntVector2 newGridPosition) {
            var component = CreateComponent<BrataRen.CityMerge.Components.GridComponent>(GameComponentIds.Grid);
            component.dimensions = newDimensions;
            component.gridPosition = newGridPosition;
            return AddComponent(GameComponentIds.Grid, component);
        }
    }
}

public partial class GameMatcher {

    static IMatcher _matcherGrid;

    /// <summary>
    /// Built on the first read and cached in the static field, so every later read returns the same
    /// matcher; the component names table is attached to it once, at creation.
    /// </summary>
    public static IMatcher Grid {
        get {
            if (_matcherGrid == null) {
                var matcher = Matcher.AllOf(GameComponentIds.Grid);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherGrid = matcher;
            }
            return _matcherGrid;
        }
    }
}
