using System;
using UnityEngine;

namespace BrataRen.CityMerge
{
    [Serializable]
    public struct CityVector2
    {
        public float x;
        public float y;

        public CityVector2(float x, float y)
        {
            this.x = x;
            this.y = y;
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
