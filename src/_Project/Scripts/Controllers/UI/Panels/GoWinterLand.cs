namespace Game.Scripts.Controllers.UI.Panels
{
    /// Raised by EventPanelController when the player chooses to enter the winter event.
    public delegate void GoWinterLand();
}
