/*
 * Extends the extension base for ability casts that fire projectile visuals from a pool. Init
 * records the parent cast and builds the pool when SpawnableProjectileVisuals is set.
 * OnParamBindingComplete then spawns a projectile into activeProjectileFx, and the parent's
 * trigger option decides whether OnAbilityCastPlay or OnAnimImpactMarker plays it. Each update
 * moves active projectiles, reports arrivals and returns finished ones to the pool. The
 * wait-duration queries read the flight times of projectiles already spawned, so they only give a
 * useful answer after binding. Every trigger-option read assumes init was given an FxAbilityCast
 * parent.
 */
using System.Collections.Generic;
using UnityEngine;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares {
	[AddComponentMenu("")]
	public abstract class FxExtensionAbilityCast : FxExtension {
		/// <summary>
		/// Subclasses return a prefab to enable pooled projectiles. The default of null means no
		/// pool is built and HasCustomProjectileVisuals is false.
		/// </summary>
		public virtual FxProjectile SpawnableProjectileVisuals => null;
		public virtual bool HasCustomProjectileVisuals => SpawnableProjectileVisuals != null;

		public override bool IsPlaying
		{
			get
			{
				// The cast counts as playing while any projectile is still active.
				if ( activeProjectileFx.Count > 0 ) { return true; }
				return false;
			}
		}

		// turn-based timeline/runtime
		protected FxAbilityCast parentFxAbilityCast;
		protected List<FxProjectile> activeProjectileFx = new List<FxProjectile>();
		protected ObjectPoolPrefabs<FxProjectile> poolProjectileFx;

		/// <summary>
		/// With OnStart, projectiles launch with the cast, so the wait is the later of impact and
		/// flight; impact 0.5 and flight 0.8 give 0.8. With OnAnimImpactMarker, projectiles launch
		/// at impact, so the times add and give 1.3. Other options leave 0 and return false.
		/// </summary>
		public virtual bool TryGetScheduledWaitDurationOnPlayed(float animImpactTime,
			out float totalWaitDuration) {
			totalWaitDuration = 0.0f;

			float projectileTotalTime;
			switch (parentFxAbilityCast.ProjectileTriggerOption) {
				case FxAbilityCast.FxProjectileTriggerOption.OnStart:
					projectileTotalTime = CalculatedTotalFlightTime();
					totalWaitDuration = animImpactTime > projectileTotalTime ? animImpactTime : projectileTotalTime;
					break;
				case FxAbilityCast.FxProjectileTriggerOption.OnAnimImpactMarker:
					projectileTotalTime = CalculatedTotalFlightTime();
					totalWaitDuration = animImpactTime + projectileTotalTime;
					break;
				case FxAbilityCast.FxProjectileTriggerOption.None:
				case FxAbilityCast.FxProjectileTriggerOption.OnTimelineFireMarker:
					break;
			}

			return totalWaitDuration > 0;
		}

		/// <summary>
		/// At the impact marker, only OnAnimImpactMarker still has flight time ahead. The result is
		/// false when no projectile is active.
		/// </summary>
		public virtual bool TryGetScheduledWaitDurationOnAnimImpactMarker(out float totalWaitDuration) {
			totalWaitDuration = 0.0f;

			switch (parentFxAbilityCast.ProjectileTriggerOption) {
				case FxAbilityCast.FxProjectileTriggerOption.OnAnimImpactMarker:
					totalWaitDuration = CalculatedTotalFlightTime();
					break;
				case FxAbilityCast.FxProjectileTriggerOption.None:
				case FxAbilityCast.FxProjectileTriggerOption.OnStart:
				case FxAbilityCast.FxProjectileTriggerOption.OnTimelineFireMarker:
					break;
			}

			return totalWaitDuration > 0;
		}

		public virtual void OnParamBindingComplete(VisualEffectsSystem.Components comps) {
			PrepareCustomProjectiles(parentFxAbilityCast.AbilityPlayed);
		}

		public virtual void OnAbilityCastPlay() {
			if (parentFxAbilityCast.ProjectileTriggerOption ==
			    FxAbilityCast.FxProjectileTriggerOption.OnStart) {
				FireCustomProjectiles();
			}
		}

		public virtual void OnAnimImpactMarker() {
			if (parentFxAbilityCast.ProjectileTriggerOption ==
			    FxAbilityCast.FxProjectileTriggerOption.OnAnimImpactMarker) {
				FireCustomProjectiles();
			}
		}

		public virtual void OnTimelineFireMarker() {
		}

		protected virtual void OnProjectileArrived(FxProjectile projectile) {
			parentFxAbilityCast.OnProjectileArrived(projectile);
		}
		
		protected void OnExtensionPooledFxInstantiate(FxController fxControllerPrefab) {
			fxControllerPrefab.VfxSystemInitController();
		}

		protected void OnExtensionPooledFxDestroy(FxController fxControllerPrefab) {
			fxControllerPrefab.VfxSystemDeinitController();
		}

		// Virtual
		protected virtual void PrepareCustomProjectiles(VisualEffectsSystem.AbilityPlayedInfo abilityPlayed) {
			// None spawns nothing, so later fire calls and wait queries see an empty list.
			if (parentFxAbilityCast.ProjectileTriggerOption ==
			    FxAbilityCast.FxProjectileTriggerOption.None) {
				return;
			}

			var spawnedProjectile = SpawnProjectile();
			if (spawnedProjectile != null) {
				// The new projectile is aimed at the parent's default target here, before it is
				// played at the trigger point.
				parentFxAbilityCast.SetProjectileParams(spawnedProjectile,
					parentFxAbilityCast.DefaultTargetedUnitInfo);
			}
		}

		protected virtual void FireCustomProjectiles() {
			foreach (var projectile in activeProjectileFx) {
				projectile.Play();
			}
		}

		protected virtual FxProjectile SpawnProjectile() {
			if (poolProjectileFx != null) {
				FxProjectile spawnedProjectile = poolProjectileFx.Retrieve(false);
				if (spawnedProjectile != null) {
					spawnedProjectile.Spawn(false);
					activeProjectileFx.Add(spawnedProjectile);
					return spawnedProjectile;
				}
			}

			return null;
		}

		protected virtual void DespawnProjectile(FxProjectile projectile) {
			activeProjectileFx.Remove(projectile);

			projectile.Despawn(true);
			if (poolProjectileFx != null) {
				poolProjectileFx.Release(projectile);
			}
		}

		/// <summary>
		/// Uses the longest targeted flight among the active projectiles. An empty list gives 0,
		/// which makes both wait queries return false.
		/// </summary>
		protected virtual float CalculatedTotalFlightTime() {
			var projectileTotalTime = 0.0f;

			foreach (var projectile in activeProjectileFx) {
				float travelTime = projectile.GetTargetedFlightTime();
				if (travelTime > projectileTotalTime) {
					projectileTotalTime = travelTime;
				}
			}

			projectileTotalTime = 0.9f * projectileTotalTime; // gratuitous buffer

			return projectileTotalTime;
		}

		public virtual void BindAbilityTargetParams(Vector3 abilityOriginPosition, Vector3 abilityTargetPosition,
			TargetInfo.IReadonly targetInfo,
			VisualEffectsSystem.AbilityPlayedInfo abilityPlayed) { }

		public virtual void UnbindAbilityTargetingParams() { }

		/// <summary>
		/// Each active projectile is despawned before the list is cleared and the pool's instances
		/// are released.
		/// </summary>
		public override void OnDespawn() {
			OnDespawnInternal();

			foreach (var projectile in activeProjectileFx) {
				projectile.Despawn(true);
			}
			activeProjectileFx.Clear();

			if (poolProjectileFx != null) {
				poolProjectileFx.ReleaseAll();
			}
		}

		public override void OnVfxSystemInitController(FxController parent, VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null) {
			OnVfxSystemInitAbilityExtensionInternal(parent, fxRequest, comps);
		}

		protected void OnVfxSystemInitAbilityExtensionInternal(FxController parent, VisualEffectsSystem.State.IFxRequest 
			fxRequest, VisualEffectsSystem.Components comps) {
			OnVfxSystemInitInternal(parent, fxRequest, comps);
			
			// parentFxAbilityCast is assigned only when the parent is an FxAbilityCast; any other
			// parent type leaves the field as it was.
			var parentFxAbilityCast = parent as FxAbilityCast;
			if (parentFxAbilityCast != null) {
				this.parentFxAbilityCast = parentFxAbilityCast;
			}

			if (SpawnableProjectileVisuals != null) {
				// Each instantiated pool member is initialized through
				// OnExtensionPooledFxInstantiate, and deinit later destroys them through
				// OnExtensionPooledFxDestroy.
				poolProjectileFx = new ObjectPoolPrefabs<FxProjectile>(SpawnableProjectileVisuals, transform, 3, 1, 10,
					OnExtensionPooledFxInstantiate);
			}
		}

		public override void OnVfxSystemDeinitController() {
			OnVfxSystemDeinitAbilityExtensionInternal();
		}

		protected void OnVfxSystemDeinitAbilityExtensionInternal() {
			// Instances are released back to the pool before it destroys them and the pool is
			// dropped. A later init builds a new pool.
			if (poolProjectileFx != null) {
				poolProjectileFx.ReleaseAll();
				poolProjectileFx.DestroyAll(OnExtensionPooledFxDestroy);
				poolProjectileFx = null;
			}
			activeProjectileFx.Clear();

			parentFxAbilityCast = null;

			OnVfxSystemDeinitInternal();
		}

		public override void OnVfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime) {
			VfxSystemUpdateControllerInternal(comps, deltaTime);

			UpdateProjectileVisuals(comps, deltaTime);
		}

		protected virtual void UpdateProjectileVisuals(VisualEffectsSystem.Components comps, float deltaTime) {
			// The loop runs from the end because DespawnProjectile removes the current item from
			// activeProjectileFx; a forward loop would skip the next item. Projectiles that are
			// not visible are still updated, but they are not moved, checked for arrival or
			// despawned.
			for (int i = activeProjectileFx.Count - 1; i >= 0; i--) {
				var projectile = activeProjectileFx[i];
				projectile.VfxSystemUpdateController(comps, deltaTime);

				if (projectile.IsVisible) {
					projectile.UpdateFxPositionRotation(deltaTime);
					if (projectile.HasArrived) {
						OnProjectileArrived(projectile);
					}

					if (projectile.IsDone) {
						DespawnProjectile(projectile);
					}
				}
			}
		}
	}
}
