/*
 * Drives a remote player's unit by replaying server-sent movement frames a little behind the
 * latest simulation frame. AddMovementFrame appends consecutively numbered real frames to a pooled
 * circular buffer, or fills in a predicted frame that is already buffered. Each LateUpdate first
 * blends predicted frames toward any real data that has since arrived, then advances a playback
 * cursor (frameCur plus pctToNextFrame) through the buffer and interpolates the position between
 * two frames. When the buffer runs out, a predicted frame is made from the last direction and
 * running speed and checked against navigation. Playback time is stretched or shrunk to keep the
 * cursor about three segments behind simFrameSet, and ResetMovement drops everything so playback
 * waits again for enough frames.
 */
using System;
using System.Diagnostics;
using FixedPointy;
using UnityEngine;
using LansaLix.Ares;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.SharedSOs;
using LansaLix.ReplaySystem;

namespace LansaLix
{
    /// <summary>
    /// Movement comes only from buffered frames; the base setters that would move or rotate the
    /// unit are overridden to do nothing or to restart playback.
    /// </summary>
    public sealed class WorldRemotePlayerUnitController : WorldPlayerUnitController, IDataViewerUnitRemotePlayer
    {
        public override string DebugNetworkType => "REMOTE";

        /// <summary>
        /// Switching the mode in either direction flushes the frame buffer, so playback must
        /// re-initialize from at least five new frames; setting the same value again is ignored and
        /// keeps the buffer.
        /// </summary>
        public override bool CutsceneMode
        {
            get => cutsceneMode;
            set
            {
                if (cutsceneMode == value) {
                    return;
                }
                cutsceneMode = value;
                
                ResetMovement();
            }
        }

        /// <summary>
        /// Movement for one simulation frame, taken from the generic pool; whoever pops it from the
        /// buffer must call Release to return it.
        /// </summary>
        public sealed class FrameMovement : IGenericPoolObjectMaxExpectedSize, IGenericPoolObjectErrorWhenOverMaxExpected
        {
            public int frame;
            
            // Server-sourced movement data.  Every Nth frame.
            public bool hasReal;
            public Vector2 posReal;
            public Fix rotReal;
            public bool isMovingReal;
            
            // Predicted movement data (derived from server-sourced movement data).  Still keep following previous movement path between server frames.
            public bool hasPredicted;
            public Vector2 posPred;
            public Fix rotPred;
            public bool isMovingPred;
            public float pctPredTowardsReal; // Once it fully gets towards reral, the prediction start towards real again.  Keeps retargeting the real until it hits it.
            
            /// <summary>
            /// With hasPredicted false, IsAtReal is true, so GetPos, GetRotation and IsMoving read
            /// the real fields directly.
            /// </summary>
            public static FrameMovement CreateReal(int setFrame, FixVec2 setPosReal, Fix setRotReal, bool setIsMovingReal)
            {
                FrameMovement frameMovement = GenericPools.Get<FrameMovement>();
                frameMovement.frame = setFrame;
                frameMovement.hasReal = true;
                frameMovement.posReal = setPosReal.ToFloat2();
                frameMovement.rotReal = setRotReal;
                frameMovement.isMovingReal = setIsMovingReal;
                frameMovement.hasPredicted = false;

                return frameMovement;
            }
            
            /// <summary>
            /// The blend starts at 0 so that if SetReal later adds server data, GetPos starts from
            /// the predicted position and moves toward the real one.
            /// </summary>
            public static FrameMovement CreatePredicted(int setFrame, Vector2 setPosPred, Fix setRotPred, bool setIsMovingPred)
            {
                FrameMovement frameMovement = GenericPools.Get<FrameMovement>();
                frameMovement.frame = setFrame;
                frameMovement.hasReal = false;
                frameMovement.hasPredicted = true;
                frameMovement.pctPredTowardsReal = 0;
                frameMovement.posPred = setPosPred;
                frameMovement.rotPred = setRotPred;
                frameMovement.isMovingPred = setIsMovingPred;

                return frameMovement;
            }

            void Clear()
            {
                frame = 0;
                hasReal = false;
                posReal = default;
                rotReal = default;
                isMovingReal = false;
                hasPredicted = false;
                posPred = default;
                rotPred = default;
                isMovingPred = false;
                pctPredTowardsReal = 0;
            }

            /// <summary>
            /// Fields are zeroed before the object goes back to the pool so a reused instance
            /// carries no old frame data.
            /// </summary>
            public void Release()
            {
                Clear();
                GenericPools.Release(this);
            }

            public int GetGenericPoolMaxExpectedSize()
            {
                return 1500;
            }

            /// <summary>
            /// Upgrades a predicted frame with late server data while keeping hasPredicted, so
            /// GetPos blends from posPred to posReal as MovePredictionsTowardsRealPath raises the
            /// percentage from 0 to 1.
            /// </summary>
            public void SetReal(FixVec2 setPosReal, Fix setRotReal, bool setIsMovingReal)
            {
                hasReal = true;
                posReal = setPosReal.ToFloat2();
                rotReal = setRotReal;
                isMovingReal = setIsMovingReal;
                pctPredTowardsReal = 0;
            }

            /// <summary>
            /// A purely predicted frame with no server data is never at real; a real-only frame
            /// always is.
            /// </summary>
            public bool IsAtReal()
            {
                return (!hasPredicted) || (hasReal && pctPredTowardsReal >= 1);
            }

            /// <summary>
            /// Example: posPred (0,0), posReal (4,0), percentage 0.25 gives (1,0); any percentage
            /// of 1 or more returns posReal through IsAtReal.
            /// </summary>
            public Vector2 GetPos()
            {
                if (IsAtReal()) {
                    Log.Assert(LogGroups.Gameplay, hasReal);
                    return posReal;
                }

                Log.Assert(LogGroups.Gameplay, hasPredicted);

                if (hasReal) {
                    return posPred + (posReal - posPred) * pctPredTowardsReal;
                }

                return posPred;
            }

            /// <summary>
            /// Rotation is not blended: it switches to the server value as soon as one exists.
            /// </summary>
            public Fix GetRotation()
            {
                return hasReal ? rotReal : rotPred;
            }

            /// <summary>
            /// The server moving flag only counts once the blend has finished; until then the
            /// predicted flag is used.
            /// </summary>
            public bool IsMoving()
            {
                return IsAtReal() ? isMovingReal : isMovingPred;
            }
        }

        /// <summary>
        /// These defaults are replaced by InitDataViewerUnitRemotePlayer.
        /// </summary>
        private float noncombatRunningSpeed = 9f;
        private float combatRunningSpeed = 9f;
        private bool isMoving;
        /// <summary>
        /// Latest simulation frame number supplied from outside; -1 until SetSimFrameSet is called,
        /// and compared with frameCur to pace playback.
        /// </summary>
        private int simFrameSet = -1;
        private float moveToExpectedSpeed = 0.1f; // units per second towards other players
        /// <summary>
        /// If a blending frame is still farther than this from its real position, it snaps to real
        /// instead of sliding.
        /// </summary>
        private float moveToExpectedTeleportDist = 6;
        /// <summary>
        /// A segment longer than this keeps the moving animation on even when the frame flag says
        /// stopped.
        /// </summary>
        private float moveToExpectedReachedDestDist = 0.1f;
        
        /// <summary>
        /// AddMovementFrame drops frames while false; playback sets it once the entity is usable
        /// and clears it when the entity is missing or suspended.
        /// </summary>
        private bool readyToReceiveFrames;
        /// <summary>
        /// False after every ResetMovement; playback then waits until at least five frames are
        /// buffered.
        /// </summary>
        private bool remotePlayerInitialized;
        /// <summary>
        /// Frame number, not buffer index, of the current segment start; -1 after a reset.
        /// pctToNextFrame is the 0 to 1 progress toward the next frame.
        /// </summary>
        private int frameCur;
        private float pctToNextFrame;
        /// <summary>
        /// Holds strictly consecutive frame numbers, so a frame's index is its number minus the
        /// front frame's number; FindFrameIndex depends on this.
        /// </summary>
        private readonly ResizeableCircularBuffer<FrameMovement> frames = new ResizeableCircularBuffer<FrameMovement>(8);
        /// <summary>
        /// Target number of whole segments between the playback cursor and simFrameSet.
        /// </summary>
        private const int numFrameSegsBufferIdeal = 3;
        
        /// <summary>
        /// After the first detected numbering problem, later validity checks return at once.
        /// </summary>
        private bool hasCheckFramesValidityError;
        
        /// <summary>
        /// Stays null until InitDataViewerUnitRemotePlayer; initialization waits while it is null.
        /// </summary>
        private LansaLix.Ares.WorldClient.IReadonly worldClientRo;
        
        private bool cutsceneMode = false;

        /// <summary>
        /// Returns the pooled frames before the base controller is torn down.
        /// </summary>
        public override void DeinitializeController()
        {
            ResetMovement();
            
            base.DeinitializeController();
        }
        
        /// <summary>
        /// Copies speeds and the catch-up thresholds from fixed-point game data into floats used
        /// every frame.
        /// </summary>
        public void InitDataViewerUnitRemotePlayer(GlobalGameData globalGameData, LansaLix.Ares.WorldClient.IReadonly setWorldClientRo)
        {
            ClientOnlyPropertiesData clientOnlyPropertiesData = globalGameData.GetClientOnlyPropertiesData();
            noncombatRunningSpeed = (float) globalGameData.GetPlayerNonCombatSpeed();
            combatRunningSpeed = (float) globalGameData.GetPlayerCombatSpeed();
            moveToExpectedSpeed = (float) clientOnlyPropertiesData.MoveToExpectedSpeed;
            moveToExpectedTeleportDist = (float) clientOnlyPropertiesData.MoveToExpectedTeleportDist;
            moveToExpectedReachedDestDist = (float) clientOnlyPropertiesData.MoveToExpectedReachedDestDist;
            worldClientRo = setWorldClientRo;
        }

        /// <summary>
        /// Outside cutscenes this snaps without interpolation and drops the buffer so playback
        /// restarts from new server frames instead of pulling the unit back along the old path.
        /// </summary>
        public override void SetEntityWorldPosition(FixVec2 setWorldPosition, bool allowInterpolation = false)
        {
            if (CutsceneMode)
            {
                return;
            }
            
            base.SetEntityWorldPosition(setWorldPosition, false);
            ResetMovement();
        }
        
        public override void SetUnitWorldPositionWithMoveAnimation(FixVec2 setWorldPosition)
        {
            // Do not move, this is handled by logic that moves the character based on simulation results
        }
        
        public override void SetEntityRotation(Fix rotation, bool allowInterpolation = false)
        {
            // Rotation data is communicated via frame data from the server so no need to set it here
        }
        
        /// <summary>
        /// Scale is left untouched during cutscenes.
        /// </summary>
        public override void SetEntityScale(FixVec3 scale)
        {
            if (CutsceneMode)
            {
                return;
            }
            
            base.SetEntityScale(scale);
        }
        
        public int GetSimFrameSet()
        {
            return simFrameSet;
        }

        public void SetSimFrameSet(int simFrameSet)
        {
            this.simFrameSet = simFrameSet;
        }

        public bool IsMoving()
        {
            return isMoving;
        }

        /// <summary>
        /// Animation speed is 1 while moving and 0 otherwise; skipped when the unit content has
        /// been destroyed.
        /// </summary>
        void SetIsMovingInternal(bool isMoving)
        {
            this.isMoving = isMoving;
            if (!unitContent.IsNullOrDestroyed()) {
                unitContent.SetUnitMovementAnimationSpeed(isMoving ? 1.0f : 0);
            }
        }

        /// <summary>
        /// Keeps the buffer consecutive. Example with frames 10..14 buffered: frame 16 is dropped,
        /// 15 is appended, 9 is ignored as already pruned, and 12 turns predicted frame 12 into
        /// real data.
        /// </summary>
        public void AddMovementFrame(int frame, FixVec2 worldPos, Fix worldRot, bool isMoving)
        {
            if (!readyToReceiveFrames)
            {
                return;
            }
            
            // An inactive object gets no LateUpdate, so buffered frames would go stale; playback
            // restarts from a fresh point instead.
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                // This can happen in theory, let's just start up remote motion from a fresh point if that's the case.
                ResetMovement();
                return;
            }

            if (frames.IsEmpty)
            {
                frames.PushBack(FrameMovement.CreateReal(frame, worldPos, worldRot, isMoving));
                return;
            }

            FrameMovement frameMovementBack = frames.PeekBack();
            // Accepting a gap would break the index arithmetic in FindFrameIndex.
            if (frame > frameMovementBack.frame + 1)
            {
                return;
            }

            if (frame == frameMovementBack.frame + 1)
            {
                frames.PushBack(FrameMovement.CreateReal(frame, worldPos, worldRot, isMoving));
                return;
            }

            FrameMovement frameMovementFront = frames.PeekFront();
            // Frames older than the front have been pruned; the front is expected to be a
            // prediction that overtook the server.
            if (frame < frameMovementFront.frame)
            {
                Log.Assert(LogGroups.Gameplay, frameMovementFront.hasPredicted);
                Log.Assert(LogGroups.Gameplay, frameMovementFront.hasReal == false);
                return;
            }

            // Any frame in range was made by AddPredictedFrame, since real frames only arrive in
            // order.
            FrameMovement frameMovement = FindFrame(frame, true);
            if (frameMovement != null) {
                Log.Assert(LogGroups.Gameplay, frameMovement.hasReal == false);
                Log.Assert(LogGroups.Gameplay, frameMovement.hasPredicted);
                frameMovement.SetReal(worldPos, worldRot, isMoving);
            }
        }

        /// <summary>
        /// Constant-time lookup from frame number: front 10 and frame 13 give index 3. Out of range
        /// returns -1 and asserts if the caller expected a hit.
        /// </summary>
        private int FindFrameIndex(int frame, bool expectToFind = false)
        {
            if (!frames.IsEmpty)
            {
                int removeIndex = frame - frames.PeekFront().frame;
                if (removeIndex >= 0 && removeIndex < frames.Count)
                {
                    Log.Assert(LogGroups.Gameplay, frames[removeIndex].frame == frame);
                    return removeIndex;
                }
            }
            
            Log.Assert(LogGroups.Gameplay, expectToFind == false);
            return -1;
        }

        /// <summary>
        /// Returns null when the frame is outside the buffer.
        /// </summary>
        private FrameMovement FindFrame(int frame, bool expectToFind = false)
        {
            int index = FindFrameIndex(frame, expectToFind);
            if (index < 0)
            {
                return null;
            }

            return frames[index];
        }
    
        /// <summary>
        /// Predictions are blended first so the interpolation sees this frame's positions; rotation
        /// runs after the path step, which assigns rotationWorldState.
        /// </summary>
        public void LateUpdate()
        {
            float dt = UnityTime.Time.deltaTime;
            MovePredictionsTowardsRealPath(dt);
            MoveRemotePlayerAlongPath(dt, worldClientRo);
            RotateTowardsWorldState(dt);
        }

        /// <summary>
        /// Each predicted frame that now has real data moves moveToExpectedSpeed times dt units
        /// closer. Example: gap 2, percentage 0.5, speed 0.1, dt 1 gives (1 + 0.1) / 2 = 0.55. A
        /// zero gap finishes at once.
        /// </summary>
        private void MovePredictionsTowardsRealPath(float dt)
        {
            bool didTeleport = false;
            int numFrames = frames.Count;
            for (int i = 0; i < numFrames; i++)
            {
                FrameMovement frameMovement = frames[i];
                if (frameMovement.IsAtReal() || frameMovement.hasReal == false)
                {
                    continue;
                }

                // Once one frame has snapped, every later blending frame snaps too in this pass
                // instead of being advanced.
                if (didTeleport)
                {
                    frameMovement.pctPredTowardsReal = 1;
                    continue;
                }
                
                Vector2 deltaPath = frameMovement.posReal - frameMovement.posPred;
                float lenDelta = deltaPath.magnitude;
                float lenDeltaTravelled = lenDelta * frameMovement.pctPredTowardsReal;
                float speedDeltaTargeting = moveToExpectedSpeed * dt;
                frameMovement.pctPredTowardsReal = lenDelta > 0 ? (lenDeltaTravelled + speedDeltaTargeting) / lenDelta : 1;

                Vector2 currentPos = frameMovement.GetPos();
                float deltaTemp = (frameMovement.posReal - currentPos).magnitude;
                if (deltaTemp > moveToExpectedTeleportDist)
                {
                    frameMovement.pctPredTowardsReal = 1;
                    didTeleport = true;
                }
            }
        }

        /// <summary>
        /// Leaves readyToReceiveFrames alone, so new frames keep being buffered for the next
        /// initialization.
        /// </summary>
        private void ResetMovement()
        {
            remotePlayerInitialized = false;
            
            ClearFrames();
            frameCur = -1;
            pctToNextFrame = 0;
        }

        private void MoveRemotePlayerAlongPath(float dt, LansaLix.Ares.WorldClient.IReadonly worldClientRo)
        {
            // If the entity is gone or suspended, playback stops and frame intake closes; the
            // readyToReceiveFrames check makes this run only once per stop.
            if (worldClientRo != null && EntityHandle.IsValid && (worldClientRo.GetWorldStateRo().GetUnitCombatDBRo().GetHasEntity(EntityHandle) == false || worldClientRo.GetWorldStateRo().GetUnitCombatDBRo().GetIsUnitSuspended(EntityHandle)))
            {
                if (readyToReceiveFrames) {
                    ResetMovement();
                    readyToReceiveFrames = false;
                    SetIsMovingInternal(false);
                }

                return;
            }
            
            // Opens frame intake, then waits for five frames and a world client; the oldest are
            // dropped so playback starts from the newest five.
            if (!remotePlayerInitialized)
            {
                readyToReceiveFrames = true;

                const int minFrameSize = 5;
                if (frames.Count < minFrameSize || worldClientRo == null)
                {
                    SetIsMovingInternal(false);
                    return;
                }

                while (frames.Count > minFrameSize)
                {
                    frames.PopFront().Release();
                }
                
                remotePlayerInitialized = true;
                frameCur = frames.PeekFront().frame;
                pctToNextFrame = 0;
            }

            PruneFrames();

            // Example: simFrameSet 20 and frameCur 14 give 20 - 14 - 1 - 3 = 2, so playback is
            // behind and is sped up; a negative value slows it down.
            int numFrameSegsBufferDiff = simFrameSet - frameCur - 1 - numFrameSegsBufferIdeal;
            float newDt = ModifyMovementDt(dt, numFrameSegsBufferDiff, out bool resetMovement);
            if (resetMovement)
            {
                ResetMovement();
                return;
            }
            
            // A cursor outside the buffer cannot be continued, so playback restarts.
            int frameStart = FindFrameIndex(frameCur, true);
            if (frameStart < 0)
            {
                ResetMovement();
                return;
            }
            float dtLeft = newDt;
            // Spends dtLeft across segments. Example with a 0.1 s frame step, percentage 0.5 and
            // dtLeft 0.08: 0.05 reaches the next frame, then 0.03 of the next 0.1 leaves the
            // percentage at 0.3.
            while (true)
            {
                // A predicted frame is appended whenever the cursor sits on the last buffered
                // frame, so frames[frameStart + 1] always exists below.
                if (frameStart + 1 >= frames.Count)
                {
                    // No next frame - synthesize a predicted one
                    var worldStateRo = worldClientRo.GetWorldStateRo();
                    WorldStateNavigation.IReadonly navigation = worldClientRo.GetNavigationRo();
                    UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
                    AddPredictedFrame(worldStateRo.GetWorldBoardDBRo(), unitCombatDbRo, navigation);
                    Log.Assert(LogGroups.Gameplay, frames.PeekBack().frame == frameCur + 1);
                }

                float actualFrameDt = SimUpdateRate.UpdateRate;
                float dtToNextFrame = UnityEngine.Mathf.Clamp(actualFrameDt * (1.0f - pctToNextFrame), 0.0f, actualFrameDt);
                if (dtLeft < dtToNextFrame)
                {
                    pctToNextFrame = 1.0f - (dtToNextFrame - dtLeft) / actualFrameDt;
                    break;
                }

                dtLeft -= dtToNextFrame;
                frameStart++;
                frameCur++;
                pctToNextFrame = 0;
            }
            
            FrameMovement frameMovementStart = frames[frameStart];
            FrameMovement frameMovementEnd = frames[frameStart + 1];
            Log.Assert(LogGroups.Gameplay, frameMovementStart.frame == frameCur);
            
            Vector2 startPos = frameMovementStart.GetPos();
            Vector2 endPos = frameMovementEnd.GetPos();
            Vector2 finalPos = startPos + (endPos - startPos) * pctToNextFrame;
            
            // Motion
            if (!CutsceneMode)
            {
                // Keeps the current height and maps the 2D position onto world x and z.
                transform.position = new Vector3(finalPos.x, transform.position.y, finalPos.y);
            }
            
            rotationWorldState = frameMovementStart.GetRotation();
            // A segment longer than the reached distance keeps the run animation on even if the
            // frame says stopped.
            bool shouldAlwaysBeMoving = (endPos - startPos).magnitude > moveToExpectedReachedDestDist;
            SetIsMovingInternal(frameMovementStart.IsMoving() || shouldAlwaysBeMoving);
        }

        /// <summary>
        /// Scales dt by up to 1.2 when behind and down to 0.8 when ahead, reaching the limit over
        /// 2.1 segments; zero leaves dt unchanged. Example: one segment behind with percentage 0.5
        /// gives 1.5 / 2.1 and a scalar of about 1.143.
        /// </summary>
        private float ModifyMovementDt(float dt, int numFrameSegsBufferDiff, out bool resetMovement)
        {
            float dtAfterModification = dt;
            resetMovement = false;

            if (numFrameSegsBufferDiff > 0)
            {
                // Remote player is too far behind.  Speed him up to catch back with the server.
                int maxFrameSegsBufferDiffBeforeReset = (int) Math.Floor(4 * 5f);
                // More than 20 segments away from target is treated as lost and restarts playback
                // instead of catching up.
                if (numFrameSegsBufferDiff > maxFrameSegsBufferDiffBeforeReset)
                {
                    resetMovement = true;
                    return dtAfterModification;
                }

                float numFramesSegsBufferCurrent = numFrameSegsBufferDiff + (1.0f - pctToNextFrame);
                const float increaseScaleOverNumFrames = 2.1f;
                float dtScalar = UnityEngine.Mathf.Lerp(1.0f, 1.2f, numFramesSegsBufferCurrent / increaseScaleOverNumFrames);
                dtAfterModification = dt * dtScalar;
                dtAfterModification = Math.Min(dtAfterModification, dt * 1.2f);
            }
            else if (numFrameSegsBufferDiff < 0)
            {
                // Remote player is too far ahead.  Slow him down to let the server catch up.
                int maxFrameSegsBufferDiffBeforeReset = (int) Math.Floor(4 * 5f);
                if (-numFrameSegsBufferDiff > maxFrameSegsBufferDiffBeforeReset)
                {
                    resetMovement = true;
                    return dtAfterModification;
                }

                // Example: one segment ahead with percentage 0.5 gives 1.5 / 2.1 and a scalar of
                // about 0.857.
                float numFramesSegsBufferCurrent = -numFrameSegsBufferDiff + pctToNextFrame;
                const float decreaseScaleOverNumFrames = 2.1f;
                float dtScalar = UnityEngine.Mathf.Lerp(1.0f, 0.8f, numFramesSegsBufferCurrent / decreaseScaleOverNumFrames);
                dtAfterModification = dt * dtScalar;
                dtAfterModification = Math.Max(dtAfterModification, dt * 0.8f);
            }
            
            return dtAfterModification;
        }

        /// <summary>
        /// A stopped frame is copied forward. Otherwise the direction comes from the last two
        /// positions, or from the current rotation with only one frame; the step is the combat or
        /// non-combat speed times one frame step, corrected by the navigation test. Two equal
        /// positions give a zero direction, so the unit stays put.
        /// </summary>
        private void AddPredictedFrame(LansaLix.Ares.WorldBoardDB.IReadonly worldBoardDB, UnitCombatDB.IReadonly unitCombatDbRo, WorldStateNavigation.IReadonly navigation)
        {
            Log.Assert(LogGroups.Gameplay, frames.IsEmpty == false);
            FrameMovement frameMovementBack = frames.PeekBack();
            if (frameMovementBack.IsMoving() == false)
            {
                frames.PushBack(FrameMovement.CreatePredicted(frameMovementBack.frame + 1, frameMovementBack.GetPos(), frameMovementBack.GetRotation(), false));
                return;
            }

            // Predict next position
            Vector2 dir;
            if (frames.Count >= 2)
            {
                dir = (frames[frames.Count - 1].GetPos() - frames[frames.Count - 2].GetPos()).normalized;
            }
            else
            {
                dir = new Vector2(UnityEngine.Mathf.Sin(rotationWorldState.ToFloat()), UnityEngine.Mathf.Cos(rotationWorldState.ToFloat()));
            }

            Fix runningSpeed = noncombatRunningSpeed.ToFix();
            // A valid combat zone handle switches to combat speed.
            if (unitCombatDbRo.GetCombatZoneEntityHandle(EntityHandle).IsValid) {
                runningSpeed = combatRunningSpeed.ToFix();
            }
            
            Fix unitsPerExpectedFrame = runningSpeed * SimUpdateRate.UpdateRateFixed;
            FixVec2 dirFix = dir.ToFixVec2();
            FixVec2 curPos = frames[frames.Count - 1].GetPos().ToFixVec2();
            FixVec2 nextPos = curPos + dirFix * unitsPerExpectedFrame;
            WorldEngineHelper.TestMoveEntityPosition(EntityHandle, curPos, nextPos, SimUpdateRate.UpdateRateFixed, navigation, worldBoardDB, out var movePosTest);

            frames.PushBack(FrameMovement.CreatePredicted(frameMovementBack.frame + 1, movePosTest.ToVector2(), frameMovementBack.GetRotation(), true));
        }

        /// <summary>
        /// Each frame goes back to the pool as it leaves the buffer.
        /// </summary>
        private void ClearFrames()
        {
            while (frames.Count > 0)
            {
                frames.PopFront().Release();
            }
        }
        
        /// <summary>
        /// Drops frames before the cursor but keeps two of them. Example: front 10 and frameCur 15
        /// pop three, leaving 13, 14, 15 and later; a cursor past the back leaves the last two
        /// frames.
        /// </summary>
        private void PruneFrames()
        {
            if (frames.IsEmpty)
            {
                return;
            }
            
            int framePlayerFront = frames.PeekFront().frame;
            if (frameCur < framePlayerFront)
            {
                return;
            }
            
            int frameRemoveIndex = FindFrameIndex(frameCur);
            int numToPop = frameRemoveIndex >= 0 ? frameRemoveIndex : frames.Count;

            numToPop -= 2;
            for (int count = 0; count < numToPop; count++)
            {
                frames.PopFront().Release();
            }
        }

        /// <summary>
        /// Compiled and called only when LANSALIX_DEVELOPMENT is defined; checks the consecutive
        /// numbering that FindFrameIndex relies on.
        /// </summary>
        [Conditional("LANSALIX_DEVELOPMENT")]
        private void CheckFramesValidity()
        {
            if (hasCheckFramesValidityError)
            {
                return;
            }

            if (!frames.IsEmpty)
            {
                int framePlayer = frames[0].frame;
                for (int i = 1; i < frames.Count; i++)
                {
                    if (framePlayer + i != frames[i].frame)
                    {
                        Log.Error(LogGroups.Gameplay, $"Remote player movement: Frame buffer has non-sequential frames.  Expected: {framePlayer + 1}, Actual: frames[{i}].frame {frames[i].frame}");
                        hasCheckFramesValidityError = true;
                    }
                }
            }
        }
    }
}
