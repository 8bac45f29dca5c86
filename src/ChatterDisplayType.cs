/*
 * How chatter is shown: as a Book or as an Npc.
 */
namespace LansaLix
{
    public enum ChatterDisplayType
    {
        Book,
        Npc,
    }
}
