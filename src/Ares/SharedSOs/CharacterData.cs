/*
 * Four getter-only interfaces, each exposing one asset address string: the base address, icon,
 * large icon and store icon.
 */
namespace LansaLix.Ares.SharedSOs {
public interface IAssetAddress {
	string AssetAddress { get; }
}

public interface IAssetAddressIcon {
	string AssetAddressIcon { get; }
}

public interface IAssetAddressIconLarge {
	string AssetAddressIconLarge { get; }
}

public interface IAssetAddressIconStore {
	string AssetAddressIconStore { get; }
}
}
