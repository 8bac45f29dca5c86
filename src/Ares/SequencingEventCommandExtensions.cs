/*
 * Sorts sequencing event commands by their numeric value into ones that must be scheduled and ones
 * that are predicted.
 */
namespace LansaLix.Ares
{
	public static class SequencingEventCommandExtensions
	{
		public static bool MustBeScheduled(this SequencingEventCommand command)
		{
			// (uint)(command - 19) <= 1 holds only for 19 and 20, because smaller values wrap
			// around to very large unsigned numbers.
			if ((uint)(command - 19) <= 1u || command == SequencingEventCommand.ForInstigatorClient_ChangeClassForDailyChallenge || (uint)(command - 36) <= 1u)
			{
				return true;
			}
			return false;
		}

		public static bool IsPredicted(this SequencingEventCommand command)
		{
			// Uses the same unsigned range test, so this is true for 8 and 9, 19 and 20, and 36
			// and 37.
			if ((uint)(command - 8) <= 1u || (uint)(command - 19) <= 1u || (uint)(command - 36) <= 1u)
			{
				return true;
			}
			return false;
		}
	}
}
