/*
 * Four pooled event types for setting a character's body tint, hair tint, face decals and overall
 * customization. Each wraps its matching world state change and inherits Create, CreateCopy and
 * ToString unchanged.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnCharacterBodyTintSet : EventWorldStateChange<WorldStateChangeCharacterBodyTintSet, EventOnCharacterBodyTintSet>
    {
    }

    public sealed class EventOnCharacterHairTintSet : EventWorldStateChange<WorldStateChangeCharacterHairTintSet, EventOnCharacterHairTintSet>
    {
    }

    public sealed class EventOnCharacterFaceDecalsSet : EventWorldStateChange<WorldStateChangeCharacterFaceDecalsSet, EventOnCharacterFaceDecalsSet>
    {
    }

    public sealed class EventOnCharacterCustomizationSet : EventWorldStateChange<WorldStateChangeCharacterCustomizationSet, EventOnCharacterCustomizationSet>
    {
    }
}
