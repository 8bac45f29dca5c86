/*
 * Looks up life points by party size in a serialized list of entries that pair a party size with a
 * number of life points.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
	[System.Serializable]
	public sealed class PartyLifePoints
	{
		[SerializeField]
		private int partySize = 1;
		/// <summary>
		/// The defaults pair a party size of 1 with 3 life points.
		/// </summary>
		[SerializeField]
		private int lifePoints = 3;

		public int GetPartySize()
		{
			return partySize;
		}
		public int GetLifePoints()
		{
			return lifePoints;
		}
	}

	[System.Serializable]
	public sealed class LifePointsData
	{
		[SerializeField]
		private List<PartyLifePoints> partyLifePointsList = new List<PartyLifePoints>();

		/// <summary>
		/// Returns the first entry whose size matches exactly. An unlisted size, such as 4 when
		/// only sizes 1 to 3 are listed, returns 0, and there is no fallback to a nearby size.
		/// </summary>
		public int GetLifePoints(int partySize)
		{
			foreach (var entry in partyLifePointsList)
			{
				if (entry.GetPartySize() == partySize)
				{
					return entry.GetLifePoints();
				}
			}

			return 0;
		}
	}
}
