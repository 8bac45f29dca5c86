/*
 * Connection descriptor with a guid, a name and a color made of three int channels.
 */
namespace LansaLix.Ares.SharedSOs.WorldGen {
[System.Serializable]
public struct ConnectionColor {
	public int red;
	public int green;
	public int blue;
}

public interface IConnectionDescriptor {
	string Guid { get; }
	string Name { get; }
	ConnectionColor Color { get; }
}
}
