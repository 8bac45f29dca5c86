using Google.FlatBuffers;
using LansaLix.Ares.Debugging;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
	//Used when checking statues and conditions.. if they aren't needed you can ignore them
	public struct PlayerRecordQueryParams
	{
		/// <summary>
		/// Chooses which record type the query runs against. customVariable and value are read only
		/// when this is VariableValue.
		/// </summary>
		public PlayerRecordQueryType queryType;
		public PlayerRecordQueryScope scope;
		
		// Each subsystem manages unlocks through player records, but structures it differently. Having
		// the same keys be ambiguous leads to headaches.
		//
		// The time horizon is there to help test scope. We can use it like a regular expression:
		// 		N<n: Nth run BEFORE current
		// 		N+n: Nth run AFTER current "the last " or "the next"
		// 		Nc: Current run "this"
		// 		C-WORD: Campaign Wide "any" or "all"
		// 		∞: Lifetime "forever" or "ever"  <- none required, but can be used to be explicit
		public const int TIME_HORIZON_LIFETIME = -1;
		/// <summary>
		/// 0 means the current run, and 1 extends the window back to include the previous run. -1
		/// is the lifetime window.
		/// </summary>
		public const int TIME_HORIZON_CURRENT_RUN = 0;
		public const int TIME_HORIZON_CURRENT_AND_PREV_RUN = 1;
		/// <summary>
		/// Holds one of the constants above or a larger run count. A negative value other than -1
		/// has no named meaning.
		/// </summary>
		public int timeHorizon;

		//Used to disambiguate. Examples: which enemy killed, what stage started, what character sub-type
		public string details;

		//Used when PlayerRecordQueryType is set to VariableValue.
		public PlayerRecordVariableData customVariable;
		/// <summary>
		/// Compares the stored value on the left with value on the right. For example, with
		/// LessThan a stored 3 against a value of 5 is true.
		/// </summary>
		public PlayerRecordQueryComparisonMethod comparisonMethod;
		public PlayerRecordFlexVariable value;
	}
}
