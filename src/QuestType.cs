/*
 * Quest kinds in a byte, counting from Main at 0 to RunOnly at 5.
 */
namespace LansaLix
{
    public enum QuestType : byte
    {
        Main,
        Side,
        Task,
        Season_Achievement,
        Daily,
        RunOnly
    }
}
