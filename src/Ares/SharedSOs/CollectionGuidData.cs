/*
 * Declares the IGuid and INameable interfaces, each exposing one read-only string.
 */
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares.SharedSOs {
public interface IGuid {
	string Guid { get; }
}

public interface INameable {
	string NameKey { get; }
}
}
