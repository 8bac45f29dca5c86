namespace LansaLix
{
    /// <summary>
    /// The button states a sea breach event choice is shown in.
    /// </summary>
    public static class SeaBreachEventChoiceUIGen
    {
        public const GameUIButton.StateType STATE_AVAILABLE = GameUIButton.StateType.Enabled;
        public const GameUIButton.StateType STATE_UNAVAILABLE = GameUIButton.StateType.Disabled;
    }
}
