/*
 * Signals that a character class was unlocked, carrying its CharacterClassData. Create stores the
 * data on a pooled instance without a null check, and only Create can set it.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.EcsEventSystem
{
    public class EventOnCharacterClassUnlocked : Event<EventOnCharacterClassUnlocked>
    {
        public CharacterClassData CharacterClassData { get; private set; }

        public static EventOnCharacterClassUnlocked Create(CharacterClassData characterClassData)
        {
            EventOnCharacterClassUnlocked evt   = GetFromPool<EventOnCharacterClassUnlocked>();
            evt.CharacterClassData              = characterClassData;
            return evt;
        }
    }
}
