/*
 * Byte-sized AI state transition triggers; NONE is 0, the default.
 */
using System;

namespace LansaLix.Ares.SharedSOs {
public enum AIStateTransitionTrigger : Byte {
	NONE = 0,
	StatusEffectAdded,
	StatusEffectRemoved,
	ChanneledStatusEffectAdded,
	ChanneledStatusEffectRemoved
}
}
