/*
 * An editor-created asset that lists the animations an NPC uses in dialogue: default idle,
 * interaction idle, summon, dismiss and hiding clips, plus lists of interaction, idle-action,
 * summon-transition and wait-for-completion animations. RegisterNpcDialogueAnimations adds the
 * default idle, interaction and idle-action clips to an AnimationClipStateService. The two Play
 * methods then choose one entry at random from their list with a caller-supplied RNG and play it
 * through the same service. Registration should therefore come before playback for any entry that
 * is played as a state rather than through an animator parameter.
 */
using System.Collections.Generic;
using LansaLix.Playables;
using UnityEngine;
namespace LansaLix.Ares
{
    [CreateAssetMenu(fileName = "New NpcDialogueAnims", menuName = "Artemis/NpcDialogue/NpcDialogueAnimData")]
    public sealed class NpcDialogueAnimData : ScriptableObject
    {
        public float ClipBlendTime => this.clipBlendTime;
        public FxAnimData DefaultIdleAnim => this.defaultIdleAnim;
        public FxAnimData DefaultInteractionIdleAnim => this.defaultInteractionIdleAnim;
        public FxAnimData SummonAnim => this.summonAnim;
        public FxAnimData DismissAnim => this.dismissAnim;
        public FxAnimData HidingAnim => this.hidingAnim;
        public FxAnimSequencePlayerRecord PR_Anims => this.prAnims;
        public List<FxAnimData> NpcAnimsInteractions => this.npcAnimsInteractions;
        public List<FxAnimData> NpcAnimsIdleActions => this.npcAnimsIdleActions;
        public List<FxAnimData> NpcAnimsSummonTransitions => this.npcAnimsSummonTransitions;
        public List<FxAnimData> NpcAnimsWaitForCompletion => this.npcAnimsWaitForCompletion;
        
        
        
        // Duration of the blend-over from one clip into the next.
        [SerializeField]
        private float clipBlendTime = 0.1f;
        [SerializeField]
        private FxAnimData defaultIdleAnim;
        [SerializeField]
        private FxAnimData defaultInteractionIdleAnim;
        [SerializeField]
        private FxAnimData summonAnim;
        [SerializeField]
        private FxAnimData dismissAnim;
        [SerializeField]
        private FxAnimData hidingAnim;
        [SerializeField]
        private FxAnimSequencePlayerRecord prAnims;
        [SerializeField]
        private List<FxAnimData> npcAnimsIdleActions = new List<FxAnimData>();
        [SerializeField]
        private List<FxAnimData> npcAnimsInteractions = new List<FxAnimData>();
        [SerializeField]
        private List<FxAnimData> npcAnimsSummonTransitions = new List<FxAnimData>();
        [SerializeField]
        private List<FxAnimData> npcAnimsWaitForCompletion = new List<FxAnimData>();

        /// <summary>
        /// Registers clips under their own clip name as the state name. Only the default idle,
        /// interaction and idle-action entries are registered here, so the summon, dismiss, hiding
        /// and other list entries are not added by this call. Entries whose IsValidClip check fails
        /// are skipped.
        /// </summary>
        public void RegisterNpcDialogueAnimations(AnimationClipStateService animationStateService)
        {
            if (defaultIdleAnim.IsValidClip())
            {
                // The default idle is always registered as looping, whereas list entries keep
                // their own clipWrapModeOverride.
                animationStateService.AddClip(defaultIdleAnim.clip, defaultIdleAnim.clip.name,
                    WrapMode.Loop);
            }
            
            foreach (FxAnimData interactionAnim in npcAnimsInteractions)
            {
                if (interactionAnim.IsValidClip())
                {
                    animationStateService.AddClip(interactionAnim.clip, interactionAnim.clip.name, interactionAnim.clipWrapModeOverride); 
                }
            }
            foreach (FxAnimData idleAction in npcAnimsIdleActions)
            {
                if (idleAction.IsValidClip())
                {
                    animationStateService.AddClip(idleAction.clip, idleAction.clip.name, idleAction.clipWrapModeOverride); 
                }
            }
        }

        // returns true if an interactAnim was given to the passed-in animator. If true, duration is the time to wait.
        public bool PlayRandInteractionAnim(AnimationClipStateService animationClipService, RNG rng, out float duration)
        {
            // The out value must be assigned before the early return, so callers get 0 when the
            // list is empty.
            duration = 0;
            
            if(npcAnimsInteractions.Count == 0)
            {
                return false;
            }

            // The interaction idle is played first so the chosen interaction starts on top of it.
            // Its own play result is ignored and does not affect the return value.
            if (defaultInteractionIdleAnim.IsValidAnimatorParam()) // handle default interact anim, if applicable
            {
                defaultInteractionIdleAnim.PlayAnimatorParamOrState(animationClipService);
            }

            // The bounds passed to Range are 0 and the list count; with three interactions the
            // call is Range(0, 3).
            FxAnimData interactAnim = npcAnimsInteractions[rng.Range(0, npcAnimsInteractions.Count)];
            // The duration is read from the chosen entry before it plays, so it is set even when
            // the play call below returns false.
            duration = interactAnim.GetDuration();
            return interactAnim.PlayAnimatorParamOrState(animationClipService);
        }

        // returns true if anim was played
        public bool PlayRandIdleAction(AnimationClipStateService animationClipService, RNG rng) 
        {
            if (npcAnimsIdleActions.Count == 0)
            {
                return false;
            }

            // The default idle is started only when it has a valid animator parameter, and its
            // result is ignored. The return value reflects only the randomly chosen idle action.
            if (defaultIdleAnim.IsValidAnimatorParam()) // handle default idle anim, if applicable
            {
                defaultIdleAnim.PlayAnimatorParamOrState(animationClipService);
            }

            return npcAnimsIdleActions[rng.Range(0, npcAnimsIdleActions.Count)].PlayAnimatorParamOrState(animationClipService);
        }

    }
}
