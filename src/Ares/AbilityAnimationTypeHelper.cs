/*
 * Decides whether an ability animation type plays an animation, and pairs a type with a custom tag
 * so that callers can check the pair is valid and match incoming type and tag pairs against it.
 * The tag struct builds on the helper, because both IsValid and Matches go through HasAnimation.
 */
using System;
using Unity.Collections;

namespace LansaLix.Ares
{
	public static class AbilityAnimationTypeHelper
	{
		/// <summary>
		/// Numbers that are not declared members, such as (AbilityAnimationType)3, return false
		/// before the switch is reached.
		/// </summary>
		public static bool HasAnimation(AbilityAnimationType animationType) => ((!Enum.IsDefined(typeof(AbilityAnimationType), animationType))
			? false
			: (animationType switch
			{
				AbilityAnimationType.MeleeAttack => true, 
				AbilityAnimationType.SpellCastUp => true, 
				AbilityAnimationType.Custom => true, 
				AbilityAnimationType.SpellCastAttack => true, 
				AbilityAnimationType.SpellCastDown => true, 
				AbilityAnimationType.NONE => false, 
			}));
	}

	public struct AbilityAnimationTypeTag
	{
		private AbilityAnimationType animationType;

		private string customAnimationTypeTag;

		public AbilityAnimationType AnimationType => animationType;

		public string CustomAnimationTypeTag => customAnimationTypeTag;

		/// <summary>
		/// A Custom type also needs a non-empty tag, and every other animated type ignores the tag.
		/// </summary>
		public bool IsValid => AbilityAnimationTypeHelper.HasAnimation(animationType) && (animationType != AbilityAnimationType.Custom || !string.IsNullOrEmpty(customAnimationTypeTag));

		public AbilityAnimationTypeTag(AbilityAnimationType setAnimationType, string setCustomAnimationTypeTag)
		{
			animationType = setAnimationType;
			customAnimationTypeTag = setCustomAnimationTypeTag;
		}

		/// <summary>
		/// The tag is compared, with ordinal string equality, only when the type is Custom. Two
		/// MeleeAttack tags with different strings therefore still match, provided HasAnimation
		/// accepts the type.
		/// </summary>
		public bool Matches(AbilityAnimationType compareAnimationType, string compareCustomAnimationTypeTag) => IsValid && compareAnimationType == animationType && (compareAnimationType != AbilityAnimationType.Custom || compareCustomAnimationTypeTag == customAnimationTypeTag);

		public override string ToString() => $"AbilityAnimationTypeTag-AnimationType:{AnimationType}-CustomAnimationTypeTag:{CustomAnimationTypeTag}";
	}
}
