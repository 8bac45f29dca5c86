/*
 * Interactable kinds with explicit values; 3 is unassigned and two obsolete members remain
 * defined.
 */
namespace LansaLix.Ares
{
	public enum InteractableType
	{
		NONE = -1,

		WorldSelectorHub = 0,
		[System.Obsolete] WorldSelectorForest = 1,
		[System.Obsolete] WorldSelectorCave = 2,
		LootChest = 4,
		Totem = 5,
		WorldSelectorRun = 6,
	}
}
