using UnityEngine;

namespace LansaLix.Ares.CoreUtils
{
    /// <summary>
    /// Moves a value toward a goal a little each frame. Linear moves at constant units per
    /// second; Spring closes the gap exponentially, with constant as the time (seconds) to cover
    /// about two thirds of it. Within epsilon of the goal the value snaps to it and the As* calls
    /// return true (finished).
    /// </summary>
    public sealed class CoreInterpolator
    {
        public enum Method
        {
            Invalid,
            Linear,
            Spring,
        }

        private Method method;
        private float constant;
        private readonly float epsilon;

        public CoreInterpolator(Method setMethod, float setConstant, float setEpsilon)
        {
            method = setMethod;
            constant = setConstant;
            epsilon = setEpsilon;
        }

        public void Set(Method setMethod, float setConstant)
        {
            method = setMethod;
            constant = setConstant;
        }

        public bool AsVector(Vector3 current, Vector3 goal, float deltaTime, out Vector3 result)
        {
            switch (method)
            {
                case Method.Linear:
                    result = Vector3.MoveTowards(current, goal, constant * deltaTime);
                    break;
                case Method.Spring:
                    result = Vector3.Lerp(current, goal, GetSpringFactor(deltaTime));
                    break;
                default:
                    result = goal;
                    break;
            }

            if (Vector3.Distance(result, goal) <= epsilon)
            {
                result = goal;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same as AsVector with angles in degrees.
        /// </summary>
        public bool AsQuaternion(Quaternion current, Quaternion goal, float deltaTime, out Quaternion result)
        {
            switch (method)
            {
                case Method.Linear:
                    result = Quaternion.RotateTowards(current, goal, constant * deltaTime);
                    break;
                case Method.Spring:
                    result = Quaternion.Slerp(current, goal, GetSpringFactor(deltaTime));
                    break;
                default:
                    result = goal;
                    break;
            }

            if (Quaternion.Angle(result, goal) <= epsilon)
            {
                result = goal;
                return true;
            }

            return false;
        }

        private float GetSpringFactor(float deltaTime)
        {
            return constant > 0.0f ? 1.0f - Mathf.Exp(-deltaTime / constant) : 1.0f;
        }
    }
}
