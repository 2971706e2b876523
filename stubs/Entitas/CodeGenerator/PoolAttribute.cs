// Stand-in for the Entitas code generator (0.3x): the attribute that puts a component into a pool.
using System;

namespace Entitas.CodeGenerator {

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
    public class PoolAttribute : Attribute {

        public readonly string poolName;

        public PoolAttribute(string poolName) {
            this.poolName = poolName;
        }
    }
}
