/*
 * OnDeath is the only proc type that expects no valid context target, and only OnHealthOrbPickedUp
 * can be used by proc action nodes.
 */
namespace LansaLix.Ares
{
	public static class ProcTypeUtil
	{
		public static bool DoesExpectValidContextTarget(this ProcType procType) => ((procType != ProcType.OnDeath) ? true : false);

		public static bool CanBeUsedByProcActionNode(this ProcType procType)
		{
			if (procType == ProcType.OnHealthOrbPickedUp)
			{
				return true;
			}
			return false;
		}
	}
}
