/*
 * Carries the villain GUID string of a finished villain vote in a public field. The constructor
 * replaces the field's empty default with the value passed in.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeVillainVoteFinished : WorldStateChange
    {
        public string villainGuid = string.Empty;

        public WorldStateChangeVillainVoteFinished(string setVillainGuid)
        {
            villainGuid = setVillainGuid;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeVillainVoteFinished)}-InteractableHandle:{villainGuid}";
        }
    }
}
