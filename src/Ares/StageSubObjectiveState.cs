using LansaLix.Ares.SharedSOs.WorldGen;
using UnityEngine;
namespace LansaLix.Ares
{
	/// <summary>
	/// Progress against a sub-objective. Progress is compared with TotalProgress only under the
	/// increment strategy.
	/// </summary>
	public struct StageSubObjectiveState
	{
		public StageSubObjective SubObjective;
		public bool IsComplete;
		public int Progress;
		/// <summary>
		/// For other strategies only IsComplete matters.
		/// </summary>
		public int TotalProgress;//only applies in increment strategy state
	}
}
