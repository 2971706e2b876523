/// <summary>
/// Gives each game component a fixed index. The constants, componentNames and componentTypes all
/// line up by position, so index 5 yields the constant Grid, the name "Grid" and GridComponent.
/// </summary>
public static class GameComponentIds {

    public const int Animator = 0;
    public const int Building = 1;
    public const int Crate = 2;
    public const int Experience = 3;
    public const int FrozenHouse = 4;
    public const int Grid = 5;
    public const int MysteryBox = 6;
    public const int PartyHouse = 7;
    public const int Shake = 8;
    public const int SoftCurrencyGenerator = 9;
    public const int View = 10;
    public const int World = 11;

    /// <summary>
    /// This must equal the length of both arrays. A new component needs a constant, a name and a
    /// type at the same index, and this count raised by one.
    /// </summary>
    public const int TotalComponents = 12;

    public static readonly string[] componentNames = {
        "Animator",
        "Building",
        "Crate",
        "Experience",
        "FrozenHouse",
        "Grid",
        "MysteryBox",
        "PartyHouse",
        "Shake",
        "SoftCurrencyGenerator",
        "View",
        "World"
    };

    /// <summary>
    /// Index 9 holds SoftCurrencyGenerator, which lacks the Component suffix the other types carry.
    /// Its name and constant still share the same index.
    /// </summary>
    public static readonly System.Type[] componentTypes = {
        typeof(BrataRen.CityMerge.Components.AnimatorComponent),
        typeof(BrataRen.CityMerge.Components.BuildingComponent),
        typeof(BrataRen.CityMerge.Components.CrateComponent),
        typeof(BrataRen.CityMerge.Components.ExperienceComponent),
        typeof(BrataRen.CityMerge.Components.FrozenHouseComponent),
        typeof(BrataRen.CityMerge.Components.GridComponent),
        typeof(BrataRen.CityMerge.Components.MysteryBoxComponent),
        typeof(BrataRen.CityMerge.Components.PartyHouseComponent),
        typeof(BrataRen.CityMerge.Components.ShakeComponent),
        typeof(BrataRen.CityMerge.Components.SoftCurrencyGenerator),
        typeof(BrataRen.CityMerge.Components.ViewComponent),
        typeof(BrataRen.CityMerge.Components.WorldComponent)
    };
}
