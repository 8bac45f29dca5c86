/*
 * Each Try getter returns a bool with an out value and takes expectToFind, which defaults to true,
 * so a plain call passes true for that flag.
 */
namespace LansaLix.Ares.SharedSOs {
public interface IHasInteractionStates {
	bool TryGetInteractionStateMachine(out InteractionStateMachine stateMachine, bool expectToFind = true);
	bool TryGetDefaultInteractionStateHandle(out InteractionStateHandle stateHandle, bool expectToFind = true);
	System.Collections.Generic.IReadOnlyList<InteractionStateConditions> InitialInteractionStateOverrides { get; }
	bool TryGetInteractionStateTransition(InteractionStateTransitionHandle handle, out InteractionStateTransition transition, bool expectToFind = true);
}
}
