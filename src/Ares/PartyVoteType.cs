/*
 * Party vote kinds; Invalid = 0 is the enum's default value.
 */
namespace LansaLix.Ares
{
	public enum PartyVoteType
	{
		Invalid = 0,
		JoinGame,
		ChangeStage,
		ChunkChoice,
		StartBattle,
		VillainChoice,
		GenericInteractableChoice
	}
}
