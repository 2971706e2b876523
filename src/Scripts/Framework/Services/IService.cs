/*
 * Defines the lifecycle shared by services through Awake, Start and Destroy, a status enum for
 * tracking them, a boolean configuration delegate, and an obsolete provider interface.
 */
namespace BrataRen.Framework.Services
{
    using System;

    public enum EnumServiceStatus
    {
        NOT_STARTED,
        AWAKING,
        AWAKE,
        STARTING,
        STARTED,
        DESTROYING,
        DESTROYED
    }

    public delegate bool ConfigurationFunction();

    public interface IService
    {
        void Awake();
        void Start();
        void Destroy();
    }

    [Obsolete("Deprecated for CyvaRen V2 implementation. Use service constructor with dependency list.")]
    public interface IHasOPDependency<TProviderType>
    {
        void RegisterProvider(TProviderType provider);
    }

}
