/*
 * Serializable description of a collision volume: a type, a shape, a center and a size held as
 * fixed-point vectors. Constructors take either a size vector, three box dimensions, or a radius
 * and height.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs{
	
	[Serializable]
	public struct CollisionData {
		/// <summary>
		/// Because this is a readonly struct field, its properties cannot be set through it; copies
		/// read from it can be changed freely.
		/// </summary>
		public static readonly CollisionData Empty = new CollisionData(CollisionType.None, CollisionShape.Capsule, default);
		
		[SerializeField]
		private CollisionType   collisionType;
		[SerializeField]
		private CollisionShape  collisionShape;
		[SerializeField]
		private FixVec3Wrapper  collisionCenter;
		[SerializeField]
		private FixVec3Wrapper  collisionSize;
		
		public CollisionType    Type => collisionType;
		public CollisionShape   Shape => collisionShape;
		public FixVec3Wrapper   Center { get => collisionCenter; set => collisionCenter = value; }
		public FixVec3Wrapper   Size { get => collisionSize; set => collisionSize = value; }
		/// <summary>
		/// Half of Size on each axis, recomputed on every read; size (2, 4, 2) gives extents (1, 2,
		/// 1).
		/// </summary>
		public FixVec3Wrapper   Extents => new FixVec3Wrapper(collisionSize.ToFixVec3()/2);
		
		public CollisionData(CollisionType type, CollisionShape shape, FixVec3Wrapper size) {
			collisionType   = type;
			collisionShape  = shape;
			// Every constructor leaves the center at its default value, so it changes only through
			// the Center setter.
			collisionCenter = default;
			collisionSize   = size;
		}

		public CollisionData(CollisionType type, CollisionShape shape, float sizeX, float sizeY, float sizeZ) {
			collisionType   = type;
			collisionShape  = shape;
			collisionCenter = default;
			collisionSize   = new FixVec3Wrapper(sizeX, sizeY, sizeZ);
		}

		public CollisionData(CollisionType type, CollisionShape shape, float radius, float height) {
			collisionType   = type;
			collisionShape  = shape;
			collisionCenter = default;
			// Radius fills both X and Z and height fills Y, so radius 0.5 and height 2 give size
			// (0.5, 2, 0.5).
			collisionSize   = new FixVec3Wrapper(radius, height, radius);
		}

		public string DebugName =>
			$"{typeof(CollisionData).Name}-collisionType:{collisionType}-collisionShape:{collisionShape}-collisionCenter:{collisionCenter.ToFixVec3()}-collisionSize:{collisionSize.ToFixVec3()}";
	}
}
