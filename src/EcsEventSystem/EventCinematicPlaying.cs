/*
 * Reports whether a cinematic is playing, with its FxState and FxCinematicPlayerManagement values.
 * Create has no asserts, so any combination is accepted.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventCinematicPlaying : Event<EventCinematicPlaying>
    {
        /// <summary>
        /// This is a public field rather than a private-set property, so code holding the event can
        /// change it after Create.
        /// </summary>
        public bool IsPlaying;
        public FxState Type { get; private set; }
        public FxCinematicPlayerManagement Style { get; private set; }

        public static EventCinematicPlaying Create(
            bool isPlaying, 
            FxState type, 
            FxCinematicPlayerManagement style)
        {
            var result = GetFromPool<EventCinematicPlaying>();
            result.IsPlaying = isPlaying;
            result.Type = type;
            result.Style = style;
            return result;
        }

        public override Event CreateCopy()
        {
            return Create(IsPlaying, Type, Style);
        }
    }
}
