/*
 * Maps a resource type to the data guid of its max stat. Only ManaPoints has one; every other type
 * gets an empty string.
 */
namespace LansaLix.Ares
{
	public static class ResourceTypeHelper
	{
		public static string GetEquivalentMaxStatDataGuid(this ResourceType resourceType) => resourceType switch
		{
			ResourceType.ManaPoints => "bFwnYuVx", 
			_ => string.Empty, 
		};
	}
}
