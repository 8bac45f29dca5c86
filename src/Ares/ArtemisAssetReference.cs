/*
 * Provides Addressables component references for the effect component types. A generic base fixes
 * ValidateAsset, and each closed subclass only pins the component type and forwards its two
 * constructors. Because the subclasses are non-generic, fields can be declared with a concrete
 * reference type.
 */
using System;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares {
	// [REQ] For Custom Scripts
	// https://forum.unity.com/threads/bug-generic-types-inheritance-and-serialization.1147328/
	[Serializable]
	public class ArtemisAssetReferenceT<TComponent> : ComponentReference<TComponent> where TComponent : UnityEngine.Component {
		/// <summary>
		/// The parameterless constructor leaves the GUID for the base or for deserialization to
		/// fill.
		/// </summary>
		public ArtemisAssetReferenceT() { }

		/// <summary>
		/// Passes an asset GUID string straight to the base reference.
		/// </summary>
		public ArtemisAssetReferenceT(string guid) : base(guid) { }

		/// <summary>
		/// Ignores the path and answers false for every asset, so no path is ever accepted through
		/// this check.
		/// </summary>
		public override bool ValidateAsset(string path) {
			return false;
		}
	}

	/// <summary>
	/// Every subclass below follows the same pattern: it sets the component type and forwards the
	/// default and GUID constructors unchanged.
	/// </summary>
	[Serializable]
	public class ComponentReferenceFxController : ArtemisAssetReferenceT<FxController> {
		public ComponentReferenceFxController() : base() { }

		public ComponentReferenceFxController(string guid) : base(guid) { }
	}

	[Serializable]
	public class ComponentReferenceFxAbilityCast : ArtemisAssetReferenceT<FxAbilityCast> {
		public ComponentReferenceFxAbilityCast() : base() { }

		public ComponentReferenceFxAbilityCast(string guid) : base(guid) { }
	}

	[Serializable]
	public class ComponentReferenceFxAbilityImpact : ArtemisAssetReferenceT<FxAbilityImpact> {
		public ComponentReferenceFxAbilityImpact() : base() { }

		public ComponentReferenceFxAbilityImpact(string guid) : base(guid) { }
	}

	[Serializable]
	public class ComponentReferenceFxDamageVictim : ArtemisAssetReferenceT<FxDamageVictim> {
		public ComponentReferenceFxDamageVictim() : base() { }

		public ComponentReferenceFxDamageVictim(string guid) : base(guid) { }
	}

	[Serializable]
	public class ComponentReferenceFxStatusEffect : ArtemisAssetReferenceT<FxStatusEffect> {
		public ComponentReferenceFxStatusEffect() : base() { }

		public ComponentReferenceFxStatusEffect(string guid) : base(guid) { }
	}

	[Serializable]
	public class ComponentReferenceFxTotem : ArtemisAssetReferenceT<FxTotem> {
		public ComponentReferenceFxTotem() : base() { }

		public ComponentReferenceFxTotem(string guid) : base(guid) { }
	}

	[Serializable]
	public class ComponentReferenceFxTotemAura : ArtemisAssetReferenceT<FxTotemAura> {
		public ComponentReferenceFxTotemAura() : base() { }

		public ComponentReferenceFxTotemAura(string guid) : base(guid) { }
	}

	[Serializable]
	public class ComponentReferenceFxAbilityCoordinator : ArtemisAssetReferenceT<FxAbilityCoordinator> {
		public ComponentReferenceFxAbilityCoordinator() : base() { }

		public ComponentReferenceFxAbilityCoordinator(string guid) : base(guid) { }
	}
}
