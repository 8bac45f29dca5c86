/*
 * Pooled, hash-verifiable event describing a chatter line: the speaking entity, display type,
 * text, per-character and minimum durations as Fix fixed-point values, a world position and an
 * FMOD event name. Two Create overloads fill it, CopyTo clones it into another instance, and
 * GetVerifyHash folds every field into a VerifyHash.
 */
using LansaLix.Ares;
using FixedPointy;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventShowChatter : Event<EventShowChatter>, IVerifyHash
    {
        public EntityHandle ChatterEntHandle { get; private set; } = EntityHandle.InvalidEntity;
        public ChatterDisplayType ChatterDisplayType { get; private set; } = ChatterDisplayType.Npc;
        public string ChatterLine { get; private set; } = string.Empty;
        public Fix SecondsPerChatterChar { get; private set; } = Fix.Zero;
        public Fix MinSecondsChatter { get; private set; } = Fix.Zero;
        public FixVec2 WorldPosition { get; private set; } = FixVec2.Zero;
        public string ChatterFmodEvent { get; private set; } = string.Empty;

        /// <summary>
        /// Short form: resets WorldPosition to zero and ChatterFmodEvent to empty, so a reused
        /// instance does not keep values set by the long overload.
        /// </summary>
        public static EventShowChatter Create(EntityHandle setEntHandle, ChatterDisplayType setChatterType, string setChatterLine, Fix setSecondsPerChatterChar, Fix setMinSecondsChatter)
        {
            EventShowChatter e = GetFromPool<EventShowChatter>();
            e.ChatterEntHandle = setEntHandle;
            e.ChatterDisplayType = setChatterType;
            e.ChatterLine = setChatterLine;
            e.SecondsPerChatterChar = setSecondsPerChatterChar;
            e.MinSecondsChatter = setMinSecondsChatter;
            e.WorldPosition = FixVec2.Zero;
            e.ChatterFmodEvent = string.Empty;
            return e;
        }

        /// <summary>
        /// Long form takes the position and FMOD event name from its arguments as well.
        /// </summary>
        public static EventShowChatter Create(EntityHandle setEntHandle, ChatterDisplayType setChatterType, string setChatterLine, Fix setSecondsPerChatterChar, Fix setMinSecondsChatter, FixVec2 setWorldPosition, string setFmodEvent)
        {
            EventShowChatter e = GetFromPool<EventShowChatter>();
            e.ChatterEntHandle = setEntHandle;
            e.ChatterDisplayType = setChatterType;
            e.ChatterLine = setChatterLine;
            e.SecondsPerChatterChar = setSecondsPerChatterChar;
            e.MinSecondsChatter = setMinSecondsChatter;
            e.WorldPosition = setWorldPosition;
            e.ChatterFmodEvent = setFmodEvent;
            return e;
        }

        /// <summary>
        /// Copies all seven properties into the given instance and returns it; nothing is taken
        /// from the pool, so the caller must supply other.
        /// </summary>
        public EventShowChatter CopyTo(EventShowChatter other)
        {
            other.ChatterEntHandle = ChatterEntHandle;
            other.ChatterDisplayType = this.ChatterDisplayType;
            other.ChatterLine = ChatterLine;
            other.SecondsPerChatterChar = SecondsPerChatterChar;
            other.MinSecondsChatter = MinSecondsChatter;
            other.WorldPosition = WorldPosition;
            other.ChatterFmodEvent = ChatterFmodEvent;
            return other;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            // Advances the hash in a fixed field order, with the display type cast to int;
            // reordering, adding or removing a call changes the result.
            hash.Advance(ChatterEntHandle);
            hash.Advance((int)ChatterDisplayType);
            hash.Advance(ChatterLine);
            hash.Advance(SecondsPerChatterChar);
            hash.Advance(MinSecondsChatter);
            hash.Advance(WorldPosition);
            hash.Advance(ChatterFmodEvent);

            return hash.hash;
        }
    }
}
