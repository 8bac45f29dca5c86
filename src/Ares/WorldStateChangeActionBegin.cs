/*
 * Signals that an action began, pairing its ActionData with an ActionState value; the constructor
 * does not validate either argument.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeActionBegin : WorldStateChange
    {
        public LansaLix.Ares.SharedSOs.ActionData ActionData { get; private set; }
        public ActionState ActionState { get; private set; }
        
        public WorldStateChangeActionBegin( LansaLix.Ares.SharedSOs.ActionData setActionData, ActionState setActionState )
        {
            ActionData = setActionData;
            ActionState = setActionState;
        }
    }
}
