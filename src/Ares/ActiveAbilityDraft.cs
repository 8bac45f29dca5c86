/*
 * Base for a draft tied to an interactable. It keeps the interactable's handle, a roll count and a
 * completion flag, while each subclass supplies its own type tag, copying and extra hash content.
 * The static converters move drafts into and out of an FbActiveAbilityDraftT, whose union Value
 * holds the draft object itself while the base fields travel beside it.
 */
using System;
using JetBrains.Annotations;
using LansaLix.Ares.SharedSOs;
using LansaLix.Logging;

namespace LansaLix.Ares
{
    /// <summary>
    /// The attribute's string must keep matching the name of CreateInstanceForUnitTest below.
    /// </summary>
    [WsCreateInstanceAttribute("CreateInstanceForUnitTest")]
    public abstract class ActiveAbilityDraft : IVerifyHash, ICopyToAbstract<ActiveAbilityDraft>
    {
        protected EntityHandle interactableHandle = EntityHandle.InvalidEntity;
        protected int numRolls;
        protected bool isComplete;

        protected ActiveAbilityDraft() {}

        public abstract FbActiveAbilityDraftType GetFbType();
        public abstract ActiveAbilityDraft CopyToAbstract(ActiveAbilityDraft dest);
        public abstract int GetVerifyHashInternal(VerifyHash hash);

        public EntityHandle GetInteractableHandle() { return interactableHandle; }
        public int GetNumRolls() { return numRolls; }
        public void SetNumRolls(int setValue) { numRolls = setValue; }
        public bool GetIsComplete() { return isComplete; }
        public void SetIsComplete(bool setIsComplete) { isComplete = setIsComplete; }

        /// <summary>
        /// Returns dest so that a subclass's CopyToAbstract can copy its own fields and pass the
        /// same object on.
        /// </summary>
        protected ActiveAbilityDraft BaseCopyTo(ActiveAbilityDraft dest)
        {
            dest.interactableHandle = interactableHandle;
            dest.numRolls = numRolls;
            dest.isComplete = isComplete;
            return dest;
        }

        /// <summary>
        /// Feeds the three base fields into hash, then passes the same hash object to the subclass
        /// and feeds the subclass's return value in as well. Reordering these calls changes the
        /// result for the same state.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(interactableHandle);
            hash.Advance(numRolls);
            hash.Advance(isComplete ? 1 : 0);
            hash.Advance(GetVerifyHashInternal(hash));
            return hash.hash;
        }

        public static ActiveAbilityDraft FromFbActiveAbilityDraft(
            FbActiveAbilityDraftT fbActiveAbilityDraft)
        {
            ActiveAbilityDraft result = null;
            // The union's Value is reused directly rather than copied, so the base fields below
            // are written onto that same object. If Value is null or is not an ActiveAbilityDraft,
            // the method returns null and the base fields are dropped.
            result = fbActiveAbilityDraft.Choice.Value as ActiveAbilityDraft;
            if (result != null)
            {
                result.interactableHandle = fbActiveAbilityDraft.InteractableHandle;
                result.numRolls = fbActiveAbilityDraft.NumRolls;
                result.isComplete = fbActiveAbilityDraft.IsComplete;
            }
            return result;
        }

        public static FbActiveAbilityDraftT ToFbActiveAbilityDraft(
            ActiveAbilityDraft activeAbilityDraft)
        {
            var fbType = activeAbilityDraft.GetFbType();
            // A subclass that reports NONE is logged and gets a null Value, but its base fields
            // are still written.
            if (fbType == FbActiveAbilityDraftType.NONE)
            {
                Log.Error(LogGroups.Engine, $"ActiveAbilityDraft.ToFbActiveAbilityDraft: {activeAbilityDraft.GetType()}.GetFbType() isn't returning its type");
            }
            return new FbActiveAbilityDraftT
            {
                Choice = new FbActiveAbilityDraftTypeUnion
                {
                    Type = fbType,
                    Value = fbType != FbActiveAbilityDraftType.NONE ?
                        activeAbilityDraft : null,
                },
                InteractableHandle = activeAbilityDraft.interactableHandle,
                NumRolls = activeAbilityDraft.numRolls,
                IsComplete = activeAbilityDraft.isComplete,
            };
        }

        [UsedImplicitly]
        public static object CreateInstanceForUnitTest()
        {
            var random = new System.Random();
            // Next(0, 3) returns 0, 1 or 2, so each of the three subclasses is equally likely.
            var rand = random.Next(0, 3);
            switch(rand)
            {
                case 0:
                    return new ActiveAbilityUpgradeDraft();
                case 1:
                    return new ActiveAbilityUnlockDraft();
                default: //2
                    return new ActivePassiveUpgradeDraft();
            }
        }
    }
}
