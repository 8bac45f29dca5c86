/*
 * Serializable link between an interaction state and its player record conditions; equality goes
 * only by the state's handle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs{
	
	[Serializable]
	public sealed class InteractionStateConditions : IEquatable<InteractionStateConditions> {
		[SerializeField]
		[AssertNotNull]
		private InteractionState state;
		[SerializeField]
		private List<PlayerRecordCondition> playerRecordConditions = new List<PlayerRecordCondition>();
		
		public InteractionStateHandle GetHandle() {
			return state.GetHandle();
		}

		public IReadOnlyList<PlayerRecordCondition> GetPlayerRecordConditions() {
			return playerRecordConditions;
		}
        
		public bool Equals(InteractionStateConditions other) {
			// Only handles are compared, so two instances with different condition lists but the
			// same state count as equal.
			return other != null && other.GetHandle().Equals(GetHandle());
		}

		public bool Equals(InteractionStateHandle? otherHandle) {
			return otherHandle != null && otherHandle.Equals(GetHandle());
		}
	}
}
