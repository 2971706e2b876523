// Stand-in for the Entitas core (0.3x): the shared Pools instance; the generated part adds the pools themselves.
using System;

namespace Entitas {

    public partial class Pools {

        static Pools _sharedInstance;

        public static Pools sharedInstance {
            get {
                if (_sharedInstance == null) {
                    _sharedInstance = new Pools();
                }
                return _sharedInstance;
            }
            set { _sharedInstance = value; }
        }

        public static Pool CreatePool(string poolName, int totalComponents, string[] componentNames, Type[] componentTypes) {
            return new Pool(totalComponents, 0, new PoolMetaData(poolName, componentNames, componentTypes));
        }
    }
}
