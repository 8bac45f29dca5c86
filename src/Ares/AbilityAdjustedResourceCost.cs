/*
 * Pairs a resource type with an int amount for an ability's adjusted cost; as a struct it is
 * copied by value.
 */
namespace LansaLix.Ares
{
    public struct AbilityAdjustedResourceCost
    {
        public ResourceType ResourceType;
        public int Amount;
    }
}
