namespace LansaLix.Ares
{
	/// <summary>
	/// State machine for player movement when pointer-down tap-and-hold input is used as movement trigger.
	/// </summary>
	public enum PointerDownMovementState: byte
	{
		/// <summary>
		/// None is 0 and means no pointer-driven movement is active.
		/// </summary>
		None = 0,
		ClickingUI,
		MovementNotAllowed,
		FollowPointer,
		MovingToEntity
	}
}
