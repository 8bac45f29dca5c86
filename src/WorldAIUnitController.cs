/*
 * Moves an AI unit along a path through a state machine advanced in LateUpdate. The unit turns in
 * place, moves through the path nodes over a time derived from length and speed, turns again and
 * goes idle. SetUnitMovePath starts the sequence, ClearUnitMovePath and SetEntityWorldPosition
 * cancel it, and IsUnitMovePathAnimationComplete reports when the unit is idle. The ability
 * methods read lengths and event times from the start, loop and end clips returned for a tag by
 * the fx state controller's enemy ability animations.
 */
using System.Collections.Generic;
using FixedPointy;
using UnityEngine;
using LansaLix;
using LansaLix.Ares;
using LansaLix.ReplaySystem;

namespace LansaLix
{
    public sealed class WorldAIUnitController : WorldUnitController, IDataViewerUnitAI
    {
        /// <summary>
        /// The phases of a path move, in the order they run. None means no move is pending, and
        /// LateUpdate then only eases rotation.
        /// </summary>
        enum MovePathAnimationState
        {
            None,
            InitialTurn,
            MovePath,
            FinalTurn,
        }

        public override CharacterClassType AnimationClassType => CharacterClassType.NONE;

        MovePathAnimationState movePathAnimationState = MovePathAnimationState.None;
        /// <summary>
        /// Taken when the initial turn finishes, so the turn does not use up any of the move
        /// duration.
        /// </summary>
        double                 movePathAnimationStartTime;
        double                 movePathAnimationDuration;
        IReadOnlyList<FixVec2> movePathIncludingStartAndEnd;
        FixVec2?               movePathTurnToFaceTargetPositionAtEnd;

        /// <summary>
        /// Acts as a teleport. Interpolation is forced off whatever the caller passed, and any path
        /// move in progress is dropped.
        /// </summary>
        public override void SetEntityWorldPosition( FixVec2 setWorldPosition, bool allowInterpolation = false )
        {
            base.SetEntityWorldPosition( setWorldPosition, allowInterpolation: false );
            movePathAnimationState = MovePathAnimationState.None;
        }

        public void SetUnitMovePath( Fix pathVelocity, IReadOnlyList<FixVec2> pathIncludingStartAndEnd, FixVec2? turnToFaceTargetPosition )
        {
            Log.Info( LogGroups.Animation, $"SetUnitMovePath called for unit: {EntityHandle} - pathVelocity: {pathVelocity} - pathIncludingStartAndEnd.Count: {pathIncludingStartAndEnd.Count} - turnToFaceTargetPosition: {turnToFaceTargetPosition}" );

            Log.Assert( LogGroups.Animation, pathVelocity > ((Fix)0), "Path Velocity must be greater than zero" );
            // Two nodes are the fewest that form a segment. With one node the distance loop does
            // not run, and the move is treated as zero distance.
            Log.Assert( LogGroups.Animation, pathIncludingStartAndEnd != null && pathIncludingStartAndEnd.Count >= 2, "Path (including start and end) must be non-zero and have at least two nodes" );

            // Adds up the segment lengths, so duration comes from the total path length. Two
            // segments of 3 and 4 give 7; at velocity 7 that makes 1 second.
            Fix totalDistance = Fix.Zero;
            if( pathIncludingStartAndEnd != null )
            {                
                for( int i = 1; i < pathIncludingStartAndEnd.Count; i++ )
                {
                    totalDistance += FixMath.Sqrt( (pathIncludingStartAndEnd[i] - pathIncludingStartAndEnd[i-1]).GetSqrMagnitude() );
                }
            }

            // A path whose nodes all coincide gives zero distance and sets None at once. The unit
            // then neither turns nor moves, and the face-target position is dropped.
            if( totalDistance > Fix.Zero )
            {
                movePathAnimationDuration        = ( totalDistance / pathVelocity ).ToDouble();
                movePathIncludingStartAndEnd     = pathIncludingStartAndEnd;
                movePathTurnToFaceTargetPositionAtEnd = turnToFaceTargetPosition;
                // The move begins with a turn, not movement. LateUpdate switches to MovePath only
                // once turning stops.
                movePathAnimationState           = MovePathAnimationState.InitialTurn;

                if( pathIncludingStartAndEnd != null )
                {
                    for( int i = 0; i < pathIncludingStartAndEnd.Count - 1; i++ )
                    {
                        // Draws each segment in Unity's debug view for four times the move
                        // duration, without depth testing.
                        Debug.DrawLine( pathIncludingStartAndEnd[i].FixVec2ToVector3(), pathIncludingStartAndEnd[i+1].FixVec2ToVector3(), Color.red, (float)(movePathAnimationDuration * 4 ), false );
                    }
                }
            }
            else
            {
                Log.Warning( LogGroups.Animation, "Set move path with no distance traveled");
                movePathAnimationState = MovePathAnimationState.None;
            }
        }

        public void ClearUnitMovePath()
        {
            movePathAnimationState = MovePathAnimationState.None;
        }

        public bool IsUnitMovePathAnimationComplete()
        {
            return movePathAnimationState == MovePathAnimationState.None;
        }

        public void LateUpdate()
        {            
            if (movePathAnimationState != MovePathAnimationState.None)
            {
                // An active intro pauses every phase. Elapsed time is measured from a fixed start
                // time, so a pause during MovePath is not made up: afterwards the unit jumps ahead
                // along the path.
                if (UnitFxStateController != null && UnitFxStateController.IsIntroStateActive)
                {
                    return;
                }

                if (movePathAnimationState == MovePathAnimationState.InitialTurn || movePathAnimationState == MovePathAnimationState.FinalTurn)
                {
                    Quaternion previousRotation = transform.localRotation;
                    RotateTowardsWorldState( LansaLix.ReplaySystem.UnityTime.Time.deltaTime );
                    Quaternion newRotation = transform.localRotation;
                    // A turn is over when a frame leaves the rotation unchanged, as judged by
                    // Unity's Quaternion equality, which tolerates tiny differences.
                    if (previousRotation == newRotation)
                    {
                        if (movePathAnimationState == MovePathAnimationState.InitialTurn)
                        {
                            movePathAnimationState = MovePathAnimationState.MovePath;
                            movePathAnimationStartTime = UnityTime.Time.timeAsDouble;
                        }
                        else
                        {
                            movePathAnimationState = MovePathAnimationState.None;
                        }
                    }
                
                    // Returns here so that a frame which turns never also moves.
                    return;
                }
            
                double  time                = UnityTime.Time.timeAsDouble;
                bool    requestedAnimationComplete = (time - movePathAnimationStartTime) >= movePathAnimationDuration;
                // The fraction of the move elapsed, clamped to 0..1 so that late frames land on
                // the final node.
                Fix     pathOrMove          = new Fix(Mathf.Clamp01( (float)(time - movePathAnimationStartTime) / (float)movePathAnimationDuration ));
                if (movePathIncludingStartAndEnd != null)
                {
                    int nodeCount = movePathIncludingStartAndEnd.Count;
                    // Each segment gets an equal share of the time whatever its length, so the
                    // unit moves faster on long segments. With 4 nodes and a fraction of 0.5, the
                    // index is floor(0.5 * 3) = 1 and the segment starts at 1/3. The local
                    // fraction is (0.5 - 1/3) / (1/3) = 0.5, which is halfway from node 1 to node
                    // 2.
                    int moveFromIndex = (int)FixMath.Floor(pathOrMove * ((Fix)(nodeCount - 1)));

                    // At fraction 1 the index equals the last node, which has no next node, so it
                    // steps back to the last segment. The local fraction then comes out at about
                    // 1, on the end point.
                    if (moveFromIndex == nodeCount - 1)
                    {
                        moveFromIndex--;
                    }

                    Fix   moveFromIndexPercent = Fix.Ratio(1, nodeCount - 1) * ((Fix)moveFromIndex);
                    Fix   localPathOrMove      = (pathOrMove - moveFromIndexPercent) / Fix.Ratio(1, nodeCount - 1);

                    System.Collections.Generic.IReadOnlyList<FixVec2>   path = movePathIncludingStartAndEnd;
                    FixVec2 moveOrigin   = path[moveFromIndex + 0];
                    FixVec2 moveVector   = path[moveFromIndex + 1] - moveOrigin;
                    FixVec2 setWorldPosition = (moveVector * localPathOrMove ) + moveOrigin;
                    SetUnitWorldPositionWithMoveAnimation( setWorldPosition );
                    
                    // A zero-length segment has no direction to normalize, so rotation is left as
                    // it was.
                    if (moveVector.Y != Fix.Zero || moveVector.X != Fix.Zero)
                    {
                        var moveDirection = moveVector.Normalize();
                        // The yaw from Vector3.forward to the segment direction becomes the
                        // world-state rotation, which the unit then eases toward.
                        var rotationYAngle = Quaternion.FromToRotation(Vector3.forward, moveDirection.FixVec2ToVector3()).eulerAngles.y;
                        rotationWorldState = rotationYAngle.ToFix();
                        RotateTowardsWorldState( LansaLix.ReplaySystem.UnityTime.Time.deltaTime );
                    }


                    if (requestedAnimationComplete)
                    {
                        // Calls the base version so the snap to the final point skips the override
                        // above. That override would set None and skip the final turn.
                        base.SetEntityWorldPosition( setWorldPosition, allowInterpolation: false );

                        if (movePathTurnToFaceTargetPositionAtEnd.HasValue)
                        {
                            SetEntityRotationToFace( movePathTurnToFaceTargetPositionAtEnd.Value, allowInterpolation: false );
                        }

                        movePathAnimationStartTime = 0.0;
                        movePathAnimationDuration  = 0.0;
                        movePathIncludingStartAndEnd     = null;
                        movePathTurnToFaceTargetPositionAtEnd = null;
                        // Clears the path data and hands over to FinalTurn, which rotates until
                        // stable and then sets None.
                        movePathAnimationState     = MovePathAnimationState.FinalTurn;
                    }
                }
            } else {
                // While idle, rotation still eases toward the world-state rotation every frame.
                RotateTowardsWorldState( LansaLix.ReplaySystem.UnityTime.Time.deltaTime );
            }
        }

        protected override void SetUnitContentDerived( WorldUnitControllerContent newUnitContent )
        {
        }

        public override bool TryGetAbilityAnimationEventTime( AbilityAnimationTypeTag animationTypeTag, string animEventName, out float value )
        {
            bool wasFound = false;
            value = 0f;

            WorldUnitFxStateController unitFxStateController = UnitFxStateController;
            // The cast to object makes this a plain reference check rather than any overloaded ==
            // on the type.
            if ((object)unitFxStateController != null)
            {
                UnitEnemyAbilityAnimsData optionalAbilityAnims = unitFxStateController.OptionalEnemyAbilityAnims;
                AnimationClip                  startClip, loop, endClip;
                if( (object)optionalAbilityAnims != null &&
                    optionalAbilityAnims.TryGetAbilityAnimation(
                        animationTypeTag,
                        out startClip,
                        out loop,
                        out endClip ) )
                {
                    // Only the start clip is searched for the event, so events on the loop or end
                    // clip are not looked at.
                    wasFound = startClip.TryGetAnimationEventTime( animEventName, out value );
                }
            }

            return wasFound;
        }

        public override bool TryGetAbilityAnimationDuration( AbilityAnimationTypeTag animationTypeTag, out float value )
        {
            bool wasFound = false;
            value = 0f;
            
            WorldUnitFxStateController unitFxStateController = UnitFxStateController;
            if ((object)unitFxStateController != null)
            {
                UnitEnemyAbilityAnimsData optionalAbilityAnims = unitFxStateController.OptionalEnemyAbilityAnims;
                AnimationClip                  startClip, loop, endClip;
                if( (object)optionalAbilityAnims != null && 
                    optionalAbilityAnims.TryGetAbilityAnimation(
                        animationTypeTag,
                        out startClip,
                        out loop,
                        out endClip ) )
                {
                    // Counts the start clip, one pass of the loop and the end clip, with a missing
                    // loop or end counting as 0. Clips of 0.5, 1.0 and 0.25 seconds give 1.75.
                    value = startClip.length + ( loop != null ? loop.length : 0f ) + ( endClip != null ? endClip.length : 0f );
                    wasFound = true;
                }
            }

            return wasFound;
        }

        public override bool TryGetAbilityMainAnimationDuration( AbilityAnimationTypeTag animationTypeTag, out float value )
        {
            bool wasFound = false;
            value = 0f;
            
            WorldUnitFxStateController unitFxStateController = UnitFxStateController;
            if ((object)unitFxStateController != null)
            {
                UnitEnemyAbilityAnimsData optionalAbilityAnims = unitFxStateController.OptionalEnemyAbilityAnims;
                AnimationClip                  startClip, loop, endClip;
                if( (object)optionalAbilityAnims != null && 
                    optionalAbilityAnims.TryGetAbilityAnimation(
                        animationTypeTag,
                        out startClip,
                        out loop,
                        out endClip ) )
                {
                    // Only the start clip's length, unlike the full total computed above.
                    value = startClip.length;
                    wasFound = true;
                }
            }

            return wasFound;
        }
    }
}
