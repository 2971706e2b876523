using System;

namespace BrataRen.Framework.Services
{
    /// <summary>
    /// Marks a field of a service that the ServiceLocator fills with the service registered under the given type,
    /// before the service's Awake.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class ServiceDependencyAttribute : Attribute
    {
        public readonly Type ServiceType;

        public ServiceDependencyAttribute(Type i_serviceType)
        {
            ServiceType = i_serviceType;
        }
    }
}
