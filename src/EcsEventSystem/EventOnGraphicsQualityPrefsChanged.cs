/*
 * Delivers a new GraphicsQuality value to listeners through a pooled event.
 */
using LansaLix;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnGraphicsQualityPrefsChanged : Event<EventOnGraphicsQualityPrefsChanged>
    {
        public GraphicsQuality GraphicsQuality { get; private set; }

        /// <summary>
        /// The value is not checked; whatever GraphicsQuality is passed is stored unchanged.
        /// </summary>
        public static EventOnGraphicsQualityPrefsChanged Create(GraphicsQuality graphicsQuality)
        {
            EventOnGraphicsQualityPrefsChanged ev = Event.GetFromPool<EventOnGraphicsQualityPrefsChanged>();
            ev.GraphicsQuality = graphicsQuality;
            return ev;
        }
    }
}
