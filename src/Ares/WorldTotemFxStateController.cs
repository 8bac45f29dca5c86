/*
 * Controls effects for a world totem whose visuals are attached separately. While visuals are
 * attached, their transform anchors body, weapon and projectile-source effects, and the base
 * lookup is used otherwise. Attach, detach and Despawn keep that reference current.
 */
using UnityEngine;

namespace LansaLix.Ares
{
	[AddComponentMenu("World Totem FxState Controller")]
	public sealed class WorldTotemFxStateController
	: WorldEntityFxStateController
	{			
		[SerializeField]
		[Tooltip("Optional asset for custom combat target visuals")]
		private ArtemisAssetReferenceT<FxTargetingController> assetCustomTargetingFx = null;

		private WorldTotemController totemController;
		private Transform visualsAttached;

		public WorldTotemController TotemController	
		{
			get => totemController;
			set
			{
				IEntityController = value;
				totemController = value;
			}
		}

		public string AssetCustomTargetingFx => assetCustomTargetingFx?.AssetGUID ?? string.Empty;
		
		/// <summary>
		/// Empty override, so this controller records no targeting FX handle.
		/// </summary>
		public override void RegisterTargetingFxInstance(FxHandle handleTargetingFx)
		{
		}

		public void OnAttachVisuals(GameObject visualsGameObject)
		{
			if(visualsGameObject != null)
			{
				visualsAttached = visualsGameObject.transform;
			}
			else
			{
				visualsAttached = null;
			}
		}

		public void OnDetachVisuals()
		{
			visualsAttached = null;
		}

		public override void OnEntityControllerFullyInitialized()
		{
			if(TotemController != null)
			{
	       		OnEntityControllerFullyInitializedInternal();
			}
		}

		public override void Despawn()
		{
			// Cleared before the base despawn so constraint lookups stop returning the old
			// transform.
			visualsAttached = null;
			OnDespawnInternal();
		}

		public override bool TryGetFxConstraintLocation(FxConstraintLocationOption option, out Transform location)
		{
			// Body, Weapon and ProjectileSource all resolve to the attached visuals; without them,
			// and for any other option, the base class answers.
			switch (option)
			{
				case FxConstraintLocationOption.Body:
				case FxConstraintLocationOption.Weapon:
				case FxConstraintLocationOption.ProjectileSource:
					if(visualsAttached != null)
					{
						location = visualsAttached;
						return true;
					}
				break;
			}
			return base.TryGetFxConstraintLocation(option, out location);
		}

		public override void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime)
		{
			OnVfxSystemUpdateControllerInternal(comps, deltaTime);
		}
	}
}
