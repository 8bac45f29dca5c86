using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// A position, rotation and scale kept outside any Transform; the fields can be set one
    /// component at a time.
    /// </summary>
    public sealed class TrsTransform
    {
        public Vector3 position = Vector3.zero;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 scale = Vector3.one;

        public Matrix4x4 ToMatrix()
        {
            return Matrix4x4.TRS(position, rotation, scale);
        }
    }
}
