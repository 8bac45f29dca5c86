/*
 * Runs the client side of a predicted, frame-numbered world simulation. Update turns elapsed wall
 * time into fixed simulation frames. Time is sped up, slowed down or jumped ahead depending on how
 * many command frames the server reports having buffered. Each new frame runs on the predicted
 * world state, is kept as a PredictedCommandFrame and is added to the outgoing command buffer, and
 * a CommandFramePackage is queued for the network layer to fetch. ProcessWorldStateFramePackage
 * applies the server's frames in strict order to the authoritative state, checks each against the
 * server's verify hash, and moves confirmed predicted frames into a second buffer.
 * RecomputePredictedWorldState then rebuilds the prediction from the authoritative state. The
 * calls go in this order: Setup, then SetInitialWorldSync and SetLocalEntityHandle, then Update;
 * Update does nothing until a valid local entity is set.
 */
using System;
using System.Collections.Generic;
using LansaLix.Logging;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using CircularBuffer;
using LansaLix.ReplaySystem.SystemTime;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    // this class implements the client-side entity management, part of the overall 
    // entity-management to be implemented on both the client & the server.
    public class WorldClient : WorldClient.IReadonly
    {
        /// <summary>
        /// Read-only view that WorldClient implements itself. Code holding only this interface can
        /// read world states, buffer statistics and RTT figures, but gets none of the members that
        /// advance or reset the simulation.
        /// </summary>
        public interface IReadonly
        {
            WorldState.IReadonly GetPredictedWorldStateRo();
            PreviousPredictedWorldState.IReadonly GetPreviousPredictedWorldStateRo();
            WorldState.IReadonly GetWorldStateRo();

            int GetMostRecentClientCommandFrameAckByServer();
            int GetMostRecentServerWorldStateFrameAckByClient();
            int GetTargetCommandFrameBufferSize();

            int GetClientCommandFrameBufferSize();
            int GetClientCommandFrameBufferSizeMax();
            int GetClientFullCommandFrameBufferSize();

            int GetClientNumPredictedFrames();
            int GetClientNumPredictedFramesMax();

            int GetServerCommandFrameBufferSize();
            void GetCommandFrameBufferStats(out int bufferTooSmall, out int bufferTooLarge, out int bufferMatched);
            float GetMostRecentTimeDilation();

            long GetMostRecentRTT();
            float GetEstimatedRTT();
            int GetEstimatedNumFramesNeeded();
            bool IsBehindLoadingScreen();

            bool IsInDesync();

            WorldStateNavigation.IReadonly GetNavigationRo();

            void DebugPhysicsGizmoDraw(EntityHandle entHandle);
            bool DebugPhysicsGetCollisionData(EntityHandle entHandle, out CollisionData collisionData);
            bool DebugPhysicsGetSelectionCollisionData(EntityHandle entHandle, out SelectionShapeOverride collisionData);
            WorldEngine.IReadonly GetWorldEngineRo();
        }

        /// <summary>
        /// Highest client command frame the server has acknowledged. ProcessWorldStateFramePackage
        /// rejects packages carrying a lower value, so it never decreases between Setup calls. Zero
        /// means no acknowledgement yet.
        /// </summary>
        private int mostRecentClientCommandFrameAckByServer;
        /// <summary>
        /// Last server world state frame applied to mostRecentProcessedServerWorldState. The next
        /// frame accepted from the server must be exactly this value plus one.
        /// </summary>
        private int mostRecentServerWorldStateFrameAckByClient;

        /// <summary>
        /// Input this client predicted for the last applied server frame, or
        /// InputStateAtFrame.Invalid when that frame was no longer among the predicted frames.
        /// </summary>
        private InputStateAtFrame mostRecentInputStateAckByClient;
        private WorldStateFrame mostRecentWorldStateFrameAckByClient;

        /// <summary>
        /// Number of command frames still waiting in commandFramesToSendToServer, measured after
        /// pruning each time a package is queued.
        /// </summary>
        private int clientCommandFrameBufferSize;
        /// <summary>
        /// Server-reported size of its command frame buffer for this client.
        /// UpdateTimeSinceLastUpdate compares it to targetCommandFrameBufferSize to pick speed-up,
        /// slow-down or no dilation.
        /// </summary>
        private int serverCommandFrameBufferSize;
        /// <summary>
        /// This and the next two counters split all calls of UpdateTimeSinceLastUpdate by which
        /// branch they took; exactly one of the three is incremented per call.
        /// </summary>
        private int bufferTooSmall;
        private int bufferTooLarge;
        private int bufferMatched;
        /// <summary>
        /// High-water mark of clientCommandFrameBufferSize; Setup does not reset it.
        /// </summary>
        private int clientCommandFrameBufferSizeMax;

        /// <summary>
        /// High-water mark of GetClientNumPredictedFrames, updated after every frame Update
        /// creates; Setup does not reset it.
        /// </summary>
        private int clientNumPredictedFramesMax;

        /// <summary>
        /// Invalid until SetLocalEntityHandle. It gates Update, and it is the owner passed when
        /// predicted frames are processed and when buffered world commands are attached.
        /// </summary>
        private EntityHandle localEntHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Placeholder engine; Setup replaces it with one built from the given offline type and
        /// analytics identity.
        /// </summary>
        private WorldEngine worldEngine = new WorldEngine(OfflineType.None, new AnalyticsIdentity(), false);
        /// <summary>
        /// Changes from every server frame applied since the last GetMostRecentWorldStateChanges
        /// call, which copies them out and clears them.
        /// </summary>
        private WorldStateChanges serverWorldStateChanges = new WorldStateChanges();
        /// <summary>
        /// Authoritative state, advanced only by server frames in ProcessWorldStateFramePackage
        /// (and by CauseDesync). RecomputePredictedWorldState starts from a copy of it.
        /// </summary>
        private WorldState mostRecentProcessedServerWorldState = new WorldState();

        /// <summary>
        /// When false, frames are still created and sent, but neither Update nor
        /// RecomputePredictedWorldState runs them on predictedWorldState.
        /// </summary>
        private bool predictionEnabled = true;

        /// <summary>
        /// Clock for the send timestamps in clientLatencyTrackingBuffer; RTT is this clock's
        /// current milliseconds minus the stored send time.
        /// </summary>
        private Stopwatch clientLatencyStopwatch = new Stopwatch();

        /// <summary>
        /// Id stamped on each queued package and incremented afterwards; as a ushort it wraps from
        /// 65535 back to 0.
        /// </summary>
        private ushort clientLatencyTrackingId = 0;
        /// <summary>
        /// Latency id last received from the server; it is echoed back on every outgoing package.
        /// </summary>
        private ushort mostRecentServerLatencyTrackingId = 0;

        private const int NumLatencyTrackingTimes = 200;

        /// <summary>
        /// Pairs a package's latency id with the clientLatencyStopwatch milliseconds at which the
        /// package was queued.
        /// </summary>
        private struct ClientLatencyTrackingTime
        {
            public ushort clientLatencyTrackingId;
            public long timeSent;
        }
        /// <summary>
        /// Holds up to 200 send records. If the server echoes an id that is not in the buffer, no
        /// RTT sample is taken.
        /// </summary>
        private CircularBuffer<ClientLatencyTrackingTime> clientLatencyTrackingBuffer = new CircularBuffer<ClientLatencyTrackingTime>(NumLatencyTrackingTimes);
        /// <summary>
        /// Running average of measured RTTs in milliseconds. While it is empty, GetEstimatedRTT
        /// uses a fixed fallback instead.
        /// </summary>
        private RunningAverage estimatedRTT { get; } = new(40, setRangeMin: 0f, setRangeMax: 3000f);
        /// <summary>
        /// RTT in milliseconds supplied through SetUdpClientEstimatedRtt; used only in
        /// GetEstimatedRTT's fallback while no measurements exist.
        /// </summary>
        private float udpClientEstimatedRtt = 30;

        /// <summary>
        /// Latest single RTT sample in milliseconds; it is not updated while behind a loading
        /// screen.
        /// </summary>
        private long mostRecentRTT = 0;

        // The engine has done at least 1 update and WorldClient has differeing sim time
        private bool hasUpdated = false;
        /// <summary>
        /// Accumulated dilated seconds not yet consumed by simulation frames. Update subtracts one
        /// fixed frame interval per time-driven frame.
        /// </summary>
        private float timeSinceLastUpdate = 0;
        /// <summary>
        /// Ratio of dilated to undilated delta from the last dilation branch. It is 1 when the
        /// buffer matched, 0 after Setup, and unchanged on a jump.
        /// </summary>
        private float mostRecentTimeDilationPct = 0;
        /// <summary>
        /// Number of command frames the server's buffer is steered towards by time dilation and
        /// jumps.
        /// </summary>
        private readonly int targetCommandFrameBufferSize = 4;
        /// <summary>
        /// Number of the newest frame created by this client. While frames are predicted, it equals
        /// the back of predictedCommandFrames.
        /// </summary>
        private int currentSimFrame = 0;
        /// <summary>
        /// Copied from the initial sync; only reported through GetIsResumingRun.
        /// </summary>
        private bool isResumingRun = false;
        /// <summary>
        /// Frames still to be created immediately, regardless of accumulated time. Set by the jump
        /// branch of UpdateTimeSinceLastUpdate and decremented by Update.
        /// </summary>
        private int numFramesToJumpAhead;
        /// <summary>
        /// Multiplier on measured wall time; 2 makes each call count twice the elapsed seconds.
        /// </summary>
        private float simSpeedModifier = 1;
        /// <summary>
        /// While true, RTT samples are discarded and the too-much-time warning is suppressed.
        /// </summary>
        private bool isBehindLoadingScreen = false;

        /// <summary>
        /// Measures wall time between calls of UpdateTimeSinceLastUpdate; it is restarted on every
        /// call.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Previous estimated frame difference, kept so the behind/not-behind messages are logged
        /// only when its sign changes.
        /// </summary>
        private int warningMessageLastEstimatedCommandFrameDiff = 0;
        /// <summary>
        /// Upper limit on non-missing frames waiting for acknowledgement. At the limit, Update
        /// creates missing frames instead of frames carrying input.
        /// </summary>
        private const int MaxNumFullFramesSent = 100;
        /// <summary>
        /// Number of non-missing frames in commandFramesToSendToServer. It rises in
        /// AddCommandFrameToSendToServer and falls in PruneCommandFramesToSendToServer.
        /// </summary>
        private int numFullFramesToSendToServer = 0;


        // Predicted Stuff
        private ResizeableCircularBuffer<PredictedCommandFrame> predictedCommandFrames = new ResizeableCircularBuffer<PredictedCommandFrame>();
        /// <summary>
        /// Predicted state: the authoritative state with all unconfirmed predicted frames applied.
        /// </summary>
        private WorldState predictedWorldState = new WorldState();
        /// <summary>
        /// Snapshot of the predicted state taken before the newest predicted frame was applied.
        /// </summary>
        private PreviousPredictedWorldState previousPredictedWorldState = new PreviousPredictedWorldState();
        /// <summary>
        /// Predicted frames already confirmed, each carrying the server frame and changes applied
        /// with it. Consecutive by frame number, and cleared by PruneClientFrameWorldStateChanges.
        /// </summary>
        private ResizeableCircularBuffer<PredictedCommandFrame> predictedCommandFramesReceviedFromServer = new ResizeableCircularBuffer<PredictedCommandFrame>();
        /// <summary>
        /// Outgoing command frames not yet acknowledged, in consecutive frame order; gaps are
        /// filled with missing frames.
        /// </summary>
        private ResizeableCircularBuffer<CommandFrame> commandFramesToSendToServer = new ResizeableCircularBuffer<CommandFrame>();
        /// <summary>
        /// World commands waiting for the next frame that carries input. Jump frames and capped
        /// frames leave them here.
        /// </summary>
        private List<WorldCommand> bufferedWorldCommands = new List<WorldCommand>();

        /// <summary>
        /// One package is queued per created frame. GetQueuedCommandFramePackage drains them,
        /// skipping packages contained in their successor.
        /// </summary>
        private Queue<CommandFramePackage> queuedCommandFramePackages = new Queue<CommandFramePackage>();
        private Queue<IFlatBufferMessageData> queuedMessagesToServer = new Queue<IFlatBufferMessageData>();
        
        /// <summary>
        /// First recorded desync. Non-null means IsInDesync is true and further mismatches are
        /// ignored.
        /// </summary>
        private ClientMessageDesync lastDesyncData = null;


        /// <summary>
        /// Created on the first Setup and reused by later Setup calls; each new engine is bound to
        /// the same instance.
        /// </summary>
        private WorldStateNavigation navigation;

        public void Setup(ServerConfig.ServerType serverType, OfflineType offlineType, AnalyticsIdentity.IReadonly analyticsIdentity, AssetLibrary setAssetLibrary)
        {
            // Rebuilds the engine and resets frame numbers, buffers, timers and latency tracking.
            // The high-water marks, udpClientEstimatedRtt, isResumingRun, isBehindLoadingScreen,
            // predictionEnabled and lastDesyncData are left as they were.
            Log.Info(LogGroups.Networking, "WorldClient::Setup() called");

            worldEngine = new WorldEngine(offlineType, analyticsIdentity);
            worldEngine.BindAssetLibrary(setAssetLibrary);
            worldEngine.CommandFrameFixedUpdateRate = SimUpdateRate.UpdateRateFixed;

            navigation = navigation ?? WorldStateNavigation.CreateClientInstance();
            worldEngine.BindNavigation(navigation);

            localEntHandle = EntityHandle.InvalidEntity;
            serverWorldStateChanges = new WorldStateChanges();
            mostRecentProcessedServerWorldState = new WorldState();

            mostRecentClientCommandFrameAckByServer = 0;
            mostRecentServerWorldStateFrameAckByClient = 0;

            mostRecentInputStateAckByClient = InputStateAtFrame.Invalid;
            mostRecentWorldStateFrameAckByClient = null;

            clientCommandFrameBufferSize = 0;
            serverCommandFrameBufferSize = 0;
            bufferTooSmall = 0;
            bufferTooLarge = 0;
            bufferMatched = 0;

            clientLatencyTrackingId = 0;
            mostRecentServerLatencyTrackingId = 0;
            clientLatencyStopwatch = new Stopwatch();
            // Restarted here so that every send timestamp and RTT sample is measured on the same
            // fresh clock.
            clientLatencyStopwatch.Start();
            clientLatencyTrackingBuffer = new CircularBuffer<ClientLatencyTrackingTime>(NumLatencyTrackingTimes);

            mostRecentRTT = 0;
            estimatedRTT.Clear();

            hasUpdated = false;
            timeSinceLastUpdate = 0;
            mostRecentTimeDilationPct = 0;
            currentSimFrame = 0;
            simSpeedModifier = 1f;
            stopwatch = new Stopwatch();
            // Started here, so the first UpdateTimeSinceLastUpdate call measures all time since
            // Setup. If that exceeds 5 seconds, the accumulator is discarded.
            stopwatch.Start();
            numFramesToJumpAhead = 0;
            warningMessageLastEstimatedCommandFrameDiff = 0;

            predictedCommandFrames.Clear();
            predictedWorldState = new WorldState();
            previousPredictedWorldState = new PreviousPredictedWorldState();
            predictedCommandFramesReceviedFromServer.Clear();

            commandFramesToSendToServer.Clear();
            numFullFramesToSendToServer = 0;
            bufferedWorldCommands = new List<WorldCommand>();

            queuedCommandFramePackages = new Queue<CommandFramePackage>();
            queuedMessagesToServer = new Queue<IFlatBufferMessageData>();
        }

        public void SetLocalEntityHandle(EntityHandle setLocalEntHandle)
        {
            localEntHandle = setLocalEntHandle;
        }

        public void SetInitialWorldSync(InitialWorldSync setInitialWorldSync)
        {
            // Seeds the authoritative state and both frame counters from the sync. A sync at frame
            // 120 makes 121 the next accepted server frame and the first frame Update creates. A
            // null world state leaves the fresh state from Setup in place.
            setInitialWorldSync.GetWorldState()?.CopyTo(mostRecentProcessedServerWorldState, WorldState.CopyOptions.None);
            mostRecentServerWorldStateFrameAckByClient = setInitialWorldSync.GetFrame();
            currentSimFrame = setInitialWorldSync.GetFrame();
            isResumingRun = setInitialWorldSync.GetIsResuming();

            // The sync must arrive before Update creates any frame; otherwise the frame numbers
            // seeded above would not match the predicted frames.
            Log.Assert(LogGroups.Networking, predictedCommandFrames.IsEmpty);
            Log.Assert(LogGroups.Networking, clientCommandFrameBufferSize == 0);
        }

        public void SetSimSpeedModifier(float setSimSpeedModifier)
        {
            simSpeedModifier = setSimSpeedModifier;
        }

        public void BufferWorldCommand(WorldCommand addWorldCommand)
        {
            // The command goes into the next input-carrying frame built by Update, together with
            // any others buffered before it.
            bufferedWorldCommands.Add(addWorldCommand);
        }

        public float GetProgressToNextFrame()
        {
            // Fraction of a frame interval accumulated towards the next frame. With a 0.05 s
            // interval and 0.02 s accumulated, it returns 0.4.
            return timeSinceLastUpdate / CommonLimits.SimUpdateRateFixed;
        }
        
        private void UpdateTimeSinceLastUpdate(float updateRate)
        {
            // Scales the wall time since the previous call, then dilates it according to the
            // server buffer error and adds it to timeSinceLastUpdate. updateRate is used only to
            // cap the accumulator while a jump is pending.
            float unmodifiedDelta = (float)stopwatch.Elapsed.TotalSeconds;
            unmodifiedDelta *= simSpeedModifier;
            float delta = unmodifiedDelta;
            // Restarting right after reading makes each call measure only the time since the
            // previous call.
            stopwatch.Restart();

            // Negative means the server holds fewer frames than the target, so the client should
            // run faster; positive means slower. For example, a server buffer of 2 gives −2.
            int expectedFrameBufferDiff = this.serverCommandFrameBufferSize - targetCommandFrameBufferSize;
            //We might not have received a recent frame, so estimate (stair-step).
            int estimatedCommandFrameDiff = mostRecentClientCommandFrameAckByServer - mostRecentServerWorldStateFrameAckByClient;

            // Before any acknowledgement the difference is taken from currentSimFrame instead. The
            // value only drives the log messages below.
            if (mostRecentClientCommandFrameAckByServer == 0)
            {
                estimatedCommandFrameDiff = currentSimFrame - mostRecentServerWorldStateFrameAckByClient;
            }
            // Logs once per sign change, not on every call.
            if (estimatedCommandFrameDiff < 0 && warningMessageLastEstimatedCommandFrameDiff >= 0)
            {
                Log.Info(LogGroups.Networking, "Client behind server!");
            }
            else if (estimatedCommandFrameDiff >= 0 && warningMessageLastEstimatedCommandFrameDiff < 0)
            {
                Log.Info(LogGroups.Networking, "Client is no longer behind server");
            }

            warningMessageLastEstimatedCommandFrameDiff = estimatedCommandFrameDiff;

            if (expectedFrameBufferDiff < 0)
            {
                // Evaluates to 3: the deficit in frames that is still tolerated through dilation
                // when the server buffer is empty.
                int maxNumFramesToWaitForDilation =
                    (int)Math.Floor(2.0000005f * 1.5f);

                // Estimate frame time in round trip.
                float timeForFrameRtt = GetEstimatedRTT() / 1000.0f;

                // Example: an RTT of 113 ms at a SimUpdateRate of 20 gives ceil(2.26) = 3 frames,
                // plus the target of 4, for 7 needed. With 5 frames predicted, the deficit is 2.
                int numFramesForFrameRtt = (int)Math.Ceiling(timeForFrameRtt * CommonLimits.SimUpdateRate);
                int estimatedNumFramesNeeded = numFramesForFrameRtt + targetCommandFrameBufferSize;
                int diffEstimatedNumFramesNeeded = estimatedNumFramesNeeded - GetClientNumPredictedFrames();

                // Jumps on the first update, or when the server buffer is empty and the deficit
                // exceeds 3. The jump overwrites any pending count, and a zero or negative deficit
                // creates no frames.
                if (hasUpdated == false || (this.serverCommandFrameBufferSize == 0 && diffEstimatedNumFramesNeeded > maxNumFramesToWaitForDilation))
                {
                    numFramesToJumpAhead = diffEstimatedNumFramesNeeded;
                    Log.Info(LogGroups.Networking, string.Format("WorldClient jumping forward in time {0} frames, maxNumFramesToWaitForDilation {1}, timeForFrameRtt {2}, numFramesForFrameRtt {3}, estimatedNumFramesNeeded {4}, GetClientNumPredictedFrames() {5}, isBehindLoadingScreen {6}",
                        numFramesToJumpAhead,
                        maxNumFramesToWaitForDilation,
                        timeForFrameRtt,
                        numFramesForFrameRtt,
                        estimatedNumFramesNeeded,
                        GetClientNumPredictedFrames(),
                        isBehindLoadingScreen));
                }
                else
                {
                    // We want to be dilating the time by an amount relative to the time difference
                    // The exponent is used in an attempt to increase dilation faster if the difference is large.
                    float timeDilationAmount = (float)Math.Pow(-expectedFrameBufferDiff * unmodifiedDelta, 2) * 0.4f;
                    // Example: a diff of −2 with a delta of 0.05 s gives (0.1)² × 0.4 = 0.004, so
                    // 0.054. That is under the 10% cap of 0.055, so the dilation ratio is 1.08.
                    float timeDilatedDelta = delta + timeDilationAmount;

                    // Clamp to constraints
                    timeDilatedDelta = Math.Min(timeDilatedDelta, delta * 1.1f);
                    mostRecentTimeDilationPct = timeDilatedDelta / delta;
                    delta = timeDilatedDelta;
                }
                // Counted in both the jump and the speed-up case.
                bufferTooSmall++;
            }
            else if (expectedFrameBufferDiff > 0)
            {
                // Example: a diff of 2 with a delta of 0.05 s gives (0.1)² × 0.2 = 0.002, so
                // 0.048. That is above the 10% floor of 0.045, so the dilation ratio is 0.96.
                float timeDilationAmount = (float)Math.Pow(expectedFrameBufferDiff * unmodifiedDelta, 2) * 0.2f;
                float timeDilatedDelta = delta - timeDilationAmount;

                // Clamp to constraints
                timeDilatedDelta = Math.Max(timeDilatedDelta, delta * 0.9f);
                mostRecentTimeDilationPct = timeDilatedDelta / delta;
                delta = timeDilatedDelta;
                bufferTooLarge++;
            }
            else
            {
                // Buffer exactly at target: the scaled delta is used unchanged.
                mostRecentTimeDilationPct = 1f;
                bufferMatched++;
            }

            timeSinceLastUpdate += delta;
            // The engine's fixed rate is reassigned on every call, so any other setting is
            // overwritten before frames run.
            worldEngine.CommandFrameFixedUpdateRate = SimUpdateRate.UpdateRateFixed;

            // More than 5 s of pending time is discarded rather than simulated, so one long stall
            // cannot force a burst of catch-up frames. Recovery is left to the jump and dilation
            // logic.
            if (timeSinceLastUpdate > 5.0f)
            {
                // If isBehindLoadingScreen is true, the client maybe tabbed out, OR recently finished a disconnect/reconnect. 
                // We can ignore this false positive in both cases. 
                // This also lets us recalculate the DDI on frames processed behind a loading screen.
                if (isBehindLoadingScreen == false)
                {
                    Log.Warning(LogGroups.Networking, String.Format("WorldClient Death Spiral detected. Too much time to process[DDI] ({0} seconds, {1} dt, {2} unmodified dt, {3} numFramesToJumpAhead).",
                        timeSinceLastUpdate, delta, unmodifiedDelta, numFramesToJumpAhead));
                }

                // If Death Spiral detected, lets keep the problem local.
                // We'll trip the guard above, and update Jump/Speed logic to correct.
                timeSinceLastUpdate = 0f;
            }

            if (numFramesToJumpAhead > 0)
            {
                // While a jump is pending, pending time is capped at two frame intervals. The same
                // Update therefore runs the jump frames plus at most two time-driven frames.
                timeSinceLastUpdate = Math.Min(timeSinceLastUpdate, updateRate * 2); // (order dt here to determine true jump frames respecting DDI)
            }

            // Handle Replay Systems Drift Caused by dt > 50ms (update > 1 frame).
            if (ReplayHelper.Replay.IsPlayingClientSimulation())
            {
                // During client-simulation replay, pending time is dropped when more than 16
                // frames are predicted, and clamped to exactly one frame when more than 8 are.
                if (GetClientNumPredictedFrames() > targetCommandFrameBufferSize * 4)
                {
                    // Disable Drift during Replay System 8x+.
                    timeSinceLastUpdate = 0;
                }
                else if (GetClientNumPredictedFrames() > targetCommandFrameBufferSize * 2)
                {
                    // Clamp Drift to 1 frame to resolve Replay Systems Drift at 4x+ playback
                    timeSinceLastUpdate = CommonLimits.SimUpdateRateFixed;
                }
            }
        }

        // Returns true if saved world state changed
        public bool Update(InputState currentInputState)
        {
            // Until the local entity is known, no time is measured and no frame is made. The
            // stopwatch keeps running, so the first real call sees all the time since Setup.
            if (localEntHandle.IsInvalid)
            {
                return false;
            }

            UpdateTimeSinceLastUpdate(CommonLimits.SimUpdateRateFixed);
            // Invariants: the newest predicted frame is currentSimFrame. The oldest, plus the
            // overlap count, is the next expected server frame, so the predicted frames are
            // consecutive from the front.
            Log.Assert(LogGroups.Networking, predictedCommandFrames.IsEmpty || currentSimFrame == predictedCommandFrames.PeekBack().GetFrame());
            Log.Assert(LogGroups.Networking, predictedCommandFrames.IsEmpty || predictedCommandFrames.PeekFront().GetFrame() + GetClientNumOverlappingPredictedFrames() == mostRecentServerWorldStateFrameAckByClient + 1);

            // With nothing predicted, frame creation restarts from the last server frame. The
            // confirmed buffer is padded with missing frames up to that frame: a back of 10 with
            // an acknowledged frame of 12 adds missing frames 11 and 12.
            if (predictedCommandFrames.IsEmpty)
            {
                currentSimFrame = mostRecentServerWorldStateFrameAckByClient;
                if (!predictedCommandFramesReceviedFromServer.IsEmpty)
                {
                    while (predictedCommandFramesReceviedFromServer.PeekBack().GetFrame() < currentSimFrame)
                    {
                        int missingFrame = predictedCommandFramesReceviedFromServer.PeekBack().GetFrame() + 1;
                        predictedCommandFramesReceviedFromServer.PushBack(PredictedCommandFrame.CreateMissingServerFrame(missingFrame));
                    }
                }
            }
            var clientSimUpdateCount = 0;
            // One frame per iteration. Jump frames consume no time; every other frame consumes one
            // fixed interval.
            while (numFramesToJumpAhead > 0 || timeSinceLastUpdate >= CommonLimits.SimUpdateRateFixed)
            {
                hasUpdated = true;

                bool wasJump = (numFramesToJumpAhead > 0);

                currentSimFrame++;

                CommandFrame commandFrame = null;
                // Jump frames and frames beyond MaxNumFullFramesSent carry no input, and buffered
                // world commands wait for a later frame.
                if (wasJump)
                {
                    commandFrame = CommandFrame.CreateMissingCommandFrame(currentSimFrame, false);
                }
                else if (numFullFramesToSendToServer >= MaxNumFullFramesSent)
                {
                    commandFrame = CommandFrame.CreateMissingCommandFrame(currentSimFrame, false);
                }
                else
                {
                    commandFrame = CreateCommandFrame(currentSimFrame, currentInputState);
                    commandFrame.AddClientWorldCommands(bufferedWorldCommands, localEntHandle);
                    bufferedWorldCommands.Clear();
                }

                // Snapshot taken before the frame runs, so it holds the state one frame behind.
                previousPredictedWorldState.Set(predictedWorldState, localEntHandle);
                var predictedCommandFrame = new PredictedCommandFrame(commandFrame);

                if (predictionEnabled)
                {
                    worldEngine.ProcessCommandFrame(commandFrame, predictedWorldState, localEntHandle,
                        predictedCommandFrame.GetLatestWorldStateChanges(), true, false, false, null);
                }

                predictedCommandFrames.PushBack(predictedCommandFrame);
                // Frames are pushed even when prediction is disabled, so frame numbering and
                // sending stay the same either way.
                clientNumPredictedFramesMax = Math.Max(clientNumPredictedFramesMax, GetClientNumPredictedFrames());

                Log.Assert(LogGroups.Networking, GetClientNumOverlappingPredictedFrames() >= 0);
                Log.Assert(LogGroups.Networking, currentSimFrame == mostRecentServerWorldStateFrameAckByClient + GetClientNumPredictedFrames());
                // Each created frame queues its own package, so one Update can queue several.
                // GetQueuedCommandFramePackage later collapses them.
                AddCommandFrameToSendToServer(commandFrame);
                QueueCommandFramePackage();

                // Jump frames reduce the jump count; the others consume accumulated time.
                if (wasJump)
                {
                    numFramesToJumpAhead--;
                }
                else
                {
                    timeSinceLastUpdate -= CommonLimits.SimUpdateRateFixed;
                }

                clientSimUpdateCount++;
            }
            // True when this call created at least one frame.
            return clientSimUpdateCount > 0;
        }

        private CommandFrame CreateCommandFrame(int forFrame, InputState usingInputState)
        {
            // Builds the stored frame from a new InputState made from the current input.
            return new CommandFrame(forFrame, new InputState(usingInputState));
        }

        private void QueueCommandFramePackage()
        {
            // Frames the server has already acknowledged are removed first. As a result, each
            // package starts right after the last acknowledged frame.
            PruneCommandFramesToSendToServer();

            // The package starts from the last applied server frame and carries the whole pruned
            // send buffer. It is checked against the acknowledged frame and currentSimFrame.
            CommandFramePackage package = new CommandFramePackage(mostRecentServerWorldStateFrameAckByClient, commandFramesToSendToServer);
            package.VerifyValidity(mostRecentClientCommandFrameAckByServer, currentSimFrame);
            package.SetLatencyTrackingInfo(clientLatencyTrackingId, mostRecentServerLatencyTrackingId);

            // Records the send time under the current id before incrementing it.
            // ProcessWorldStateFramePackage matches the id the server echoes back to compute RTT.
            clientLatencyTrackingBuffer.PushBack(new ClientLatencyTrackingTime{ clientLatencyTrackingId = clientLatencyTrackingId, timeSent = clientLatencyStopwatch.ElapsedMilliseconds });

            ++clientLatencyTrackingId;

            queuedCommandFramePackages.Enqueue(package);

            // Measured after pruning, so it counts only frames the server has not acknowledged.
            clientCommandFrameBufferSize = commandFramesToSendToServer.Count;
            clientCommandFrameBufferSizeMax = Math.Max(clientCommandFrameBufferSizeMax, clientCommandFrameBufferSize);
        }

        public CommandFramePackage GetQueuedCommandFramePackage()
        {
            // Only return the largest command frame package in the queue and discard the rest
            // The end clients will simulate Command Frames in-between to reach the same predicted game state
            while (queuedCommandFramePackages.TryDequeue(out var packageToReturn))
            {
                // Skips a package whenever the next queued package contains it. With A inside B
                // and B not inside C, one call returns B and leaves C queued. An empty queue
                // returns null.
                if (queuedCommandFramePackages.TryPeek(out var nextPackage) && packageToReturn.IsASubsetOf(nextPackage))
                {
                    continue;
                }
                return packageToReturn;
            }
            return null;
        }

        public IFlatBufferMessageData GetQueuedMessageToServer()
        {
            // Messages are handed out one per call in queue order; null when none are waiting.
            if (queuedMessagesToServer.Count <= 0)
            {
                return null;
            }

            return queuedMessagesToServer.Dequeue();
        }

        public bool ProcessWorldStateFramePackage(WorldStateFramePackage worldStateFramePackage)
        {
            using ProfilingUtils.Sample _ = new ("WorldClient.ProcessWorldStateFramePackage");

            // Oversized packages are rejected before any state is touched.
            if (worldStateFramePackage.GetWorldStateFrames().Count > 1000)
            {
                Log.Warning(LogGroups.Networking, "WorldClient Death Spiral detected. Too many WorldStateFrames in ProcessWorldStateFramePackage()");
                return false;
            }

            // A package whose acknowledgement is older than one already seen is rejected as a
            // whole. An equal acknowledgement is accepted.
            if (worldStateFramePackage.GetMostRecentAckClientCommandFrameByServer() < mostRecentClientCommandFrameAckByServer)
            {
                Log.Warning(LogGroups.Networking, "WorldClient was expecting to receive a new CommandFrame ACK from the server.");
                return false;
            }

            if (worldStateFramePackage.GetMostRecentAckClientCommandFrameByServer() > mostRecentClientCommandFrameAckByServer)
            {
                mostRecentClientCommandFrameAckByServer = worldStateFramePackage.GetMostRecentAckClientCommandFrameByServer();
            }

            // Buffer size and latency id are taken before frames are applied, so the next package
            // echoes this id.
            serverCommandFrameBufferSize = worldStateFramePackage.GetCurrentCommandFrameBufferSize();
            mostRecentServerLatencyTrackingId = worldStateFramePackage.GetServerLatencyTrackingId();

            var mostRecentClientLatencyTrackingId = worldStateFramePackage.GetMostRecentClientLatencyTrackingId();

            // Linear search for the echoed id; only the first match gives a sample. For example,
            // if a package was queued at 1000 ms and it is now 1090 ms, the RTT is 90.
            foreach (var latencyTrackingTime in clientLatencyTrackingBuffer)
            {
                if (latencyTrackingTime.clientLatencyTrackingId == mostRecentClientLatencyTrackingId)
                {
                    if (isBehindLoadingScreen == false)
                    {
                        mostRecentRTT = clientLatencyStopwatch.ElapsedMilliseconds - latencyTrackingTime.timeSent;
                        estimatedRTT.AddValue(mostRecentRTT);
                    }
                    break;
                }
            }

            bool anyWorldStateFrameProcessed = false;

            foreach (WorldStateFrame worldStateFrame in worldStateFramePackage.GetWorldStateFrames())
            {
                Log.Assert(LogGroups.Networking, (worldStateFrame.GetFrame() == mostRecentServerWorldStateFrameAckByClient + 1));

                // Only the next consecutive frame is applied. After a gap, the acknowledged frame
                // stops advancing, so every later frame in the package is skipped as well.
                if (worldStateFrame.GetFrame() == mostRecentServerWorldStateFrameAckByClient + 1)
                {
                    anyWorldStateFrameProcessed = true;

                    // One change set per server frame, shared by all its command frames and
                    // attached to every predicted frame moved below.
                    WorldStateChanges latestServerWorldStateChanges = new();
                    foreach (CommandFrame serverCommandFrame in worldStateFrame.GetCommandFrames())
                    {
                        var commandOwnerEntityHandle = serverCommandFrame.GetCommandOwnerEntityHandle();
                        // Each command frame runs with its own owner handle, not the local entity.
                        worldEngine.ProcessCommandFrame(serverCommandFrame, mostRecentProcessedServerWorldState, commandOwnerEntityHandle, latestServerWorldStateChanges, false, false, false, null);

                        // Frames with an invalid owner carry world commands the server applied.
                        // Matching local predictions are removed from later predicted frames.
                        if (commandOwnerEntityHandle.IsInvalid)
                        {
                            RemoveWorldCommandsFromPrediction(serverCommandFrame);
                        }
                    }
                    serverWorldStateChanges.AddRange(latestServerWorldStateChanges);
                    
                    ServerDebug.FinishClient();
                    
                    // A mismatch with the server's hash records a desync, but application
                    // continues with the following frames.
                    int verifyHash = mostRecentProcessedServerWorldState.GetVerifyHash(new VerifyHash(null, null));
                    if (verifyHash != worldStateFrame.GetExpectedVerifyHash())
                    {
                        HandleDesync(worldStateFrame, verifyHash, mostRecentProcessedServerWorldState);
                    }
                        
                    // Store the most recent inputState the server has acknowledged receiving. 
                    // The client will use it later to verify original server inputs.
                    mostRecentServerWorldStateFrameAckByClient = worldStateFrame.GetFrame();
                    mostRecentWorldStateFrameAckByClient = worldStateFrame;
                    
                    // Looked up before confirmed frames are popped below, since the predicted
                    // frame for this number may be removed from predictedCommandFrames in this
                    // same iteration.
                    int predictedIndex = FindPredictedCommandFrameIndex(worldStateFrame.GetFrame());
                    mostRecentInputStateAckByClient = predictedIndex < 0 ? InputStateAtFrame.Invalid : 
                        new InputStateAtFrame(worldStateFrame.GetFrame(), predictedCommandFrames[predictedIndex].GetCommandFrame().GetInputState());

                    // Be able to detect when the client is potentially behind in the command creating because it hasn't received new ack frames
                    int mostRecentFrameAckdByClient = Math.Min(mostRecentClientCommandFrameAckByServer,
                        mostRecentServerWorldStateFrameAckByClient);

                    // Shift old CommandFrames and move to predictedCommandFramesFromServer
                    while (!predictedCommandFrames.IsEmpty && predictedCommandFrames.PeekFront().GetFrame() <= mostRecentFrameAckdByClient)
                    {
                        PredictedCommandFrame predictedCommandFrame = predictedCommandFrames.PopFront();
                        // Every frame moved in this iteration receives the current server frame
                        // and its change set.
                        predictedCommandFrame.SetServerFrame(worldStateFrame, latestServerWorldStateChanges);
                        
                        predictedCommandFramesReceviedFromServer.PushBack(predictedCommandFrame);
                    }
                    Log.Assert(LogGroups.Networking, GetClientNumOverlappingPredictedFrames() >= 0);
                }
            }
            return anyWorldStateFrameProcessed;
        }

        /// <summary>
        /// For each predicted, unscheduled command owned by the local player that the server
        /// applied in this frame, it removes the copy from the later predicted frame it was
        /// originally placed in. That frame then no longer replays it.
        /// </summary>
        private void RemoveWorldCommandsFromPrediction(CommandFrame commandFrame)
        {
            // If we're replaying a recorded client simulation. Don't mess with the predicted command frames.
            if (ReplayHelper.Replay.IsPlayingClientSimulation())
                return;
            
            foreach (WorldCommand worldCommand in commandFrame.GetWorldCommands())
            {
                if (worldCommand.IsPredicted() && worldCommand.IsScheduled() == false)
                {
                    WorldCommandId worldCommandId = worldCommand.GetWorldCommandId();
                    Log.Assert(LogGroups.Networking, worldCommandId.IsValid, 
                        $"{worldCommand} must implement SetWorldCommandId because it is IsPredicted() " +
                        $"and !IsScheduled()");
                    
                    if (worldCommandId.IsValid && worldCommandId.ClientPlayerHandle == localEntHandle)
                    {
                        int frame = worldCommandId.Frame;
                        // Only predictions placed after the server frame are removed; a command id
                        // for the same or an earlier frame is left alone.
                        if (frame > commandFrame.GetFrame())
                        {
                            int index = FindPredictedCommandFrameIndex(frame);
                            // The id's frame is no longer among the predicted frames, so there is
                            // nothing to remove it from.
                            if (index < 0)
                            {
                                Log.Error(LogGroups.Networking, $"Predicted frame not found: {worldCommandId}, {frame}, {predictedCommandFrames.Count}, {(predictedCommandFrames.IsEmpty ? 0 : predictedCommandFrames[0].GetFrame())}");
                            }
                            else if (predictedCommandFrames[index].GetCommandFrame().RemoveWorldCommand(worldCommandId) == false)
                            {
                                Log.Warning(LogGroups.Networking, $"Predicted command {worldCommand} {worldCommand.GetWorldCommandId()} not found");
                            }
                        }
                    }
                }
            }
        }

        public void RecomputePredictedWorldState()
        {
            using ProfilingUtils.Sample _ = new("WorldClient.RecomputePredictedWorldState");

            // Memcpy base world state to predicted world state
            mostRecentProcessedServerWorldState.CopyTo(predictedWorldState, WorldState.CopyOptions.None);
            // With only one predicted frame, this copy of the authoritative state stays the
            // previous state, because the second-to-last check below never matches.
            previousPredictedWorldState.Set(predictedWorldState, localEntHandle);

            if (predictionEnabled == false)
                return;

            Log.Assert(LogGroups.Networking, predictedCommandFrames.IsEmpty || localEntHandle.IsValid);

            int clientNumOverlappingPredictedFrames = GetClientNumOverlappingPredictedFrames();
            for (int i = 0; i < predictedCommandFrames.Count; ++i)
            {
                PredictedCommandFrame predictedCommandFrame = predictedCommandFrames[i];
                Log.Assert(
                    LogGroups.Networking,
                    predictedCommandFrame.GetFrame() == mostRecentServerWorldStateFrameAckByClient + 1 - clientNumOverlappingPredictedFrames + i);

                // Frames already applied by the server but not yet acknowledged as commands are
                // flagged as resent when passed to the engine.
                bool isResentPredictedFrame = (i < clientNumOverlappingPredictedFrames);
                // Cleared so the frame's changes reflect only this replay.
                predictedCommandFrame.GetLatestWorldStateChanges().Clear();

                worldEngine.ProcessCommandFrame(predictedCommandFrame.GetCommandFrame(), predictedWorldState, localEntHandle,
                    predictedCommandFrame.GetLatestWorldStateChanges(), true, isResentPredictedFrame, false, null);

                // Snapshot after the second-to-last frame, so the previous state stays one frame
                // behind the predicted state.
                if (i == predictedCommandFrames.Count - 2)
                {
                    previousPredictedWorldState.Set(predictedWorldState, localEntHandle);
                }
            }
        }

        public static PredictedCommandFrame.IReadonly FindPredictedCommandFrame(int frame, IReadOnlyList<PredictedCommandFrame> clientFrames, bool expectToFind = true)
        {
            // Relies on the list holding consecutive frames: with a first frame of 100, frame 103
            // is index 3. It returns null when the list is empty, the index is out of range, or
            // the frame there does not match. expectToFind only affects the assertion.
            if (clientFrames.Count == 0)
            {
                return null;
            }

            int frame0 = clientFrames[0].GetFrame();
            int index = frame - frame0;

            Log.Assert(LogGroups.Networking, !expectToFind || IEnumerableUtility.HasIndex(clientFrames, index));
            if (IEnumerableUtility.HasIndex(clientFrames, index) == false)
            {
                return null;
            }

            Log.Assert(LogGroups.Networking, clientFrames[index].GetFrame() == frame);
            if (clientFrames[index].GetFrame() != frame)
            {
                return null;
            }

            return clientFrames[index];
        }

        private int FindPredictedCommandFrameIndex(int frame)
        {
            // Same index arithmetic on predictedCommandFrames; it returns −1 when out of range or
            // empty. A frame mismatch is logged, but its index is still returned.
            int frame0 = (predictedCommandFrames.IsEmpty) ? 0 : predictedCommandFrames[0].GetFrame();
            int index = frame - frame0;

            if (IEnumerableUtility.HasIndex(predictedCommandFrames, index))
            {
                if (predictedCommandFrames[index].GetFrame() != frame)
                {
                    Log.Error(LogGroups.Networking, $"Unexpected frame: {index}, {predictedCommandFrames[index].GetFrame()}");
                }
                return index;
            }

            return -1;
        }

        private void AddCommandFrameToSendToServer(CommandFrame commandFrameNew)
        {
            // Frames must be added in increasing order. A back of 20 and a new frame 23 push
            // missing frames 21 and 22 first; an empty buffer is not padded.
            Log.Assert(LogGroups.Networking,
                commandFramesToSendToServer.IsEmpty || commandFramesToSendToServer.PeekBack().GetFrame() < commandFrameNew.GetFrame());
            if (!commandFramesToSendToServer.IsEmpty)
            {
                while (commandFramesToSendToServer.PeekBack().GetFrame() + 1 < commandFrameNew.GetFrame())
                {
                    int missingFrame = commandFramesToSendToServer.PeekBack().GetFrame() + 1;
                    commandFramesToSendToServer.PushBack(CommandFrame.CreateMissingCommandFrame(missingFrame, false));
                }
            }
            commandFramesToSendToServer.PushBack(commandFrameNew);
            // Only input-carrying frames count towards the MaxNumFullFramesSent limit.
            if (!commandFrameNew.IsMissing())
            {
                numFullFramesToSendToServer++;
            }
        }

        private void PruneCommandFramesToSendToServer()
        {
            // Drops acknowledged frames from the front and lowers the full-frame count for each
            // non-missing one.
            while (!commandFramesToSendToServer.IsEmpty && 
                commandFramesToSendToServer.PeekFront().GetFrame() <= mostRecentClientCommandFrameAckByServer)
            {
                if (!commandFramesToSendToServer.PopFront().IsMissing())
                {
                    numFullFramesToSendToServer--;
                    Log.Assert(LogGroups.Networking, numFullFramesToSendToServer >= 0);
                }
            }
        }

        public void GetMostRecentWorldStateChanges(WorldStateChanges worldStateChangesRecent)
        {
            // Hands the accumulated server changes to the caller's object and starts a fresh
            // accumulation.
            serverWorldStateChanges.CopyTo(worldStateChangesRecent);
            serverWorldStateChanges.Clear();
        }

        public int GetMostRecentClientCommandFrameAckByServer()
        {
            return mostRecentClientCommandFrameAckByServer;
        }

        public int GetMostRecentServerWorldStateFrameAckByClient()
        {
            return mostRecentServerWorldStateFrameAckByClient;
        }

        public WorldStateFrame GetMostRecentWorldStateFrameAckByClient()
        {
            return mostRecentWorldStateFrameAckByClient;
        }

        public int GetTargetCommandFrameBufferSize()
        {
            return targetCommandFrameBufferSize;
        }

        public int GetClientCommandFrameBufferSize()
        {
            return clientCommandFrameBufferSize;
        }

        public int GetClientCommandFrameBufferSizeMax()
        {
            return clientCommandFrameBufferSizeMax;
        }

        public int GetClientFullCommandFrameBufferSize()
        {
            return numFullFramesToSendToServer;
        }

        public int GetClientNumOverlappingPredictedFrames()
        {
            // Counts predicted frames at or before the last applied server frame, which stay until
            // the server acknowledges their commands. A front of 10 with an applied frame of 12
            // gives 3; a front of 13 gives 0.
            if (predictedCommandFrames.IsEmpty)
            {
                return 0;
            }

            return mostRecentServerWorldStateFrameAckByClient - predictedCommandFrames[0].GetFrame() + 1;
        }

        public int GetClientNumPredictedFrames()
        {
            // Frames ahead of the server. For example, 8 stored with 3 overlapping gives 5.
            return predictedCommandFrames.Count - GetClientNumOverlappingPredictedFrames();
        }

        public int GetClientNumPredictedFramesMax()
        {
            return clientNumPredictedFramesMax;
        }

        public int GetLastSimFrameCreatedByClient()
        {
            return currentSimFrame;
        }
        
        public bool GetIsResumingRun()
        {
            return isResumingRun;
        }

        public InputStateAtFrame GetMostRecentInputStateAckByClient()
        {
            return mostRecentInputStateAckByClient;
        }

        public int GetServerCommandFrameBufferSize()
        {
            return serverCommandFrameBufferSize;
        }

        public void CollectPredictedCommandFrames(List<PredictedCommandFrame> predictedCommandFramesResult)
        {
            // Confirmed frames come first, then pending ones, giving one consecutive run when the
            // buffer invariants hold.
            predictedCommandFramesResult.Clear();
            predictedCommandFramesResult.AddRange(predictedCommandFramesReceviedFromServer);
            predictedCommandFramesResult.AddRange(predictedCommandFrames);
        }

        private bool ArePredictedCommandFramesValid(out string errorMsg)
        {
            // Checks that both buffers together form one consecutive run, that every confirmed
            // frame has a server frame, and that no pending frame has one. It reports the first
            // violation found.
            errorMsg = "";

            int framePrev = -1;
            for (int i = 0; i < predictedCommandFramesReceviedFromServer.Count; ++i)
            {
                PredictedCommandFrame predictedCommandFrame = predictedCommandFramesReceviedFromServer[i];
                if (framePrev >= 0 && framePrev + 1 != predictedCommandFrame.GetFrame())
                {
                    errorMsg = string.Format("framePrev {0}, predictedCommandFramesReceviedFromServer[{1}] {2}", framePrev, i, predictedCommandFrame.GetFrame());
                    return false;
                }
                if (predictedCommandFrame.HasServerFrame() == false)
                {
                    errorMsg = string.Format("predictedCommandFramesReceviedFromServer[{0}] isn't server frame", i);
                    return false;
                }

                framePrev = predictedCommandFrame.GetFrame();
            }

            for (int i = 0; i < predictedCommandFrames.Count; ++i)
            {
                PredictedCommandFrame predictedCommandFrame = predictedCommandFrames[i];

                if (framePrev >= 0 && framePrev + 1 != predictedCommandFrame.GetFrame())
                {
                    errorMsg = string.Format("framePrev {0}, predictedCommandFrames[{1}] {2}", framePrev, i, predictedCommandFrame.GetFrame());
                    return false;
                }
                if (predictedCommandFrame.HasServerFrame())
                {
                    errorMsg = string.Format("predictedCommandFrames[{0}] has server frame", i);
                    return false;
                }

                framePrev = predictedCommandFrame.GetFrame();
            }

            return true;
        }

        public void PruneClientFrameWorldStateChanges()
        {
            // Drops all confirmed frames. Update pads this buffer only when it is non-empty.
            predictedCommandFramesReceviedFromServer.Clear();
        }

        public void GetCommandFrameBufferStats(out int bufferTooSmall, out int bufferTooLarge, out int bufferMatched)
        {
            // Totals since Setup, one count per UpdateTimeSinceLastUpdate call.
            bufferTooSmall = this.bufferTooSmall;
            bufferTooLarge = this.bufferTooLarge;
            bufferMatched = this.bufferMatched;
        }

        public float GetMostRecentTimeDilation()
        {
            return mostRecentTimeDilationPct;
        }

        public long GetMostRecentRTT()
        {
            return mostRecentRTT;
        }

        /// <summary>
        /// Returns Estimated Round Trip Time of server <-> client in ms.
        /// </summary>
        public float GetEstimatedRTT()
        {
            // if we don't have an estimated rtt, estimate something reasonable
            // This accounts for the simulated rtt added by WorldServer in Editor during Login calls, render time of a 30fps client, and some delta for network jitter 

            if (estimatedRTT.IsEmpty)
            {
                // With the default UDP estimate of 30, this gives 113 ms until the first
                // measurement.
                return udpClientEstimatedRtt + 50 + 33;
            }

            return estimatedRTT.Average;
        }

        public int GetEstimatedNumFramesNeeded()
        {
            // Same formula as the jump check in UpdateTimeSinceLastUpdate: RTT frames rounded up
            // plus the target. At 113 ms and 20 frames per second, that gives 3 + 4 = 7.
            return (int)Math.Ceiling((GetEstimatedRTT() / 1000) * CommonLimits.SimUpdateRate) + targetCommandFrameBufferSize;
        }

        public bool GetHasUpdated()
        {
            return hasUpdated;
        }

        public void SetUdpClientEstimatedRtt(float setUdpClientEstimatedRtt)
        {
            // Affects only the fallback estimate used before any RTT is measured.
            udpClientEstimatedRtt = setUdpClientEstimatedRtt;
        }
        
        public void SetIsBehindLoadingScreen(bool setIsBehindLoadingScreen)
        {
            // While set, RTT samples are discarded and the too-much-time warning is silent.
            isBehindLoadingScreen = setIsBehindLoadingScreen;
        }

        public bool IsBehindLoadingScreen()
        {
            return isBehindLoadingScreen;
        }

        public void SendMessageToServer(IFlatBufferMessageData message)
        {
            // Delivered later, one per GetQueuedMessageToServer call.
            queuedMessagesToServer.Enqueue(message);
        }

        public bool IsInDesync()
        {
            // Reads lastDesyncData, so it becomes false again after ClearLatestDesyncData.
            return lastDesyncData != null;
        }

        /// <summary>
        /// This method will clear the last encountered de-sync. NOTE: Does not reset the de-sync state!
        /// </summary>
        public void ClearLatestDesyncData()
        {
            // IsInDesync reads this field, so clearing it also lets HandleDesync record the next
            // mismatch.
            lastDesyncData = null;
        }
        
        public bool TryGetLatestDesyncData(out ClientMessageDesync desyncData)
        {
            desyncData = lastDesyncData;
            // Returns the same object that was queued to the server, or null with false.
            return lastDesyncData != null;
        }

        public void SendDesycMessageToServer()
        {
            if (lastDesyncData != null)
            {
                // Queues the same desync object again each time it is called.
                queuedMessagesToServer.Enqueue(lastDesyncData);
            }
        }

        public void CauseDesync()
        {
            // Changes the authoritative state outside any server frame by adding an entity.
            mostRecentProcessedServerWorldState.GetEntityDB().AddEntity(EntityType.None);
        }

        private void HandleDesync(WorldStateFrame frame, int verifyHashDesync, WorldState worldStateDesync)
        {
            // Don't handle multiple desyncs
            if (IsInDesync())
            {
                // Only the first mismatch is recorded and sent until the data is cleared.
                return;
            }
                
            Log.Info(LogGroups.Networking, $"De-sync detected: frame {frame.GetFrame()} expected {frame.GetExpectedVerifyHash()}, got {verifyHashDesync}");
            // Keeps the frame, both hashes and the mismatching state, then queues the message
            // straight away.
            lastDesyncData = new ClientMessageDesync(frame.GetFrame(), frame.GetExpectedVerifyHash(), verifyHashDesync, worldStateDesync);
            SendDesycMessageToServer();
        }

        public WorldState.IReadonly GetPredictedWorldStateRo()
        {
            // Returns the live predicted state through its read-only view; later updates change
            // what callers see.
            return predictedWorldState;
        }

        public PreviousPredictedWorldState.IReadonly GetPreviousPredictedWorldStateRo()
        {
            // Live object, replaced only by Setup.
            return previousPredictedWorldState;
        }

        public WorldState.IReadonly GetWorldStateRo()
        {
            // Live authoritative state; later server frames change it in place.
            return mostRecentProcessedServerWorldState;
        }

        public WorldState GetWorldStateCopy(WorldState worldStateCopy)
        {
            // Fills the caller's WorldState and returns whatever CopyTo returns.
            return mostRecentProcessedServerWorldState.CopyTo(worldStateCopy, WorldState.CopyOptions.None);
        }

        public WorldState GetPredictedWorldStateCopy(WorldState worldStateCopy)
        {
            // Same for the predicted state.
            return predictedWorldState.CopyTo(worldStateCopy,  WorldState.CopyOptions.None);
        }

        public WorldStateNavigation GetNavigation()
        {
            // Mutable access to the navigation instance shared with every engine created by Setup.
            return navigation;
        }

        public WorldStateNavigation.IReadonly GetNavigationRo()
        {
            return navigation;
        }

        public void ReleaseExpiredWorldStateChangesFromPool()
        {
            // Forwards to the engine's change factory to release pooled change entries it has
            // marked expired.
            worldEngine.WorldStateChangeFactory.ReleaseExpiredFromPool();
        }

        public WorldEngine.IReadonly GetWorldEngineRo() => worldEngine;
        
        public void DebugPhysicsGizmoDraw(EntityHandle entHandle)
        {
        }

        public bool DebugPhysicsGetCollisionData(EntityHandle entHandle, out CollisionData collisionData)
        {
            // Always reports no collision data and returns false.
            collisionData = CollisionData.Empty;
            return false;
        }

        public bool DebugPhysicsGetSelectionCollisionData(EntityHandle entHandle, out SelectionShapeOverride selectionShapeOverrideData)
        {
            // Always returns false with a default-constructed override.
            selectionShapeOverrideData = new SelectionShapeOverride();
            return false;
        }

        public void SetPredictionEnabled(bool set)
        {
            // Takes effect on the next created frame and the next recompute; frames already
            // predicted keep their stored changes.
            predictionEnabled = set;
        }
    }
}
