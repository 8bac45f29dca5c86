/*
 * Spans a sub-objective's progress can last, from Always down through run, stage, battle, turn and
 * action.
 */
namespace LansaLix
{
    public enum QuestSubObjectiveProgressLifetime : byte
    {
        Always,
        Run,
        Stage,
        Battle,
        Turn,
        Action
    };
}
