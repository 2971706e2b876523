/// <summary>
/// Pool attribute that passes the fixed name "Game" to its Entitas base.
/// </summary>
public class GameAttribute : Entitas.CodeGenerator.PoolAttribute {

    public GameAttribute() : base("Game") {
    }
}
