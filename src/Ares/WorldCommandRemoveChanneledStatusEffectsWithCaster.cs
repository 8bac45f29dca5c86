/*
 * Wraps one call to StatusEffectHelper.RemoveChanneledStatusEffectsWithCaster. This lets the
 * removal of one caster unit's channeled effects be queued and resolved like any other world
 * command. It reports no serializable type and cannot come from a client.
 */
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
	public sealed class WorldCommandRemoveChanneledStatusEffectsWithCaster : WorldCommand
	{
		public WorldCommandRemoveChanneledStatusEffectsWithCaster()
		{
		}
		public WorldCommandRemoveChanneledStatusEffectsWithCaster(EntityHandle setCasterUnitEntityHandle)
		{
			Log.Assert(LogGroups.Gameplay, setCasterUnitEntityHandle.IsValid, "Expected setCasterUnitEntityHandle to be valid", LogOptions.None, null, null, 0);
			this.casterUnitEntityHandle = setCasterUnitEntityHandle;
		}
		public override FbWorldCommandType GetFbType()
		{
			return FbWorldCommandType.NONE;
		}

		public override bool CanBeSentFromClient()
		{
			return false;
		}

		public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			StatusEffectHelper.RemoveChanneledStatusEffectsWithCaster(this.casterUnitEntityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
		}

		/// <summary>
		/// Stays InvalidEntity after the parameterless constructor; the other constructor asserts a
		/// valid handle.
		/// </summary>
		private EntityHandle casterUnitEntityHandle = EntityHandle.InvalidEntity;
	}
}
