/*
 * Online status with Unknown at 0, so a default value reads as Unknown.
 */
namespace LansaLix
{
    public enum OnlineStatus
    {
        Unknown,
        Online,
        Offline
    }
}
