/*
 * Plain serializable value types for pathfinding: query search limits, agent dimensions, and the
 * outcome of a mesh build, each with default values or a validity check.
 */
namespace LansaLix.Ares.Navigation
{
    using System;
    using System.Globalization;
    using FixedPointy;

    [Serializable]
    public struct NavQuerySettings
    {
        /// <summary>
        /// The X and Z extents bound the horizontal search and Y bounds the vertical one. The
        /// default searches twice as far vertically as horizontally.
        /// </summary>
        public FixVec3 FindNearestPolyExtent;                                      // Extents of searching for a valid polygon head of a given position in world space
        public int MaxPathPoints;

        public static readonly NavQuerySettings Default = new NavQuerySettings
        {
            FindNearestPolyExtent = new FixVec3(FixedPointyExtensions.ToFix(2f), FixedPointyExtensions.ToFix(4f), FixedPointyExtensions.ToFix(2f)),
            MaxPathPoints = 512 // 256 * 2 (layers) = 512
        };
    }

    [Serializable]
    public struct NavAgentSettings
    {
        public Fix Height;                                                     // Height in world units
        public Fix MaxClimb;                                                   // Maximum climb height in world units
        public Fix MaxSlope;                                                   // Maximum slope angle in degrees
        public Fix Radius;                                                     // Radius in world units

        /// <summary>
        /// A method rather than a shared field, so each call returns a fresh value that callers can
        /// change without affecting anyone else. The default radius is zero.
        /// </summary>
        public static NavAgentSettings Default()
        {
            return new NavAgentSettings
            {
                Height = new Fix(1.0f),
                MaxClimb = new Fix(0.4f),
                MaxSlope = new Fix(45.0f),
                Radius = new Fix(0.0f)
            };
        }
    }

    public struct NavMeshBuildResult
    {
        const int BuildSuccess = 0;
        /// <summary>
        /// A result of 110 still counts as a usable build, alongside success.
        /// </summary>
        const int BuildInvalidTriangleCount = 110;

        public int Result;
        public int TilesBuilt;
        public int VerticeCount;
        public int TriangleCount;

        /// <summary>
        /// True only for codes 0 and 110. Any other code, for example 5, marks the build as
        /// invalid.
        /// </summary>
        public bool IsValidBuild => Result == BuildSuccess || Result == BuildInvalidTriangleCount;

        public override string ToString()
        {
            // Numbers are formatted with the current culture, so digit grouping can differ between
            // machines.
            return string.Format(CultureInfo.CurrentCulture, "Result:{0} TilesBuilt:{1} VerticeCount:{2} TriangleCount:{3}", Result, TilesBuilt, VerticeCount, TriangleCount);
        }
    }
}
