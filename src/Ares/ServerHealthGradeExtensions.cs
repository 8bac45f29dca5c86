/*
 * Maps each server health grade to the largest frames-behind count it covers and to a short label
 * for reports.
 */
namespace LansaLix.Ares
{
	public static class ServerHealthGradeExtensions
	{
		public static int GetBehindByMax(this ServerHealth.Grade grade)
		{
			switch(grade)
			{
			// These maxima must rise in enum order, because ServerHealth picks the first grade
			// whose maximum is not exceeded; D_Minus and unknown values share the large catch-all
			// maximum.
			case ServerHealth.Grade.A: return 5;
			case ServerHealth.Grade.B: return 10;
			case ServerHealth.Grade.B_Minus: return 20;
			case ServerHealth.Grade.C: return 100;
			case ServerHealth.Grade.D: return 200;
			case ServerHealth.Grade.D_Minus: return 9999999;
			default: return 9999999;
			}
		}

		public static string GetDesc(this ServerHealth.Grade grade)
		{
			switch(grade)
			{
			case ServerHealth.Grade.A: return "A";
			case ServerHealth.Grade.B: return "B";
			case ServerHealth.Grade.B_Minus: return "B-";
			case ServerHealth.Grade.C: return "C";
			case ServerHealth.Grade.D: return "D";
			case ServerHealth.Grade.D_Minus: return "D-";
			default: return "?";
			}
		}
	}
}
