/*
 * Pairs an interaction state with a list of player record conditions and defines equality by the
 * state's handle alone. Two instances therefore compare equal whenever their states give equal
 * handles, whatever their condition lists contain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
	[System.Serializable]
	public sealed class InteractionStateConditions : IEquatable<InteractionStateConditions>
	{
		[SerializeField]
		[AssertNotNull]
		private InteractionState state;

		[SerializeField]
		private List<PlayerRecordCondition> playerRecordConditions = new List<PlayerRecordCondition>();

		/// <summary>
		/// Calls the state directly, so it depends on state being assigned, which the AssertNotNull
		/// attribute on the field asks for.
		/// </summary>
		public InteractionStateHandle GetHandle()
		{
			return state.GetHandle();
		}

		public IReadOnlyList<PlayerRecordCondition> GetPlayerRecordConditions()
		{
			return playerRecordConditions;
		}

		public bool Equals(InteractionStateConditions other)
		{
			if (other != null)
			{
				return other.GetHandle().Equals(GetHandle());
			}

			return false;
		}

		/// <summary>
		/// A handle with no value is never equal; otherwise the handles are compared.
		/// </summary>
		public bool Equals(InteractionStateHandle? otherHandle)
		{
			return otherHandle.HasValue && otherHandle.Equals(GetHandle());
		}

	}
}
