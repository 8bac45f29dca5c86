namespace LansaLix.Ares.Networking {
	/// <summary>
	/// An in-process backend that launches its game servers locally (BackendDeployServersLocal).
	/// The network state holds it by this interface; nothing is called through it.
	/// </summary>
	public interface IBackendDeployServersLocal {
	}
}
