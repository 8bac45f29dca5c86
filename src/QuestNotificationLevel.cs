/*
 * Quest notification levels: all, none or completed only; All is 0 and so the default.
 */
namespace LansaLix
{
    public enum QuestNotificationLevel : byte
    {
        All,
        None,
        CompletedOnly
    }
}
