/*
 * Kinds of emote: Default, Emoji or Dance; Default is zero.
 */
namespace LansaLix
{
    public enum EmoteType
    {
        Default,
        Emoji,
        Dance,
    }
}
