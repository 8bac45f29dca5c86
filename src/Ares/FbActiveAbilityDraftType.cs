/*
 * Kinds of ability draft: upgrade, unlock or passive upgrade, with NONE as 0.
 */
namespace LansaLix.Ares
{
    public enum FbActiveAbilityDraftType : byte
    {
        NONE = 0,
        FbActiveAbilityUpgradeDraft = 1,
        FbActiveAbilityUnlockDraft = 2,
        FbActivePassiveUpgradeDraft = 3,
    }
}
