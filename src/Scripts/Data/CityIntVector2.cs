using System;
#if UNITY_EDITOR
using UnityEngine;
#endif

namespace BrataRen.CityMerge
{
    [Serializable]
    public struct CityIntVector2
    {
        public int x;
        public int y;

        public CityIntVector2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is CityIntVector2))
            {
                return false;
            }
            return this == (CityIntVector2)obj;
        }

        public static bool operator ==(CityIntVector2 a, CityIntVector2 b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(CityIntVector2 a, CityIntVector2 b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return $"[CityIntVector2] x {x}, y {y}";
        }

#if UNITY_EDITOR

        public Vector2 ToUnityVector2()
        {
            return new Vector2(x, y);
        }
#endif
    }
}
