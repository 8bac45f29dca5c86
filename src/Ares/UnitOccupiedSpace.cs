/*
 * Describes the area a unit claims on the board as a circle, a cone or a box, all in fixed-point
 * math, and tests these areas against units and against each other. Constructors pack shape data
 * into shared fields whose meaning depends on occupiedSpaceType. The intersection and separation
 * methods switch on both shapes' types to decide which fields to read.
 */
using FixedPointy;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares
{
	public readonly struct UnitOccupiedSpace
	{
		public readonly FixVec2 origin;
		/// <summary>
		/// Circle radius, box width, or cone angle, depending on occupiedSpaceType.
		/// </summary>
		public readonly Fix widthOrRadius;
		public readonly EntityHandle entityHandle;
		public readonly OccupiedSpaceType occupiedSpaceType;
		public readonly FixVec2 target;
		/// <summary>
		/// Zero for circles, the origin-to-target distance for boxes, and the reach for cones.
		/// </summary>
		public readonly Fix length;
		public readonly FixVec2 midPoint;
		public readonly string dataGuid;

		/// <summary>
		/// Circle-only constructor: target, midPoint and length are set to zero, and a null guid
		/// becomes an empty string.
		/// </summary>
		public UnitOccupiedSpace(EntityHandle setEntityHandle, FixVec2 setOrigin, Fix setCollisionRadius, string setDataGuid = null)
		{
			occupiedSpaceType = OccupiedSpaceType.Circle;
			entityHandle = setEntityHandle;
			origin = setOrigin;
			widthOrRadius = setCollisionRadius;
			target = FixVec2.Zero;
			length = (Fix) 0;
			midPoint = FixVec2.Zero;
			dataGuid = setDataGuid ?? string.Empty;
		}

		/// <summary>
		/// Generic occupied space constructor
		/// </summary>
		/// <param name="setOccupiedSpaceType">which type of occupied space will be created</param>
		/// <param name="setEntityHandle">entity handle of the unit we're creating the space for</param>
		/// <param name="setDataGuid">occupied space data guid that we're using for description / debugging</param>
		/// <param name="setOrigin">origin of the occupied space (this is usually the unit position)</param>
		/// <param name="setTarget">for Rectangle's, this is the target position, for Cone's, this is the position the cone faces, for Circle's, this is optional</param>
		/// <param name="setWidthOrRadius">occupied space width for Rectangle's, occupied space length for Cone's, occupied space radius for Circle's</param>
		/// <param name="setConeAngle">optional cone angle for Cone's</param>
		public UnitOccupiedSpace(OccupiedSpaceType setOccupiedSpaceType, EntityHandle setEntityHandle, string setDataGuid, FixVec2 setOrigin, FixVec2 setTarget, Fix setWidthOrRadius, Fix? setConeAngle = default)
		{
			occupiedSpaceType = setOccupiedSpaceType;
			entityHandle = setEntityHandle;
			origin = setOrigin;
			dataGuid = setDataGuid;

			// Any type other than Box or Cone ends up as a Circle whose target is its own origin.
			switch (occupiedSpaceType) {
				case OccupiedSpaceType.Box:
					widthOrRadius = (Fix) 0;
					target = setTarget;
					widthOrRadius = setWidthOrRadius;
					// Box length is the origin-to-target distance; widthOrRadius keeps the
					// caller's width.
					length = (origin - target).GetMagnitude();
					FixVec2 dir = (setTarget - setOrigin).Normalize();
					midPoint = origin + dir * length;
					break;
				case OccupiedSpaceType.Cone:
					entityHandle = setEntityHandle;
					origin = setOrigin;
					// For cones the parameters swap roles: the optional angle goes into
					// widthOrRadius (0 when omitted) and setWidthOrRadius becomes length.
					widthOrRadius = setConeAngle ?? (Fix) 0;
					target = setTarget;
					length = setWidthOrRadius;
					midPoint = FixVec2.Zero;
					break;
				default:
					// OccupiedSpaceType.Circle is the default type
					occupiedSpaceType = OccupiedSpaceType.Circle;
					entityHandle = setEntityHandle;
					origin = setOrigin;
					widthOrRadius = setWidthOrRadius;
					target = setOrigin;
					length = (Fix) 0;
					midPoint = FixVec2.Zero;
					break;
			}
		}

		public bool OverlapsUnit(FixVec2 unitPosition, Fix unitCollisionRadius)
		{
			// Treats this space as a circle of widthOrRadius at origin whatever its type,
			// comparing squared distances to avoid a square root; touching counts. Example: radius
			// 2 and unit radius 1 with the unit 3 away gives 9 <= 9, so true.
			return (unitPosition - origin).GetSqrMagnitude() <= FixMath.Square(widthOrRadius + unitCollisionRadius);
		}

		public bool UnitSpaceIntersectsOtherUnitSpace(UnitOccupiedSpace otherUnitSpace, out Fix overlapPercent)
		{
			switch (occupiedSpaceType) {
				case OccupiedSpaceType.Circle:
					switch (otherUnitSpace.occupiedSpaceType) {
						case OccupiedSpaceType.Circle:
							Fix distanceSquared = GetSquareDistanceFromUnit(otherUnitSpace);
							Fix minDistanceSquared = GetMinSquareUnitSpaceSeparation(otherUnitSpace);
							// overlapPercent is measured on squared distances: 1 at the same
							// origin, 0 when edges just touch, negative when apart. Radii 1 and 1
							// with origins 1 apart give (4 - 1) / 4 = 0.75.
							overlapPercent = (minDistanceSquared - distanceSquared) / minDistanceSquared;
							return (otherUnitSpace.origin - origin).GetSqrMagnitude() <= FixMath.Square(widthOrRadius + otherUnitSpace.widthOrRadius);
						case OccupiedSpaceType.Box:
							return TargetSelector.DoesRectangleIntersectCircleInclusive(
								origin,
								widthOrRadius,
								otherUnitSpace.origin,
								otherUnitSpace.target,
								otherUnitSpace.widthOrRadius,
								out overlapPercent);
						case OccupiedSpaceType.Cone:
							// The other cone's widthOrRadius holds its full angle, so it is halved
							// before the cone test; this circle is the shape tested against it.
							Fix coneHalfWidth = otherUnitSpace.widthOrRadius / 2;
							FixVec2 coneDir = (otherUnitSpace.target - otherUnitSpace.origin).Normalize();
							FixVec2 circleDir = (origin - otherUnitSpace.origin).Normalize();
							Fix squareDistance = GetSquareDistanceFromUnit(otherUnitSpace);
							Fix minSeparation = GetMinSquareUnitSpaceSeparation(otherUnitSpace);
							overlapPercent = (minSeparation - squareDistance) / minSeparation;
							return TargetSelector.DoesConeOverlapCircle(
								coneHalfWidth,
								coneDir,
								otherUnitSpace.origin,
								Fix.Zero,
								otherUnitSpace.length,
								origin,
								widthOrRadius,
								circleDir);
						default:
							overlapPercent = (Fix) 0;
							return false;
					}
				// A box only tests against a circle; box against box or cone reports no
				// intersection with overlapPercent 0.
				case OccupiedSpaceType.Box: {
					if (otherUnitSpace.occupiedSpaceType == OccupiedSpaceType.Circle) {
						return TargetSelector.DoesRectangleIntersectCircleInclusive(
							otherUnitSpace.origin,
							otherUnitSpace.widthOrRadius,
							origin,
							target,
							widthOrRadius,
							out overlapPercent);
					} else {
						overlapPercent = (Fix) 0;
						return false;
					}
				}
				case OccupiedSpaceType.Cone:
					switch (otherUnitSpace.occupiedSpaceType) {
						case OccupiedSpaceType.Circle:
						// A second cone goes through the same circle test, using its origin and
						// its widthOrRadius as the circle.
						case OccupiedSpaceType.Cone:
							Fix coneHalfWidth = widthOrRadius / 2;
							FixVec2 coneDir = (target - origin).Normalize();
							FixVec2 circleDir = (otherUnitSpace.origin - origin).Normalize();
							Fix squareDistance = GetSquareDistanceFromUnit(otherUnitSpace);
							Fix minSeparation = GetMinSquareUnitSpaceSeparation(otherUnitSpace);
							overlapPercent = (minSeparation - squareDistance) / minSeparation;
							return TargetSelector.DoesConeOverlapCircle(
								coneHalfWidth,
								coneDir,
								origin,
								Fix.Zero,
								length,
								otherUnitSpace.origin,
								otherUnitSpace.widthOrRadius,
								circleDir);
						case OccupiedSpaceType.Box:
							// Against a box, this cone is passed to the rectangle test as a circle
							// at its origin with radius length.
							return TargetSelector.DoesRectangleIntersectCircleInclusive(
								origin,
								length,
								otherUnitSpace.origin,
								otherUnitSpace.target,
								otherUnitSpace.widthOrRadius,
								out overlapPercent);
						default:
							overlapPercent = (Fix) 0;
							return false;
					}
				default:
					overlapPercent = (Fix) 0;
					return false;
			}
		}

		/// <summary>
		/// Gap between edges along the line of centres, negative once they overlap. Origin (0,0),
		/// radius 1 and a unit of radius 1 at (5,0) give 5 - 1 - 1 = 3.
		/// </summary>
		public Fix DistanceFromUnit(FixVec2 unitPosition, Fix unitCollisionRadius)
		{
			// Note: This does not get the distance to our reserved space, just our radius
			// If needed to get the distance to for the reserved space, we'd use point-segment distance in the case of LaserBeam, and some other function for rectangle/cone
			return (unitPosition - origin).GetMagnitude() - widthOrRadius - unitCollisionRadius;
		}

		public Fix GetSquareDistanceFromUnit(UnitOccupiedSpace otherUnitSpace)
		{
			return (otherUnitSpace.origin - origin).GetSqrMagnitude();
		}

		/// <summary>
		/// Reduces each shape to a reach (circle radius, cone length, half a box's length) and
		/// returns the squared sum. A circle of radius 1 against a box of length 4 gives (1 + 2)^2
		/// = 9; unknown types give 0.
		/// </summary>
		public Fix GetMinSquareUnitSpaceSeparation(UnitOccupiedSpace otherUnitSpace)
		{
			Fix rectangleLengthHalf = length / 2;
			Fix otherRectangleLengthHalf = otherUnitSpace.length / 2;
			switch (occupiedSpaceType) {
				case OccupiedSpaceType.Circle:
					switch (otherUnitSpace.occupiedSpaceType) {
						case OccupiedSpaceType.Circle:
							return FixMath.Square(widthOrRadius + otherUnitSpace.widthOrRadius);
						case OccupiedSpaceType.Cone:
							return FixMath.Square(widthOrRadius + otherUnitSpace.length);
						case OccupiedSpaceType.Box:
							return FixMath.Square(widthOrRadius + otherRectangleLengthHalf);
						default:
							return (Fix) 0;
					}
				case OccupiedSpaceType.Box:
					switch (otherUnitSpace.occupiedSpaceType) {
						case OccupiedSpaceType.Circle:
							return FixMath.Square(otherUnitSpace.widthOrRadius + rectangleLengthHalf);
						case OccupiedSpaceType.Cone:
							return FixMath.Square(otherUnitSpace.length + rectangleLengthHalf);
						case OccupiedSpaceType.Box:
							return FixMath.Square(rectangleLengthHalf + otherRectangleLengthHalf);
						default:
							return (Fix) 0;
					}
				case OccupiedSpaceType.Cone:
					switch (otherUnitSpace.occupiedSpaceType) {
						case OccupiedSpaceType.Circle:
							return FixMath.Square(length + otherUnitSpace.widthOrRadius);
						case OccupiedSpaceType.Cone:
							return FixMath.Square(length + otherUnitSpace.length);
						case OccupiedSpaceType.Box:
							return FixMath.Square(length + otherRectangleLengthHalf);
						default:
							return (Fix) 0;
					}
				default:
					return (Fix) 0;
			}
		}

		public override string ToString()
		{
			// Prints widthOrRadius under the CollisionRadius label for every shape type.
			return $"{nameof(UnitOccupiedSpace)}-Origin:{origin}-CollisionRadius:{widthOrRadius}";
		}
		
		/// <summary>
		/// Circle is 0, so a default-constructed struct reports Circle.
		/// </summary>
		public enum OccupiedSpaceType : int
		{
			Circle = 0,
			Cone = 1,
			Box = 2
		}
	}
}
