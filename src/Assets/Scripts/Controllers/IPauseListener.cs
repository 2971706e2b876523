namespace Game.Scripts.Controllers
{
    /// <summary>Told when the application goes to the background (true) and comes back (false).</summary>
    public interface IPauseListener
    {
        void OnApplicationPause(bool isPaused);
    }
}
