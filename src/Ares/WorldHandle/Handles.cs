/*
 * Empty marker classes used as Handle<T> arguments to keep handle kinds apart.
 */
namespace LansaLix.Ares.WorldHandle {
    public sealed class Inventory : IWorldHandle { }
    public sealed class AbilityInUse : IWorldHandle { }
    public sealed class StatusEffect : IWorldHandle { }
    public sealed class WorldNav : IWorldHandle { }
}
