/*
 * Quest set categories in a byte, counting from Core at 0 to SeasonAchievement at 5.
 */
namespace LansaLix
{
    public enum QuestSetCategory : byte
    {
        Core,
        Season,
        Daily,
        RunOnly,
        CoreAbility,
        SeasonAchievement
    }
}
