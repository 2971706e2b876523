namespace BrataRen.Framework.Services
{
    /// <summary>
    /// A service that provides game data or content to the rest of the game; registered in the ServiceLocator like any IService.
    /// </summary>
    public interface IProvider : IService
    {
    }
}
