/*
 * Counts how often the server emitted simulation frames and, for emits that were behind, how many
 * fell into each grade band. OnEmittingSimFrames feeds the counters, GetGrade() returns the worst
 * band ever hit, and GetReport formats counts and percentages. The per-grade list is indexed by
 * each grade's numeric value, which the constructor asserts matches its position in gradeCache.
 */
namespace LansaLix.Ares
{
	using System.Text;
	using System.Collections.Generic;

	public sealed class ServerHealth
	{
		public enum Grade
		{
			A,
			B,
			B_Minus,
			C,
			D,
			D_Minus
		}

		public static readonly EnumValuesCache<Grade> gradeCache = new EnumValuesCache<Grade>();

		private int numTimesEmittingSimFrames = 0;
		private readonly List<int> numTimesBehindBy;
		public int NumTimesEmittedSimFrames => numTimesEmittingSimFrames;


		public ServerHealth()
		{
			numTimesBehindBy = new List<int>(gradeCache.Count);
			for(int i = 0; i < gradeCache.Count; ++i)
			{
				Log.Assert(LogGroups.Engine, (int)gradeCache[i].value == i, "The grade elems aren't properly sorted.");
				numTimesBehindBy.Add(0);
			}
		}

		public void OnEmittingSimFrames(int behindBy)
		{
			this.numTimesEmittingSimFrames++;

			// Emits with behindBy of zero or less count toward the total only.
			if(behindBy > 0)
			{
				this.numTimesBehindBy[(int)GetGrade(behindBy)]++;
			}
		}

		public Grade GetGrade()
		{
			// Scans from the worst grade down, so a single emit in D_Minus makes the whole result
			// D_Minus; with no behind emits it is A.
			for(int i = gradeCache.Count - 1; i >= 0; --i)
			{
				if(this.numTimesBehindBy[i] > 0)
				{
					return gradeCache[i].value;
				}
			}

			return Grade.A;
		}

		public string GetReport()
		{
			using(GenericPools.GetStringBuilder(out StringBuilder result))
			{
				result.Append("ServerHealth: Grade: ");
				result.Append(this.GetGrade().GetDesc());

				result.Append(", Num emits: ");
				result.Append(numTimesEmittingSimFrames);

				result.Append(", Num frames behind: ");

				for(int i = 0; i < this.numTimesBehindBy.Count; ++i)
				{
					if(i > 0)
					{
						result.Append(", ");
					}

					// Each band except the last is labelled by its own maximum and the last by the
					// previous band's maximum, giving "under 5" through "over 200". Percentages
					// are of all emits, so 2 of 10 shows 20.00%.
					if(i < this.numTimesBehindBy.Count - 1)
					{
						result.Append("under ");
						result.Append(gradeCache[i].value.GetBehindByMax());
					}
					else
					{
						result.Append("over ");
						result.Append(gradeCache[i - 1].value.GetBehindByMax());
					}
					result.Append(": ");

					result.Append(this.numTimesBehindBy[i]);

					result.Append(" (");
					result.Append(((float)this.numTimesBehindBy[i] / (float)this.numTimesEmittingSimFrames * 100.0f).ToString("f2"));
					result.Append("%)");
				}

				return result.ToString();
			}
		}

		public int GetNumTimesBehindBy(Grade grade)
		{
			return this.numTimesBehindBy[(int)grade];
		}



		private static Grade GetGrade(int behindBy)
		{
			foreach(EnumValuesCache<Grade>.Elem<Grade> gradeElem in gradeCache)
			{
				// Returns the first grade whose maximum is at least behindBy, which relies on the
				// maxima rising in enum order: 15 passes A (5) and B (10) and lands in B_Minus
				// (20).
				if(behindBy <= gradeElem.value.GetBehindByMax())
				{
					return gradeElem.value;
				}
			}

			return Grade.D_Minus;
		}
	}
}
