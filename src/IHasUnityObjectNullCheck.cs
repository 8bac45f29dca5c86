namespace LansaLix
{
    /// <summary>
    /// Marks interfaces implemented by Unity objects. Such a reference can be non-null in C# while
    /// the object is destroyed, so callers check it with IsNullOrDestroyed instead of == null.
    /// </summary>
    public interface IHasUnityObjectNullCheck
    {
    }

    public static class HasUnityObjectNullCheckExtensions
    {
        public static bool IsNullOrDestroyed(this IHasUnityObjectNullCheck obj)
        {
            if (obj is UnityEngine.Object unityObject)
            {
                // Unity's == is false for a destroyed object.
                return unityObject == null;
            }

            return obj == null;
        }
    }
}
