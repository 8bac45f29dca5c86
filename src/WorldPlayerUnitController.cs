/*
 * Adds player-specific presentation on top of WorldUnitController. The animation class, body tint,
 * hair tints and face decals are cached when set and forwarded to the current unit content if it
 * exists. SetUnitContentDerived replays the cached values when new content is attached, so
 * gameplay state survives a content swap. A footstep listener is added after full initialization
 * and removed before base deinitialization. Ability animation timing is read from clips found by
 * animation class and tag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DG.Tweening;
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using UnityEngine;

namespace LansaLix
{
	public abstract class WorldPlayerUnitController: WorldUnitController, IDataViewerUnitPlayer
	{
		/// <summary>
		/// Cached so SetUnitContentDerived can reapply it; until set it holds the enum's default
		/// value.
		/// </summary>
		private LansaLix.Ares.CharacterClassType animationClassType;
		
		/// <summary>
		/// Nullable so "never set" differs from any real color; only replayed when it has a value.
		/// </summary>
		private FixColor3? unitBodyTint;
		
		/// <summary>
		/// Stored by reference as passed; only replayed when not null.
		/// </summary>
		private IReadOnlyList<FixColor3> unitHairTints;
		
		private Texture2D loadedFaceDecals;
		
		public virtual string DebugNetworkType => string.Empty;

		public override CharacterClassType AnimationClassType => this.animationClassType;
		
		public override void SetControllerFullyInitialized(NetworkSystem.State.IReadonly networkSystemRo = null, WorldEngine.IReadonly worldEngineRo = null, WorldState.IReadonly worldStateRo = null, SharedDataLoader.AssetLibrary assetLibrary = null)
		{
			// Base setup runs first, then the footstep listener is attached.
			base.SetControllerFullyInitialized(networkSystemRo, worldEngineRo, worldStateRo, assetLibrary);
		
			AnimationEventDispatcher animEventDispatcher = this.GetAnimationEventDispatcher();
			if (animEventDispatcher != null)
			{
				animEventDispatcher.OnFootstepEvent.AddListener(this.AnimationEventDispatcher_OnFootstep);
			}
		}
		
		public override void DeinitializeController()
		{
			// Removes the same method added during initialization, before base teardown runs.
			AnimationEventDispatcher animEventDispatcher = this.GetAnimationEventDispatcher();
			if (animEventDispatcher != null)
			{
				animEventDispatcher.OnFootstepEvent.RemoveListener(this.AnimationEventDispatcher_OnFootstep);
			}

			base.DeinitializeController();
		}
		
		public void SetUnitClassForAnimation(CharacterClassType classType)
		{
			Log.Info(LogGroups.Animation, string.Format("Setting unit class for animation-UnitEntityHandle:{0}-classType:{1}", this.EntityHandle, Enum.GetName(typeof (CharacterClassType), classType)));
			// Logs when a zero class value is passed, but still caches and applies it.
			Log.Assert(LogGroups.Animation, ( byte ) classType != ( byte ) 0, "Expected valid Class Type to be passed in when setting unit's animation set");
			
			// cache in case of animation content changing, so we can re-apply the state from gameplay
			this.animationClassType =classType;
			
			if (!this.unitContent.IsNullOrDestroyed())
			{
				this.unitContent.SetUnitClassForAnimation(classType);
			}
		}
		
		public void SetUnitBodyTint(FixColor3 setUnitBodyTint)
		{
			// cache in case of animation content changing, so we can re-apply the state from gameplay
			this.unitBodyTint = setUnitBodyTint;
		
			if (!this.unitContent.IsNullOrDestroyed())
			{
				this.unitContent.SetUnitBodyTint(setUnitBodyTint);
			}
		}
		
		public void SetUnitHairTints(IReadOnlyList<FixColor3> setUnitHairTints)
		{
			// cache in case of animation content changing, so we can re-apply the state from gameplay
			this.unitHairTints = setUnitHairTints;
		
			if (!this.unitContent.IsNullOrDestroyed())
			{
				this.unitContent.SetUnitHairTints(setUnitHairTints);
			}
		}
		
		public void SetUnitFaceDecals(Texture2D setLoadedFaceDecals)
		{
			// cache in case of animation content changing, so we can re-apply the state from gameplay
			this.loadedFaceDecals = setLoadedFaceDecals;
		
			if (!this.unitContent.IsNullOrDestroyed())
			{
				this.unitContent.SetUnitFaceDecals(setLoadedFaceDecals);
			}
		}
		
		protected override void SetUnitContentDerived(WorldUnitControllerContent newUnitContent)
		{
			// The class is always applied, even if never set; the other values only when cached.
			newUnitContent.SetUnitClassForAnimation(this.animationClassType);
			
			if (this.unitBodyTint.HasValue)
			{
				newUnitContent.SetUnitBodyTint(this.unitBodyTint.Value);
			}
			
			if (this.unitHairTints != null)
			{
				newUnitContent.SetUnitHairTints(this.unitHairTints);
			}		
			
			if (this.loadedFaceDecals != null)
			{
				newUnitContent.SetUnitFaceDecals(this.loadedFaceDecals);
			}
		}
		
		public void SetUnitInCombatAnimation()
		{
			Log.Info(LogGroups.Animation, string.Format("Setting unit in-combat animation-UnitEntityHandle:{0}", this.EntityHandle));
			
			if (!this.unitContent.IsNullOrDestroyed())
			{
				this.unitContent.SetUnitInCombatAnimation();
			}
		}
		
		public void SetUnitOutOfCombatAnimation()
		{
			Log.Info(LogGroups.Animation, string.Format("Setting unit out-of-combat animation-UnitEntityHandle:{0}", this.EntityHandle));
			
			if (!this.unitContent.IsNullOrDestroyed())
			{
				this.unitContent.SetUnitOutOfCombatAnimation();
			}
		}
		
		public override bool TryGetAbilityAnimationEventTime(AbilityAnimationTypeTag animationTypeTag, string animEventName, out float value)
		{
			bool result = false;
			value = 0.0f;
		
			WorldUnitFxStateController unitControllerFx = this.UnitFxStateController;
			if (unitControllerFx is not null)
			{
				UnitPlayerAbilityAnimsData playerAbilityAnims = unitControllerFx.OptionalPlayerAbilityAnims;
				// Start and loop clips are ignored here; only the main clip's events are searched.
				if (playerAbilityAnims is not null && playerAbilityAnims.TryGetClassAbilityAnimation(this.AnimationClassType, animationTypeTag, out AnimationClip mainAnimClip, out _, out _))
				{
					result = mainAnimClip.TryGetAnimationEventTime(animEventName, out value);
				}
			}
		
			return result;
		}
		
		public override bool TryGetAbilityAnimationDuration(AbilityAnimationTypeTag animationTypeTag, out float value)
		{
			bool result = false;
			value = 0.0f;
		
			WorldUnitFxStateController unitControllerFx = this.UnitFxStateController;
			if (unitControllerFx is not null)
			{
				UnitPlayerAbilityAnimsData playerAbilityAnims = unitControllerFx.OptionalPlayerAbilityAnims;
				if (playerAbilityAnims is not null && playerAbilityAnims.TryGetClassAbilityAnimation(this.AnimationClassType, animationTypeTag, out AnimationClip mainAnimClip, out AnimationClip startAnimClip, out AnimationClip loopAnimClip))
				{
					// Example: main 1.2s, start 0.3s, no loop clip gives 1.5s; the main clip is
					// not null-checked.
					value = mainAnimClip.length + (startAnimClip != null ? startAnimClip.length : 0.0f) + (loopAnimClip != null ? loopAnimClip.length : 0.0f);
		
					result = true;
				}
			}
		
			return result;
		}
		
		public override bool TryGetAbilityMainAnimationDuration(AbilityAnimationTypeTag animationTypeTag, out float value)
		{
			bool result = false;
			value = 0.0f;
		
			WorldUnitFxStateController unitControllerFx = this.UnitFxStateController;
			if (unitControllerFx is not null)
			{
				UnitPlayerAbilityAnimsData playerAbilityAnims = unitControllerFx.OptionalPlayerAbilityAnims;
				if (playerAbilityAnims is not null && playerAbilityAnims.TryGetClassAbilityAnimation(this.AnimationClassType, animationTypeTag, out AnimationClip mainAnimClip, out _, out _))
				{
					// Only the main clip counts, unlike TryGetAbilityAnimationDuration, which adds
					// start and loop.
					value = mainAnimClip.length;
		
					result = true;
				}
			}
		
			return result;
		}
		
		protected virtual void AnimationEventDispatcher_OnFootstep(FootstepSoundType type)
		{
			// Units whose class is C03 play no footstep sound here.
			if (this.AnimationClassType != CharacterClassType.C03)
			{
				// Skipped silently when no audio request object is available.
				this.audioSystemRequest?.PlayFootstepSound(type, this.transform.position);
			}
		}
	}
}
