/*
 * Events that drive an interaction's state transitions, each numbered explicitly so a member's
 * value stays fixed when others are added. The numbers fall in bands: gameplay, UI and quest
 * events below 100, timeline and bot actions at 100–101, dismissal at 110, votes, reconnect and
 * roll results from 200, and ink visual changes from 300. Gaps such as 8, 9, 13 and 14 are left
 * unassigned.
 */
using UnityEngine;

namespace LansaLix.Ares
{
	public enum InteractionStateTransitionTrigger
	{
		NONE = -1,

		PlayerInput = 0,
		PlayerCollision = 1,
		UiScreenClosed = 2,
		QuestAvailable = 3,
		QuestCanBeTurnedIn = 4,
		QuestActionUnavailable = 5,
		UiDialogAccept = 6,
		UiDialogCancel = 7,
		PlayerRecordUpdated = 10,
		UnlockAvailable = 11,
		UnlockUnavailable = 12,
		Misprediction = 15,
		PlacementRequested = 17,
		DraftComplete = 21,
		SeaBreachComplete = 22,
		SeaBreachEventChoiceChosen = 23,
		AscensionsUnavailable = 24,
		AscensionsAvailable = 25,
		VestigeModificationComplete = 26,
		VestigeModificationContinue = 27,

		TimelineCompleted = 100,
		BotBrainAction = 101,

		PlayerInputDismiss = 110,

		VoteChoiceJoinRunAvailable = 200,
		VoteChoiceJoinRunUnavailable = 201,

		/// <summary>
		/// Each vote group below uses three consecutive values, Accepted, Available and
		/// Unavailable, from 205 to 216; the join-run group has only Available and Unavailable, at
		/// 200 and 201.
		/// </summary>
		VoteChoiceChunkAccepted = 205,
		VoteChoiceChunkAvailable = 206,
		VoteChoiceChunkUnavailable = 207,

		VoteChoiceVillainAccepted = 208,
		VoteChoiceVillainAvailable = 209,
		VoteChoiceVillainUnavailable = 210,

		VoteChoiceCombatAccepted = 211,
		VoteChoiceCombatAvailable = 212,
		VoteChoiceCombatUnavailable = 213,

		VoteChoiceGenericAccepted = 214,
		VoteChoiceGenericAvailable = 215,
		VoteChoiceGenericUnavailable = 216,

		Reconnect = 217,

		RollForSuccessSucceeded = 218,
		RollForSuccessFailed = 219,
		RollForSuccessSucceededOnAnyInteractable = 220,

		// Generic InkVisualState changes - we can support up to 5. Note they should also be set inside NpcInkInteractable.
		InkVisualStateChange01 = 300,
		InkVisualStateChange02 = 301,
		InkVisualStateChange03 = 302,
		InkVisualStateChange04 = 303,
		InkVisualStateChange05 = 304,
	}
}
