/*
 * Serializable stage generation inputs; stageGuid holds the Stage as a guid string through
 * ScriptableObjectToGuid.
 */
namespace LansaLix.Ares.SharedSOs.WorldGen {
[System.Serializable]
public struct StageGenerationParameters {
	[ScriptableObjectToGuid("Stage", typeof(Stage))]
	public string stageGuid;
	public int seed;
	public int challengeRating;
	public bool isRanked;
	public int teamRank;
	public int tier;
}
}
