/*
 * Describes one collision volume by type, shape, center and size in fixed-point vectors. Center
 * and Size have setters, but type and shape are set only by the constructors. Extents derives
 * half-sizes on demand.
 */
using System;
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares
{
	[Serializable]
	public struct CollisionData
	{
		[SerializeField]
		private CollisionType collisionType;
		[SerializeField]
		private CollisionShape collisionShape;
		[SerializeField]
		private FixVec3Wrapper collisionCenter;
		[SerializeField]
		private FixVec3Wrapper collisionSize;

		public CollisionType Type { get { return collisionType; } }
		public CollisionShape Shape { get { return collisionShape; } }
		public FixVec3Wrapper Center { get { return collisionCenter; } set { collisionCenter = value; } }
		public FixVec3Wrapper Size { get { return collisionSize; } set { collisionSize = value; } }
		/// <summary>
		/// Half of Size on each axis, recomputed on each read: a size of (2, 4, 6) gives extents
		/// (1, 2, 3).
		/// </summary>
		public FixVec3Wrapper Extents { get { return new FixVec3Wrapper(collisionSize.ToFixVec3() / (Fix)2); } }

		/// <summary>
		/// Shared value with CollisionType.None, a Box shape, and default center and size.
		/// </summary>
		public static readonly CollisionData Empty = new CollisionData(CollisionType.None, CollisionShape.Box, default(FixVec3Wrapper));
		
		/// <summary>
		/// Each constructor leaves the center at default; set Center afterwards to offset the
		/// volume.
		/// </summary>
		public CollisionData(CollisionType type, CollisionShape shape, FixVec3Wrapper size)
		{
			collisionType = type;
			collisionShape = shape;
			collisionCenter = default(FixVec3Wrapper);
			collisionSize = size;
		}

		public CollisionData(CollisionType type, CollisionShape shape, float sizeX, float sizeY, float sizeZ)
		{
			collisionType = type;
			collisionShape = shape;
			collisionCenter = default(FixVec3Wrapper);
			collisionSize = new FixVec3Wrapper(sizeX, sizeY, sizeZ);
		}

		/// <summary>
		/// Puts radius into X and Z and height into Y, so radius 0.5 and height 2 store size (0.5,
		/// 2, 0.5).
		/// </summary>
		public CollisionData(CollisionType type, CollisionShape shape, float radius, float height)
		{
			collisionType = type;
			collisionShape = shape;
			collisionCenter = default(FixVec3Wrapper);
			collisionSize = new FixVec3Wrapper(radius, height, radius);
		}

		public string DebugName
		{
			get { return $"{typeof(CollisionData).Name}-collisionType:{collisionType}-collisionShape:{collisionShape}-collisionCenter:{collisionCenter.ToFixVec3()}-collisionSize:{collisionSize.ToFixVec3()}"; }
		}
	}
}
