using UnityEngine;

namespace ZenriRo
{
    public static class VectorUtils
    {
        /// <summary>
        /// Rotates v about the Z axis by angle degrees, counter-clockwise as Transform.RotateAround
        /// turns about forward.
        /// </summary>
        public static Vector3 RotateVectorZ(Vector3 v, float angle)
        {
            float rad = angle * Mathf.Deg2Rad;
            float cos = Mathf.Cos(rad);
            float sin = Mathf.Sin(rad);
            return new Vector3(v.x * cos - v.y * sin, v.x * sin + v.y * cos, v.z);
        }
    }
}
