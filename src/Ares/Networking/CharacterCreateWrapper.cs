/*
 * Create-character payload: the player id plus the class and identity sections as pre-serialized
 * JSON strings, under CharacterSheetWrapper's keys.
 */
namespace LansaLix.Ares.Networking
{
	public class CharacterCreateWrapper
	{
		[Newtonsoft.Json.JsonProperty("pli")] public string playerId = "";
		[Newtonsoft.Json.JsonProperty("chc")] public string characterClassJson = "";
		[Newtonsoft.Json.JsonProperty("chd")] public string characterIdentityJson = "";
	}
}
