using UnityEngine;

namespace CustomUtils
{
    public static class FloatExtensions
    {
        /// <summary>
        /// A uniform scale vector, e.g. 1.5f.Vec3() is (1.5, 1.5, 1.5).
        /// </summary>
        public static Vector3 Vec3(this float xyz)
        {
            return EdUtils.Vec3(xyz);
        }
    }
}
