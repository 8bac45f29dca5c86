/*
 * Exposes a read-only description key string for a describable type.
 */
namespace LansaLix.Ares.SharedSOs {
public interface IDescribeable {
	string DescriptionKey { get; }
}
}
