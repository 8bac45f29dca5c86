/*
 * Carries one movement sample for a remote player: a frame number, a fixed-point position and
 * rotation, and a moving flag. Instances come from the factory's pool and are filled in place;
 * because the setters are private, only Create writes them.
 */
using FixedPointy;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeRemotePlayerMovementFrame : WorldStateChangePoolable<WorldStateChangeRemotePlayerMovementFrame>, IGenericPoolObjectMaxExpectedSize
    {
        /// <summary>
        /// Upper size the generic pool expects for this type, reported through
        /// GetGenericPoolMaxExpectedSize.
        /// </summary>
        public const int MaxPoolSize = 1500;

        public int Frame { get; private set; }
        public EntityHandle RemotePlayerHandle { get; private set; } = EntityHandle.InvalidEntity;
        public FixVec2 WorldPos { get; private set; } = new FixVec2();
        public Fix WorldRot { get; private set; } = 0;
        public bool IsMoving { get; private set; } = false;

        /// <summary>
        /// This public parameterless constructor satisfies the new() constraint of the pooled base.
        /// </summary>
        public WorldStateChangeRemotePlayerMovementFrame()
        {
        }

        public static WorldStateChangeRemotePlayerMovementFrame Create(EntityHandle remotePlayerHandle, int frame, FixVec2 worldPos, Fix worldRot, bool isMoving, WorldStateChangeFactory factory)
        {
            Log.Assert(LogGroups.Gameplay, remotePlayerHandle.IsValid, "Expected unitHandle to be valid");

            // PoolWhen.Always requests a pooled instance that may be reused, so every field is
            // overwritten below.
            var result = factory.Create<WorldStateChangeRemotePlayerMovementFrame>(WorldStateChangeFactory.PoolWhen.Always);
            result.RemotePlayerHandle = remotePlayerHandle;
            result.Frame = frame;
            result.WorldPos = worldPos;
            result.WorldRot = worldRot;
            result.IsMoving = isMoving;
            return result;
        }

        public int GetGenericPoolMaxExpectedSize() => MaxPoolSize;

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeRemotePlayerMovementFrame)}-RemotePlayerHandle:{RemotePlayerHandle}-Frame:{Frame}";
        }
    }
}
