/*
 * Exposes a single read-only flavor text key string.
 */
namespace LansaLix.Ares.SharedSOs {
public interface IFlavorText {
	string FlavorTextKey { get; }
}
}
