using System;
using System.Collections.Generic;
namespace LansaLix.Ares
{
	// This links with a WorldCommand's CreatedNew but we cannot create a WC during a RENDER-TIME prediction
	//  so it's a lighter-weight shared structure
	public sealed class WscIthCreatedFactory
	{
		/// <summary>
		/// Returns a 0-based index per type within one world command. Three calls with the same id
		/// and type return 0, 1 and 2. A new id restarts every type at 0.
		/// </summary>
		public int GetIthCreated( WorldCommandId worldCommandId, Type type )
		{
			// An invalid id returns -1 and leaves the counts untouched.
			if ( !worldCommandId.IsValid )
			{
				return -1;
			}

			// Clear out records when World Command changes!
			if ( worldCommandId != currentWorldCommandId )
			{
				Clear();
				currentWorldCommandId = worldCommandId;
			}

			int numTimesCreated;
			if ( !numTimesWscCreatedDict.TryGetValue( type, out numTimesCreated ) )
			{
				numTimesCreated = 0;
			}

			numTimesCreated += 1;
			numTimesWscCreatedDict[ type ] = numTimesCreated;
			return numTimesCreated - 1;
		}
		public void Clear()
		{
			currentWorldCommandId = WorldCommandId.Invalid;
			numTimesWscCreatedDict.Clear();
		}

		WorldCommandId currentWorldCommandId = WorldCommandId.Invalid;
		Dictionary<Type, int> numTimesWscCreatedDict = new Dictionary<Type, int>();
	}
}

// EOF
