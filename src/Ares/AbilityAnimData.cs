/*
 * Holds the editor-set animation settings for one ability. Each setting is a serialized field
 * exposed through a read-only property. These are the ability type, a custom tag, an AI state
 * name, the transition-in, main and transition-out clips, fade and cross-fade timings, and a move
 * animation type. Nothing in this class plays or validates the clips.
 */
using LansaLix.Playables;
using UnityEngine;
namespace LansaLix.Ares
{
    /// <summary>
    /// Marking the class serializable lets Unity store and edit instances inline inside other
    /// serialized objects, such as a ScriptableObject or a component.
    /// </summary>
    [System.Serializable]
    public sealed class AbilityAnimData
    {
        public AbilityAnimationType AbilityType => this.abilityType;
        public string CustomAnimationTypeTag => this.customAnimationTypeTag;
        public string AIState => this.aiState;

        public AnimationClip TransitionInAnimation => this.transitionInAnimation;

        public AnimationClip AbilityAnimation => this.abilityAnimation;

        public AnimationClip TransitionOutAnimation => this.transitionOutAnimation;

        public float FadeTime => this.fadeTime;
        public bool OverrideCrossFadeInTime => this.overrideCrossFadeInTime;
        public float CrossFadeInTime => this.crossFadeInTime;
        public AbilityMoveAnimationType MoveAnimationType => this.moveAnimationType;
        
        [SerializeField]
        private AbilityAnimationType abilityType;
        [SerializeField]
        private string customAnimationTypeTag = string.Empty;
        [SerializeField]
        private string aiState = string.Empty;
        [SerializeField]
        public AnimationClip transitionInAnimation;
        [SerializeField]
        public AnimationClip abilityAnimation;
        [SerializeField]
        public AnimationClip transitionOutAnimation;
        [SerializeField]
        private float fadeTime = 0.2f;
        /// <summary>
        /// The override flag and crossFadeInTime are stored independently, so the flag does not
        /// clear or reset crossFadeInTime.
        /// </summary>
        [SerializeField]
        private bool overrideCrossFadeInTime = false;
        [SerializeField]
        private float crossFadeInTime = 0.2f;
        [SerializeField]
        private AbilityMoveAnimationType moveAnimationType;
    }
}
