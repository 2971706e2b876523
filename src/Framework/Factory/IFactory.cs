/*
 * Contracts for factories with init, destroy and status checks, a data initialiser that lists all
 * its values, and a singleton key source.
 */
namespace BrataRen.Framework.Factory
{
    public interface IFactory
    {
        bool Init( bool i_singletonFactory = false );

        bool Destroy();

        bool IsInitialized();
    }

    public interface IFactoryInitalizer<V>
    {
        void Init();

        System.Collections.Generic.List<V> GetAllData();
    }

    public interface ISingletonInstance
    {
        string GetSingletonKey();
    }
}
