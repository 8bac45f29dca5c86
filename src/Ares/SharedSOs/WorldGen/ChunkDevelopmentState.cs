namespace LansaLix.Ares.SharedSOs.WorldGen {
/// <summary>
/// Mirrored in LansaLix.Ares.WorldGen. Keep both member lists in the same order.
/// </summary>
public enum ChunkDevelopmentState {
	NotStarted,
	DesignFeedback,
	ArtFeedback,
	Complete,
	DoNotPurge
}
}
