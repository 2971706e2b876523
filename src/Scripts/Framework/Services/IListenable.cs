namespace BrataRen.Framework.Services
{
    /// <summary>
    /// Marks a service whose changes, keyed by T, can be listened to.
    /// </summary>
    public interface IListenable<T>
    {
    }
}
