namespace LansaLix.Ares
{
    /// <summary>
    /// NONE is 0; the triggers come as added and removed pairs for plain and channeled status
    /// effects.
    /// </summary>
    public enum AIStateTransitionTrigger : byte
    {
        NONE = 0,
        StatusEffectAdded,              // StatusEffect added via an AbilityAction
        StatusEffectRemoved,            // StatusEffect removed via an AbilityAction
        ChanneledStatusEffectAdded,     // ChanneledStatusEffect added via an AbilityAction
        ChanneledStatusEffectRemoved,   // ChanneledStatusEffect removed via an AbilityAction
    }
}
